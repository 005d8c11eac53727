// Battle (build index 2): factions and their start resources. HexDemo (3): the island on the hex landscape.
using System;
using System.Reflection;
using Configurations;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// The start resources are 10 of "gold". ResourceAmount is a non-public nested type, so it is
    /// found and created through reflection. The array holding it is built with that exact element
    /// type.
    /// </summary>
    static void BuildBattle()
    {
        var settings = ScriptableObject.CreateInstance<FactionSettings>();
        settings.name = "factions_provider";
        var amountType = typeof(FactionSettings).GetNestedType("ResourceAmount", BindingFlags.NonPublic);
        var gold = Activator.CreateInstance(amountType, true)
            .Set("resource", new ConfigurationField().Set("id", "gold")).Set("amount", 10);
        var start = Array.CreateInstance(amountType, 1);
        start.SetValue(gold, 0);
        settings.Set("startResources", start);

        Kit.Go("BattleController").AddComponent<BattleController>().Set("factions", settings);
    }

    static void BuildHexDemo()
    {
        // The camera sits 18 up and 14 back, pitched 55 degrees down.
        var cam = Kit.Go("Main Camera", null, new Vector3(0f, 18f, -14f));
        cam.tag = "MainCamera";
        cam.transform.rotation = Quaternion.Euler(55f, 0f, 0f);
        cam.AddComponent<Camera>();

        var go = Kit.Go("HexLandscape");
        var landscape = go.AddComponent<HexLandscape>().Set("material", Kit.Mat(Color.white));
        go.AddComponent<HexLandscapeDemo>();
        // The wave effect is given the landscape on the same object to act on.
        go.AddComponent<LandscapeWaveEffect>().Set("landscape", landscape);
    }
}
