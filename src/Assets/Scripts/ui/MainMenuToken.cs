using Tyrants.SceneManagement;

/// <summary>
/// An empty token; SceneContext.Show uses its type alone to pick the main menu scene.
/// </summary>
public sealed class MainMenuToken : SceneToken
{
}
