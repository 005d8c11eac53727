/*
 * Map generator settings read from JSON: grid mode and size, cell spacing and jitter, neighbor
 * radius, border regions, random seed, inland sea chance, and the starting armies and building.
 */
using Configurations.Model;
using Configurations.Model.Id;
using Newtonsoft.Json;

public sealed class GeneratorConfig : GameConfiguration
{
    [JsonProperty("mode")]
    public readonly GridMode Mode;

    /// <summary>
    /// The initializers give a 4 by 6 grid, spacing 3 and seed 42 when nothing overwrites them.
    /// </summary>
    [JsonProperty("rows")]
    public readonly int Rows = 4;

    [JsonProperty("cols")]
    public readonly int Cols = 6;

    [JsonProperty("spacing")]
    public readonly float CellSpacing = 3f;

    [JsonProperty("jitter")]
    public readonly float Jitter = 0.7f;

    [JsonProperty("radius")]
    public readonly float NeighborRadius = 4.5f;

    [JsonProperty("border")]
    public readonly bool AddBorderRegions = true;

    [JsonProperty("seed")]
    public readonly int Seed = 42;

    [JsonProperty("sea_chance")]
    public readonly float InlandSeaChance = 0.1f;

    [JsonProperty("start_armies")]
    public readonly ArmyConfig[] StartingArmies;

    [JsonProperty("start_building")]
    public readonly BuildingConfig StartingBuilding;
}
