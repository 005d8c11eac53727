namespace Tyrants.SceneManagement
{
    /// <summary>Asks a SceneContext for the scene whose token type it is.</summary>
    public abstract class SceneToken
    {
    }

    /// <summary>A scene token that carries data into the scene it opens.</summary>
    public abstract class SceneToken<TData> : SceneToken
    {
        public TData Data { get; }

        protected SceneToken(TData data)
        {
            Data = data;
        }
    }
}
