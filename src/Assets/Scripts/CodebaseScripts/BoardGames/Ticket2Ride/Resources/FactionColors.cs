/*
 * Maps faction ids 0 to 3 to blue, red, green and yellow; any other id, including -1, gets gray.
 */
using UnityEngine;

public static class FactionColors
{
    public static Color GetColor(int factionId)
    {
        switch (factionId)
        {
            case 0:
                return Color.blue;
            case 1:
                return Color.red;
            case 2:
                return Color.green;
            case 3:
                return Color.yellow;
            default:
                return Color.gray;
        }
    }
}
