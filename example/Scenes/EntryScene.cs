// Entry (build index 0): Entry and a SceneContext whose scenes are the main menu, the strategy map (GameState)
// and the victory and defeat screens. The scenes are prefabs that the SceneContext instantiates.
using Configurations;
using Configurations.Unity;
using Tyrants.SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void BuildEntry()
    {
        // The camera sits 22 up and 16 back, pitched 55 degrees down.
        var cam = Kit.Go("Main Camera", null, new Vector3(0f, 22f, -16f));
        cam.tag = "MainCamera";
        cam.transform.rotation = Quaternion.Euler(55f, 0f, 0f);
        cam.AddComponent<Camera>();

        var context = Kit.Go("SceneContext").AddComponent<SceneContext>();
        // Entry holds the context that shows the scenes.
        Kit.Go("Entry").AddComponent<Entry>().Set("_sceneContext", context);
        // SceneContext.Show picks the first prefab whose TokenType equals the token's type, so
        // array order matters only if two scenes share a token type.
        context.Set("scenes", new BaseScene[]
        {
            MainMenu(context),
            GameScene(),
            Result<VictoryState>("VictoryState", "Victory!", context),
            Result<DefeatState>("DefeatState", "Defeat", context),
        });
    }

    /// <summary>
    /// Builds the menu canvas with a title and a Play button. Once it is shown, MainMenuState wires
    /// Play to sceneContext.Show(new GameToken()).
    /// </summary>
    static MainMenuState MainMenu(SceneContext context)
    {
        var canvas = Kit.Canvas("MainMenuState", 0);
        UnityHost.MakePrefab(canvas.gameObject);
        Kit.Ui<TMPro.TextMeshProUGUI>("Title", canvas.transform, new Vector2(0.5f, 0.7f), Vector2.zero, new Vector2(800, 80)).text = "Tyrants";
        var play = Kit.Button("PlayButton", "Play", canvas.transform, new Vector2(0.5f, 0.45f), Vector2.zero, new Vector2(300, 80));
        return canvas.gameObject.AddComponent<MainMenuState>().Set("sceneContext", context).Set("playButton", play);
    }

    /// <summary>
    /// Victory and defeat share this layout: a title, the winner's name, a colour swatch, and Menu
    /// and Play again buttons. The scene type T receives them under the same field names.
    /// </summary>
    static T Result<T>(string name, string title, SceneContext context) where T : BaseScene
    {
        var canvas = Kit.Canvas(name, 0);
        UnityHost.MakePrefab(canvas.gameObject);
        Kit.Ui<TMPro.TextMeshProUGUI>("Title", canvas.transform, new Vector2(0.5f, 0.75f), Vector2.zero, new Vector2(800, 80)).text = title;
        var winner = Kit.Ui<TMPro.TextMeshProUGUI>("WinnerName", canvas.transform, new Vector2(0.5f, 0.6f), Vector2.zero, new Vector2(600, 60));
        var color = Kit.Ui<Image>("WinnerColor", canvas.transform, new Vector2(0.5f, 0.52f), Vector2.zero, new Vector2(120, 40));
        var menu = Kit.Button("MenuButton", "Menu", canvas.transform, new Vector2(0.4f, 0.3f), Vector2.zero, new Vector2(240, 70));
        var again = Kit.Button("PlayAgainButton", "Play again", canvas.transform, new Vector2(0.6f, 0.3f), Vector2.zero, new Vector2(240, 70));
        return canvas.gameObject.AddComponent<T>().Set("sceneContext", context).Set("winnerNameText", winner)
            .Set("winnerColorImage", color).Set("menuButton", menu).Set("playAgainButton", again);
    }

    static GameState GameScene()
    {
        // The landscape, map view, combat log and GameState are all children of this root.
        // Instantiating the prefab therefore brings them in together.
        var root = UnityHost.MakePrefab(Kit.Go("GameState"));

        // Landscape: the hex columns, coloured and raised per region
        var landGo = Kit.Go("HexLandscape", root.transform);
        var landscape = landGo.AddComponent<HexLandscape>().Set("material", Kit.Mat(Color.white));
        // Region heights are kept between -1.5 and 4. Each terrain entry gives a height range, a
        // platform radius, a noise amplitude and a colour gradient. TerrainType.None is the only
        // entry with a range below zero.
        var regionsView = landGo.AddComponent<LandscapeRegionView>().Set("minHeight", -1.5f).Set("maxHeight", 4f)
            .Set("terrainConfigs", new[]
            {
                Terrain(TerrainType.None, -1.2f, -0.6f, 0.5f, 0.05f, new Color(0.05f, 0.1f, 0.4f), new Color(0.2f, 0.45f, 0.8f)),
                Terrain(TerrainType.Plain, 0.5f, 0.9f, 1f, 0.12f, new Color(0.25f, 0.5f, 0.2f), new Color(0.55f, 0.8f, 0.35f)),
                Terrain(TerrainType.Snow, 1.2f, 2f, 0.8f, 0.3f, new Color(0.6f, 0.65f, 0.7f), Color.white),
                Terrain(TerrainType.Desert, 0.3f, 0.7f, 1.2f, 0.08f, new Color(0.7f, 0.6f, 0.35f), new Color(0.95f, 0.85f, 0.55f)),
            });
        landGo.AddComponent<LandscapeStartupEffect>().Set("landscape", landscape);
        landGo.AddComponent<LandscapeWaveEffect>().Set("landscape", landscape);

        // Map view: a region prefab with its slots, and the assets the data file names
        var regionPrefab = UnityHost.MakePrefab(Kit.Go("Region"));
        regionPrefab.AddComponent<RegionView>();
        var mapConfig = ScriptableObject.CreateInstance<MapViewConfig>();
        // Each key ties a name to a generated placeholder prefab: armies get an ArmyView and
        // buildings a BuildingView.
        var assets = ScriptableObject.CreateInstance<AssetRegistry>().Set("entries", new[]
        {
            Asset("army_infantry", ArmyPrefab("Infantry")),
            Asset("army_cavalry", ArmyPrefab("Cavalry")),
            Asset("army_guard", ArmyPrefab("Guard")),
            Asset("building_palace", BuildingPrefab("Palace")),
            Asset("building_mine", BuildingPrefab("Mine")),
            Asset("building_fortress", BuildingPrefab("Fortress")),
            Asset("building_trading_post", BuildingPrefab("TradingPost")),
            Asset("building_ruins", BuildingPrefab("Ruins")),
        });
        var mapView = Kit.Go("MapView", root.transform).AddComponent<MapView>()
            .Set("config", mapConfig).Set("hexLandscape", landscape).Set("regionPrefab", regionPrefab);

        // Combat log: a collapsible panel with a toggle button
        var logCanvas = Kit.Canvas("CombatLog", 5, root.transform);
        var panel = Kit.Ui<Image>("LogPanel", logCanvas.transform, new Vector2(0f, 1f), new Vector2(20, -80), new Vector2(520, 360));
        var logText = Kit.Ui<TMPro.TextMeshProUGUI>("LogText", panel.transform, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(500, 340));
        var toggle = Kit.Button("LogToggle", "", logCanvas.transform, new Vector2(0f, 1f), new Vector2(20, -20), new Vector2(50, 50));
        // The toggle label is the button's child text; passing true finds it even if it is
        // inactive.
        Kit.Go("CombatLogUI", logCanvas.transform).AddComponent<CombatLogUI>().Set("logText", logText)
            .Set("contentPanel", panel.gameObject).Set("toggleButton", toggle)
            .Set("toggleLabel", toggle.GetComponentInChildren<TMPro.TMP_Text>(true));

        string[] factions = { "faction_azure", "faction_crimson", "faction_verdant", "faction_amber" };
        var slots = new GameState.FactionSetup[factions.Length];
        for (int i = 0; i < slots.Length; i++)
            slots[i] = new GameState.FactionSetup { IsAI = i > 0, Visual = new ConfigurationField().Set("id", factions[i]) };

        return root.AddComponent<GameState>()
            .Set("mapView", mapView).Set("hexLandscape", landscape).Set("landscapeView", regionsView).Set("assetRegistry", assets)
            .Set("marketConfig", new GameState.MarketConfigField().Set("id", "market"))
            .Set("generatorConfig", new GameState.GeneratorConfigField().Set("id", "generator"))
            .Set("factionSlots", slots);
    }

    /// <summary>
    /// Builds a fully opaque gradient from deep at 0 to top at 1 and an entry whose HeightRange is
    /// (low, high).
    /// </summary>
    static LandscapeRegionView.TerrainEntry Terrain(TerrainType type, float low, float high, float platform, float noise, Color deep, Color top)
    {
        var gradient = new Gradient();
        gradient.SetKeys(new[] { new GradientColorKey(deep, 0f), new GradientColorKey(top, 1f) },
                         new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
        return new LandscapeRegionView.TerrainEntry
        {
            Terrain = type, HeightRange = new Vector2(low, high), PlatformRadius = platform, NoiseAmplitude = noise, ColorGradient = gradient,
        };
    }

    static AssetRegistry.Entry Asset(string key, Object asset) => new AssetRegistry.Entry { Key = key, Asset = asset };

    static GameObject ArmyPrefab(string name)
    {
        var prefab = Kit.Prefab("Army_" + name, Color.white);
        prefab.AddComponent<ArmyView>();
        return prefab;
    }

    static GameObject BuildingPrefab(string name)
    {
        var prefab = Kit.Prefab("Building_" + name, Color.white);
        prefab.AddComponent<BuildingView>();
        return prefab;
    }
}
