using Configurations.Model;
using Configurations.Model.Types;
using Newtonsoft.Json;
using UnityEngine;

// ─────────────────────────────────────────────────────────────────────────────
//  CardConfig
// ─────────────────────────────────────────────────────────────────────────────

/// <summary>
/// Configuration for a card in the pool.
/// Cards are bought from the market for gold.
/// </summary>
public sealed class CardConfig : GameConfiguration
{
    /// <summary>
    /// These JSON keys must match the configuration data. Renaming one makes that field stop
    /// loading.
    /// </summary>
    [JsonProperty("card_type")]
    public readonly CardType CardType;

    /// <summary>
    /// CardSystem applies the Effects list and does not read this card-level field.
    /// </summary>
    [JsonProperty("effect")]
    public readonly CardEffectType EffectType;

    /// <summary>
    /// Selects the AI's target picker and the ValidateTarget branch.
    /// </summary>
    [JsonProperty("target")]
    public readonly CardTargetType TargetType;

    /// <summary>
    /// Defaults to 1. PlayCard refuses to play while Gold is below this value.
    /// </summary>
    [JsonProperty("cost")]
    public readonly int Cost = 1;

    [JsonProperty("desc")]
    public readonly string Description;

    [JsonProperty("icon")]
    public readonly SpriteId Icon;

    /// <summary>
    /// Effect list.
    /// </summary>
    [ConfigHeader("Effects")]
    [JsonProperty("effects")]
    public readonly CardEffect[] Effects;
}

// ─────────────────────────────────────────────────────────────────────────────
//  CardEffect
// ─────────────────────────────────────────────────────────────────────────────

/// <summary>
/// A single effect produced when a card is played.
/// </summary>
[System.Serializable]
public sealed class CardEffect
{
    /// <summary>
    /// Which of the other fields is read depends on this type. GainGold reads Value.
    /// </summary>
    [JsonProperty("type")]
    public readonly CardEffectType EffectType;

    [JsonProperty("value")]
    public readonly int Value;

    [ConfigHeader("Army (for SpawnArmy)")]
    [JsonProperty("army")]
    public readonly ArmyConfig Army;

    [ConfigHeader("Building (for PlaceBuilding)")]
    [JsonProperty("building")]
    public readonly BuildingConfig Building;

    [ConfigHeader("Terrain (for Terraform)")]
    [JsonProperty("terrain")]
    public readonly TerrainType Terrain;
}
