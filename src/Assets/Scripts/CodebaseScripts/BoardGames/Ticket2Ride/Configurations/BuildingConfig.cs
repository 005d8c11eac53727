/*
 * Building settings read from JSON: icon sprite, prefab asset, a defense bonus and gold per turn,
 * each under its short key.
 */
using Configurations.Model;
using Configurations.Model.Id;
using Configurations.Model.Types;
using Newtonsoft.Json;
using UnityEngine;

public sealed class BuildingConfig : GameConfiguration
{
    [JsonProperty("icon")]
    public readonly SpriteId Icon;

    [JsonProperty("prefab")]
    public readonly AssetId Prefab;

    [JsonProperty("def_bonus")]
    public readonly int DefenseBonus;

    [JsonProperty("gold")]
    public readonly int GoldPerTurn;
}
