/*
 * Army settings read from JSON: movement range (2 unless set), icon, prefab and a list of typed
 * modifiers.
 */
using Configurations.Model;
using Configurations.Model.Id;
using Configurations.Model.Types;
using Newtonsoft.Json;
using UnityEngine;

public sealed class ArmyConfig : GameConfiguration
{
    [JsonProperty("movement")]
    public readonly int MovementRange = 2;

    [JsonProperty("icon")]
    public readonly SpriteId Icon;

    [JsonProperty("prefab")]
    public readonly AssetId Prefab;

    [JsonProperty("modifiers")]
    public readonly ArmyModifier[] Modifiers;

    /// <summary>
    /// Returns the first modifier of the given type, or 0 when there are none or none match.
    /// </summary>
    public int GetModifier(ArmyModifierType type)
    {
        if (Modifiers == null) return 0;
        foreach (ArmyModifier m in Modifiers)
            if (m.Type == type) return m.Value;
        return 0;
    }
}
