/*
 * Bootstraps the game scene. Awake builds the MapModel from the generator config and the per-slot
 * faction setups, then initializes every faction's market from one shared random generator. Start,
 * which Unity runs after Awake, first snaps region positions onto the hex landscape and only then
 * hands the map to the landscape and map views, so they see final positions and hex coordinates.
 */
using System;
using Configurations;
using Configurations.Model;
using Configurations.Unity;
using Tyrants.SceneManagement;
using UnityEngine;

/// <summary>
/// Game scene entry point.
/// Generates the world, spawns the MapView, and wires everything together.
/// </summary>
public sealed class GameToken : SceneToken
{
    
}

public sealed class GameState : BaseScene<GameToken>
{
    [Header("Scene references")]
    [SerializeField] private MapView mapView;

    private MapModel _map;
    public MapModel Map => _map;

    [Header("Cards")]
    [SerializeField, ConfigurationType(typeof(MarketConfig))]
    private MarketConfigField marketConfig = new();

    [Header("Generation")]
    [SerializeField, ConfigurationType(typeof(GeneratorConfig))]
    private GeneratorConfigField generatorConfig = new();
    
    [SerializeField] private FactionSetup[] factionSlots = new FactionSetup[4];

    [Serializable]
    public class FactionSetup
    {
        public bool IsAI = true;

        public ConfigurationField Visual = new();
    }

    [Serializable]
    public sealed class MarketConfigField : ConfigurationField<MarketConfig> {}

    [Serializable]
    public sealed class GeneratorConfigField : ConfigurationField<GeneratorConfig> {}
    
    // ------------------------------------------------------------------

    private void Awake()
    {
        var genConfig = generatorConfig.Get();
        var visuals = new FactionConfig[factionSlots.Length];
        var isAI = new bool[factionSlots.Length];
        for (int i = 0; i < factionSlots.Length; i++)
        {
            visuals[i] = factionSlots[i]?.Visual?.Get<FactionConfig>();
            // A null slot falls back to human for slot 0 and AI for the rest, the same default the
            // generator uses.
            isAI[i] = factionSlots[i]?.IsAI ?? (i > 0);
        }
        // A config with a non-negative Seed passes null so the generator uses that seed; a missing
        // config or a negative Seed gets a fresh random seed each run.
        var seed = genConfig != null && genConfig.Seed >= 0 ? null : (int?)UnityEngine.Random.Range(0, int.MaxValue);
        _map = LevelGenerator.Generate(genConfig, visuals, isAI, seed);

        var marketCfg = marketConfig?.Get();
        // This generator is unseeded, so market draws differ between runs even when the map seed
        // is fixed.
        var rng = new System.Random();
        foreach (var faction in _map.Factions)
            faction.InitMarket(marketCfg, rng);
    }

    [SerializeField] private HexLandscape hexLandscape;
    [SerializeField] private LandscapeRegionView landscapeView;

    public HexLandscape HexLandscape => hexLandscape;
    public LandscapeRegionView LandscapeView => landscapeView;
    public MapView MapView => mapView;

    [SerializeField] private AssetRegistry assetRegistry;
    public AssetRegistry AssetRegistry => assetRegistry;

    private void Start()
    {
        // Snap region world positions to hex grid centers
        if (hexLandscape != null)
        {
            SnapRegionsToHexGrid();
        }

        if (landscapeView != null)
        {
            landscapeView.Initialize(_map);
        }

        if (mapView != null)
        {
            mapView.Initialize(_map, hexLandscape, assetRegistry);
        }
    }

    private void SnapRegionsToHexGrid()
    {
        int cols = hexLandscape.Cols;
        int rows = hexLandscape.Rows;
        float r = hexLandscape.HexRadius;

        foreach (var region in _map.Regions)
        {
            // The region's X and Z are replaced by the centre of its nearest hex cell, which
            // discards the generator's jitter.
            var (col, row) = hexLandscape.WorldToHex(region.X, region.Z);
            var center = HexGrid.HexCenter(col, row, r, cols, rows);

            region.HexCol = col;
            region.HexRow = row;
            region.X = center.x;
            region.Z = center.y;
        }
    }

    public Vector3 GetPlayerStartPosition()
    {
        if (_map != null)
        {
            foreach (var region in _map.Regions)
            {
                // Returns the first region in list order owned by faction 0; with no map or no
                // such region the origin is returned.
                if (region.FactionId == 0)
                    return new Vector3(region.X, 0, region.Z);
            }
        }
        return Vector3.zero;
    }
}
