/*
 * Scene token that carries the winner's VictoryData into VictoryState.
 */
using Tyrants.SceneManagement;

public sealed class VictoryToken : SceneToken<VictoryData>
{
    public VictoryToken(VictoryData data) : base(data) { }
}
