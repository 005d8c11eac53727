/*
 * Read-only winner name and colour, passed to the victory and defeat screens through their tokens.
 */
using UnityEngine;

public sealed class VictoryData
{
    public readonly string WinnerName;
    public readonly Color  WinnerColor;

    public VictoryData(string winnerName, Color winnerColor)
    {
        WinnerName  = winnerName;
        WinnerColor = winnerColor;
    }
}
