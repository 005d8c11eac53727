// The example player's build settings: scene 0 Entry, 1 Board, 2 Battle, 3 HexDemo.
using UnityEngine;

public static partial class Scenes
{
    public static void Register()
    {
        UnityHost.BuildScenes.Clear();
        UnityHost.BuildScenes.Add(("Entry", BuildEntry));
        UnityHost.BuildScenes.Add(("Board", BuildBoard));
        UnityHost.BuildScenes.Add(("Battle", BuildBattle));
        UnityHost.BuildScenes.Add(("HexDemo", BuildHexDemo));
    }

}
