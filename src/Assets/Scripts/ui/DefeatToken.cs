/*
 * Scene token that carries the winner's VictoryData into DefeatState.
 */
using Tyrants.SceneManagement;

public sealed class DefeatToken : SceneToken<VictoryData>
{
    public DefeatToken(VictoryData data) : base(data) { }
}
