/*
 * Typed integer modifier, serialized to JSON under the short keys t and v.
 */
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public struct ArmyModifier
{
    [JsonProperty("t")] public ArmyModifierType Type;
    [JsonProperty("v")] public int Value;
}
