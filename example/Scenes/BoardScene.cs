// Board: the dice board game's scene, as the inspector would hold it. Placeholder shapes stand in for art.
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Layer 8 is named "UI3D"; Program.Screen finds the 3D UI by that name.
    /// </summary>
    public const int UI3DLayer = 8;

    static void BuildBoard()
    {
        // The name must be defined for LayerMask.NameToLayer("UI3D") to resolve. Anchored assigns
        // the layer by number.
        LayerMask.Define(UI3DLayer, "UI3D");

        // ── Cameras ──
        var mainCam = Kit.Go("Main Camera", null, new Vector3(0f, 11f, -9f));
        mainCam.tag = "MainCamera";
        mainCam.transform.rotation = Quaternion.Euler(50f, 0f, 0f);
        var main = mainCam.AddComponent<Camera>();
        mainCam.AddComponent<CameraController>();

        // The UI camera sits 100 units up and looks straight down. Its orthographic size of 5
        // shows 10 world units vertically. Clearing only depth lets it draw over the main camera's
        // image.
        var uiCamGo = Kit.Go("UICamera", null, new Vector3(0f, 100f, 0f));
        uiCamGo.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        var uiCam = uiCamGo.AddComponent<Camera>();
        uiCam.orthographic = true;
        uiCam.orthographicSize = 5f;
        uiCam.clearFlags = CameraClearFlags.Depth;

        // ── Assets ──
        var d6 = Dice("D6", DiceType.Shape.D6, 6);
        var d3 = Dice("D3", DiceType.Shape.D3, 3);
        var diePrefab = Kit.Prefab("Die", Color.white);
        // The indicator is an empty root with a child shape named "Mesh". That child is the
        // renderer Program's 3D listing finds, and it prints under its parent's name.
        var indicator = UnityHost.MakePrefab(Kit.Go("TokenIndicator"));
        Kit.Shape("Mesh", Color.white, indicator.transform);
        var gem = Kit.Prefab("BiserGem", new Color(0.3f, 0.9f, 1f));
        var sparkles = Kit.Prefab("UpgradeSparkles", new Color(1f, 0.95f, 0.5f));

        // ── Board: a chain of cells ──
        var board = Kit.Go("Board");
        // There are 16 cells. Index 0 is the start and index 15, the Boss, is the finish.
        CellType[] types =
        {
            CellType.Normal, CellType.Trap, CellType.Chest, CellType.Enemy, CellType.Upgrade, CellType.Altar,
            CellType.Duo, CellType.Upgrade, CellType.Portal, CellType.Upgrade, CellType.Enemy, CellType.Upgrade,
            CellType.Upgrade, CellType.Upgrade, CellType.Normal, CellType.Boss,
        };
        var cells = new Cell[types.Length];
        for (int i = 0; i < types.Length; i++)
        {
            // Cells are spaced 1.5 apart along x, from -11.25 for cell 0 to 11.25 for cell 15,
            // centred on 0. Names look like "Cell_03_Enemy".
            var go = Kit.Shape($"Cell_{i:00}_{types[i]}", Color.gray, board.transform, new Vector3(-11.25f + i * 1.5f, 0f, 0f));
            cells[i] = go.AddComponent<Cell>();
            cells[i].index = i;
            cells[i].type = types[i];
        }
        // Each cell links only to the next one; the last cell gets no next cells.
        for (int i = 0; i < cells.Length - 1; i++) cells[i].nextCells = new[] { cells[i + 1] };
        // The portal on cell 8 leads to cell 11, which also holds an upgrade.
        cells[8].portalDestination = cells[11];

        // Upgrades sit on cells 4, 7, 9, 11, 12 and 13, matching the Upgrade entries in types,
        // with costs 2, 0, 1, 3, 3 and 2. Each Set names a field of that upgrade and gives its
        // value.
        Upgrade(cells[4], "upgrade_d3_to_d6", UpgradeType.UpgradeDiceD3toD6, 2, sparkles).Set("diceSource", d3).Set("diceResult", d6);
        Upgrade(cells[7], "upgrade_heal", UpgradeType.HealToken, 0, sparkles).Set("healAmount", 3);
        Upgrade(cells[9], "upgrade_max_shakes", UpgradeType.IncreaseMaxShakes, 1, sparkles).Set("maxShakesIncrease", 2);
        Upgrade(cells[11], "upgrade_new_die", UpgradeType.AddNewDice, 3, sparkles).Set("diceToAdd", d6);
        Upgrade(cells[12], "upgrade_unlock_mage", UpgradeType.UnlockToken, 3, sparkles).Set("tokenSlotIndex", 0);
        Upgrade(cells[13], "upgrade_max_hp", UpgradeType.IncreaseMaxVitality, 2, sparkles).Set("maxVitalityIncrease", 6);

        // Foe takes vitality, then the reward, then the dice. The Goblin has 4 vitality, gives 2
        // and rolls one D3. Cell 10 holds two enemies in slots 0 and 1.
        Enemy(cells[3], Foe("Goblin", 4, 2, gem, d3), 0);
        Enemy(cells[10], Foe("Orc", 6, 3, gem, d6), 0);
        Enemy(cells[10], Foe("Goblin Archer", 3, 2, gem, d3), 1);
        // The Lich rolls a D6 and a D3 and is flagged as the final boss on the finish cell.
        var lich = Foe("Lich", 10, 5, gem, d6, d3);
        lich.isFinalBoss = true;
        Enemy(cells[15], lich, 0);

        var boardManager = board.AddComponent<BoardManager>();
        boardManager.startCell = cells[0];
        boardManager.finishCell = cells[cells.Length - 1];
        // The Warrior starts with 12 vitality and one D6; the Archer starts with 9 vitality and
        // two D3.
        boardManager.tokens = new[]
        {
            Token("Warrior", TokenClass.Warrior, new Color(0.85f, 0.2f, 0.2f), 12, d6),
            Token("Archer", TokenClass.Archer, new Color(0.2f, 0.75f, 0.3f), 9, d3, d3),
        };
        boardManager.lockedTokens = new[]
        {
            Token("Mage", TokenClass.Mage, new Color(0.3f, 0.4f, 0.95f), 8, d3).Set("isUnlocked", false),
            Token("Support", TokenClass.Support, new Color(0.95f, 0.85f, 0.2f), 8, d3).Set("isUnlocked", false),
        };

        // ── Managers ──
        var managers = Kit.Go("Managers");
        var combat = managers.AddComponent<CombatManager>();   // updates before GameManager: the Space that starts a fight does not also roll
        managers.AddComponent<GameManager>().boardManager = boardManager;
        managers.AddComponent<BiserManager>();
        managers.AddComponent<UpgradeManager>();
        managers.AddComponent<DebugManager>();
        var audio = Kit.Go("AudioManager").AddComponent<AudioManager>();
        // Every public AudioClip field of AudioManager gets its own clip of 4410 mono samples at
        // 44100 Hz, which is 0.1 seconds.
        foreach (var f in typeof(AudioManager).GetFields())
            if (f.FieldType == typeof(AudioClip)) f.SetValue(audio, AudioClip.Create(f.Name, 4410, 1, 44100, false));

        // Only the movement roller registers as the instance. The enemy's combat roller sits at
        // the right edge (0.95) and spreads left, mirroring the player's at 0.05.
        Roller("MoveDice", main, new Vector2(0.05f, 0.15f), false, true, d6);
        combat.playerDiceRoller = Roller("PlayerCombatDice", main, new Vector2(0.05f, 0.3f), false, false, d6);
        combat.enemyDiceRoller = Roller("EnemyCombatDice", main, new Vector2(0.95f, 0.3f), true, false, d6);

        // ── UI: 3D panels pinned to the UI camera, overlay canvases ──
        var ui = Kit.Go("GameUI").AddComponent<GameUI>();
        // The four displays form a grid in UI-camera viewport coordinates: columns at x 0.2 and
        // 0.65, rows at y 0.92 and 0.82.
        ui.healthDisplay = Display("HealthDisplay", uiCam, 0.2f, 0.92f, diePrefab);
        ui.enemyHealthDisplay = Display("EnemyHealthDisplay", uiCam, 0.65f, 0.92f, diePrefab);
        ui.shakeDisplay = Display("ShakeDisplay", uiCam, 0.2f, 0.82f, diePrefab);
        ui.biserDisplay = Display("BiserDisplay", uiCam, 0.65f, 0.82f, diePrefab);
        ui.tokenPanel = Anchored("TokenPanel", uiCam, 0.08f, 0.12f).AddComponent<TokenPanelUI>();
        ui.tokenPanel.tokenIndicatorPrefab = indicator;
        ui.tokenPanel.uiCamera = uiCam;
        var enemyPanel = Anchored("EnemyPanel", uiCam, 0.92f, 0.12f);
        ui.enemyPanel = enemyPanel.AddComponent<EnemyPanelUI>();
        ui.enemyPanel.enemyIndicatorPrefab = indicator;
        ui.enemyPanel.uiCamera = uiCam;
        ui.combatResultUI = Kit.Go("CombatResultUI").AddComponent<CombatResultUI>();
        ui.combatResultUI.Set("uiCamera", uiCam).Set("tokenIndicatorPrefab", indicator).Set("dicePrefab", diePrefab);
        ui.gameOverUI = Kit.Go("GameOverUI").AddComponent<GameOverUI>();
        ui.gameOverUI.Set("uiCamera", uiCam).Set("tokenIndicatorPrefab", indicator).Set("dicePrefab", diePrefab);
        ui.victoryUI = Kit.Go("VictoryUI").AddComponent<VictoryUI>();
        ui.victoryUI.Set("uiCamera", uiCam).Set("tokenIndicatorPrefab", indicator).Set("dicePrefab", diePrefab);
        var topRight = Kit.Canvas("TopRightButtons", 5);
        ui.topRightButtonsUI = topRight.gameObject.AddComponent<TopRightButtonsUI>();
    }

    /// <summary>
    /// Creates an in-memory DiceType whose range always starts at 1 and ends at max.
    /// </summary>
    static DiceType Dice(string name, DiceType.Shape shape, int max)
    {
        var d = ScriptableObject.CreateInstance<DiceType>();
        d.name = name;
        d.shape = shape;
        d.min = 1;
        d.max = max;
        return d;
    }

    /// <summary>
    /// The name serves as both the asset name and enemyName. The dice keep the order they are
    /// passed in.
    /// </summary>
    static EnemyConfig Foe(string name, int vitality, int biser, GameObject gem, params DiceType[] dice)
    {
        var e = ScriptableObject.CreateInstance<EnemyConfig>();
        e.name = e.enemyName = name;
        e.vitality = vitality;
        e.dice = dice;
        e.biserReward = biser;
        e.biserIndicatorPrefab = gem;
        return e;
    }

    static void Enemy(Cell cell, EnemyConfig config, int slot)
    {
        // The enemy is placed in world space, not parented to the cell: 0.3 above it and 0.3 +
        // slot × 0.2 forward, so slot 1 sits 0.5 forward.
        var go = Kit.Shape($"{config.enemyName}", new Color(0.45f, 0.1f, 0.1f), null, cell.transform.position + new Vector3(0f, 0.3f, 0.3f + slot * 0.2f));
        var enemy = go.AddComponent<EnemyToken>();
        enemy.config = config;
        enemy.homeCell = cell;
    }

    /// <summary>
    /// Puts a card shape 0.1 above the cell as its child and links the cell to the card's
    /// UpgradeCell. The result is returned so callers can chain per-type Set calls.
    /// </summary>
    static UpgradeCell Upgrade(Cell cell, string id, UpgradeType type, int cost, GameObject particles)
    {
        var card = Kit.Shape($"Upgrade_{type}", new Color(1f, 0.85f, 0.3f), cell.transform, new Vector3(0f, 0.1f, 0f));
        var uc = card.AddComponent<UpgradeCell>();
        uc.upgradeId = id;
        uc.upgradeType = type;
        uc.cost = cost;
        uc.particlesPrefab = particles;
        cell.upgradeCell = uc;
        return uc;
    }

    static Token Token(string name, TokenClass cls, Color color, int vitality, params DiceType[] dice)
    {
        var token = Kit.Shape(name, color).AddComponent<Token>();
        token.tokenClass = cls;
        token.vitality = vitality;
        token.dice = dice;
        return token;
    }

    /// <summary>
    /// One unit is built for each slot in the array the new roller already holds. Each unit has a
    /// display point 1 up, a landing point at its origin, a glass ball at display height with
    /// active and inactive materials, and both a D6 and a D3 cube.
    /// </summary>
    static DiceRoller Roller(string name, Camera cam, Vector2 anchor, bool spreadLeft, bool instance, DiceType shown)
    {
        var go = Kit.Go(name);
        var roller = go.AddComponent<DiceRoller>();
        roller.cameraToFollow = cam;
        roller.screenAnchor = anchor;
        roller.spreadLeft = spreadLeft;
        roller.registerAsInstance = instance;
        roller.unitSpacing = 1.2f;
        for (int i = 0; i < roller.units.Length; i++)
        {
            var unitGo = Kit.Go($"{name}_Unit{i}", go.transform);
            var unit = roller.units[i] = unitGo.AddComponent<DiceSystemUnit>();
            unit.displayPos = Kit.Go("DisplayPos", unitGo.transform, new Vector3(0f, 1f, 0f)).transform;
            unit.landPos = Kit.Go("LandPos", unitGo.transform, Vector3.zero).transform;
            unit.glassball = Kit.Shape("GlassBall", new Color(0.8f, 0.9f, 1f, 0.3f), unitGo.transform, new Vector3(0f, 1f, 0f));
            unit.ballRenderer = unit.glassball.GetComponent<Renderer>();
            unit.ballActiveMat = Kit.Mat(new Color(0.6f, 1f, 0.6f, 0.4f));
            unit.ballInactiveMat = Kit.Mat(new Color(0.5f, 0.5f, 0.5f, 0.4f));
            unit.d6Cube = Kit.Shape("D6Cube", Color.white, unitGo.transform).transform;
            unit.d3Cube = Kit.Shape("D3Cube", new Color(0.9f, 0.9f, 0.6f), unitGo.transform).transform;
        }
        return roller;
    }

    /// <summary>
    /// Pins a new object to a viewport position of the UI camera at depth 10, on the UI3D layer so
    /// Program.Screen lists its renderers.
    /// </summary>
    static GameObject Anchored(string name, Camera uiCam, float x, float y)
    {
        var go = Kit.Go(name);
        var anchor = go.AddComponent<UIAnchor>();
        anchor.uiCamera = uiCam;
        anchor.viewportX = x;
        anchor.viewportY = y;
        anchor.depth = 10f;
        go.layer = UI3DLayer;
        return go;
    }

    static HealthDiceDisplay Display(string name, Camera uiCam, float x, float y, GameObject diePrefab)
    {
        var display = Anchored(name, uiCam, x, y).AddComponent<HealthDiceDisplay>();
        display.dicePrefab = diePrefab;
        return display;
    }
}
