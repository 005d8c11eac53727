using System.Collections.Generic;
using System.Linq;
using Configurations;
using Configurations.Model;
using Configurations.Model.Id;
using Configurations.Scriptable;
using Configurations.Unity;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

/// <summary>The strategy map's rules: configurations, generation, the model, combat, cards and their views.</summary>
public sealed class StrategyRuleTests : EngineTest
{
    /// <summary>
    /// Returns null both for an unknown id and for an id of another configuration type.
    /// </summary>
    static T Config<T>(string id) where T : GameConfiguration => ConfigurationDatabase.Get<T>(new ConfigurationId(id));

    // A configuration with some readonly fields set, as the loader would fill them.
    static T With<T>(params (string field, object value)[] values) where T : GameConfiguration, new()
    {
        var config = new T();
        // GetField returns null for a misspelt name, so SetValue then throws
        // NullReferenceException.
        foreach (var (field, value) in values) typeof(T).GetField(field).SetValue(config, value);
        return config;
    }

    // Regions in a row, each the neighbour of the next; owners by index (-1 none, -2 impassable).
    static MapModel Row(params int[] owners)
    {
        var map = new MapModel();
        for (int i = 0; i < owners.Length; i++)
            map.Regions.Add(new RegionModel { Id = i, Name = "R" + i, FactionId = System.Math.Max(-1, owners[i]), IsImpassable = owners[i] == -2 });
        for (int i = 0; i + 1 < owners.Length; i++)
        {
            map.Regions[i].NeighborIds.Add(i + 1);
            map.Regions[i + 1].NeighborIds.Add(i);
        }
        // One faction per index up to the highest owner; Max throws on an empty owner list.
        for (int f = 0; f <= owners.Max(); f++) map.Factions.Add(new FactionModel(f));
        return map;
    }

    static ArmyModel Army(MapModel map, int faction, int region, string config = "infantry")
    {
        var army = new ArmyModel(faction, Config<ArmyConfig>(config), region);
        map.Armies.Add(army);
        // Slot indices are only given out here, so an army added without this call has no slot.
        map.AssignSlots(region);
        return army;
    }

    // ── Configurations ───────────────────────────────────────────────────

    [Fact]
    public void Configurations_LoadFromTheDataFile_ReferencesAreTheSameInstances_ReadonlyEnumsAndColoursFilled()
    {
        var generator = Config<GeneratorConfig>("generator");
        // Same, not Equal: references resolve to the loaded instances, not copies.
        Assert.Same(Config<ArmyConfig>("infantry"), generator.StartingArmies[0]);
        Assert.Same(Config<BuildingConfig>("palace"), generator.StartingBuilding);
        Assert.Equal(GridMode.Hex, generator.Mode);
        Assert.Equal(42, generator.Seed);
        Assert.Equal(3, Config<ArmyConfig>("cavalry").MovementRange);
        Assert.Equal(2, Config<ArmyConfig>("guard").GetModifier(ArmyModifierType.DefenseBonus));
        Assert.Equal(CardTargetType.EnemyArmy, Config<CardConfig>("card_ambush").TargetType);
        Assert.Same(Config<ArmyConfig>("infantry"), Config<CardConfig>("card_levy").Effects[0].Army);
        Assert.Equal(TerrainType.Snow, Config<CardConfig>("card_frost").Effects[0].Terrain);
        Assert.Equal(new Color(0xD9 / 255f, 0x33 / 255f, 0x2E / 255f), (Color)Config<FactionConfig>("faction_crimson").Color);
        Assert.Equal("Gold", Config<GameResource>("gold").Name);
        Assert.Equal("resource_gold", Config<GameResource>("gold").NameKey);
        Assert.Null(Config<ArmyConfig>("palace"));                  // wrong type
        Assert.Null(Config<ArmyConfig>("dragon"));                  // no such id

        var prefab = Kit.Prefab("Army", Color.white);
        var registry = ScriptableObject.CreateInstance<AssetRegistry>()
            .Set("entries", new[] { new AssetRegistry.Entry { Key = "army_infantry", Asset = prefab } });
        Assert.Same(prefab, Config<ArmyConfig>("infantry").Prefab.Get<GameObject>(registry));
        // Guard has no registry entry, so its prefab resolves to null.
        Assert.Null(Config<ArmyConfig>("guard").Prefab.Get<GameObject>(registry));

        var field = new GameState.MarketConfigField().Set("id", "market");
        Assert.Same(Config<MarketConfig>("market"), field.Get());
        Assert.Equal("market", field.GetValue());
        Assert.Null(new ConfigurationField().Get<MarketConfig>());
    }

    [Fact]
    public void ResourceRequierement_ReadsTheCompactAndTheObjectForm()
    {
        // Null reads as amount 0, and a bare number gives an amount with no resource.
        var costs = JsonConvert.DeserializeObject<ResourceRequierement[]>(
            "[\"gold:2\", {\"resource\": \"gold\", \"amount\": 3}, null, \"5\"]", new ResourceRequierementJsonConverter());
        Assert.Equal(new[] { 2, 3, 0, 5 }, costs.Select(c => c.amount));
        Assert.Equal("gold", costs[0].resource.id.ToString());
        Assert.Equal("gold", costs[1].resource.id.ToString());
        Assert.Null(costs[3].resource);
        Assert.Equal("gold: 2", costs[0].ToString());
        // Serialising writes the compact form back, without the space that ToString adds.
        Assert.Equal("\"gold:2\"", JsonConvert.SerializeObject(costs[0], new ResourceRequierementJsonConverter()));
    }

    [Fact]
    public void FactionAndContainer_CountResources_PayOnlyWhatTheyHave()
    {
        var gold = new ConfigurationId("gold");
        var container = new Container();
        container.Add(gold, 3);
        container[gold] -= 3;
        Assert.Empty(container.Items);                              // zero removes the entry
        Assert.Equal(0, container.Get(ConfigurationId.Invalid));
        container.SetItems(new Dictionary<ConfigurationId, int> { [gold] = 4 });

        var faction = new Faction(0, "Azure");
        int updates = 0;
        faction.OnResourceUpdate += () => updates++;
        faction.Container.SetItems(container);
        var cost = JsonConvert.DeserializeObject<ResourceRequierement[]>("[\"gold:3\"]", new ResourceRequierementJsonConverter());
        Assert.True(faction.CanPay(cost) && faction.HasResources(cost));
        faction.Pay(cost);
        Assert.Equal(1, faction[gold]);
        // Pay left 4 − 3 = 1 gold, so the same cost is now refused.
        Assert.False(faction.CanPay(cost));
        faction[gold] = 7;
        Assert.Equal(2, updates);
        // A null cost always counts as payable.
        Assert.True(faction.CanPay(null));
    }

    // ── Generation ───────────────────────────────────────────────────────

    [Fact]
    public void LevelGenerator_SameSeedSameMap_HexCut_SymmetricNeighbours_OneStartRegionPerFaction()
    {
        var config = Config<GeneratorConfig>("generator");
        // Only the array's length of four is used; its entries are null.
        var a = LevelGenerator.Generate(config, new FactionConfig[4]);
        var b = LevelGenerator.Generate(config, new FactionConfig[4]);
        // The explicit seed 7 replaces the configured 42, so the layout differs.
        var c = LevelGenerator.Generate(config, new FactionConfig[4], null, 7);
        Assert.Equal(a.Regions.Select(r => (r.X, r.Z, r.Terrain)), b.Regions.Select(r => (r.X, r.Z, r.Terrain)));
        Assert.NotEqual(a.Regions.Select(r => (r.X, r.Z)), c.Regions.Select(r => (r.X, r.Z)));

        // In a 6 by 4 rectangle the corners (0,0) and (5,3) are cut and the inner cell (3,1) is
        // kept.
        Assert.True(LevelGenerator.IsHexCut(0, 0, 6, 4, 3));        // corners of the rectangle are cut
        Assert.True(LevelGenerator.IsHexCut(5, 3, 6, 4, 3));
        Assert.False(LevelGenerator.IsHexCut(3, 1, 6, 4, 3));

        foreach (var r in a.Regions)
        {
            Assert.NotEmpty(r.NeighborIds);
            // Neighbour lists must be symmetric; each region must appear in every neighbour's
            // list.
            foreach (int n in r.NeighborIds) Assert.Contains(r.Id, a.Regions[n].NeighborIds);
        }

        var starts = a.Regions.Where(r => r.FactionId >= 0).ToList();
        Assert.Equal(new[] { 0, 1, 2, 3 }, starts.Select(r => r.FactionId).OrderBy(f => f));
        Assert.All(starts, r => Assert.False(r.IsImpassable));
        Assert.All(starts, r => Assert.Equal(2, a.GetArmiesInRegion(r.Id).Count));
        // Faction 0 is the human player and the rest are AI.
        Assert.Equal(new[] { false, true }, a.Factions.Take(2).Select(f => f.IsAI));
    }

    [Fact]
    public void LevelGenerator_InlandSeas_AndBorderRegionsAreImpassable()
    {
        // A 4 by 6 square grid with no border regions and no sea keeps all 24 cells.
        var noSea = LevelGenerator.Generate(With<GeneratorConfig>(("Rows", 4), ("Cols", 6), ("AddBorderRegions", false),
            ("InlandSeaChance", 0f), ("CellSpacing", 3f), ("NeighborRadius", 4.5f), ("Mode", GridMode.Square)));
        Assert.Equal(24, noSea.Regions.Count);
        Assert.DoesNotContain(noSea.Regions, r => r.IsImpassable);

        var allSea = LevelGenerator.Generate(With<GeneratorConfig>(("Rows", 4), ("Cols", 6), ("AddBorderRegions", true),
            ("InlandSeaChance", 1f), ("CellSpacing", 3f), ("NeighborRadius", 4.5f), ("Mode", GridMode.Hex)));
        Assert.All(allSea.Regions, r => Assert.True(r.IsImpassable));
        Assert.DoesNotContain(allSea.Regions, r => r.FactionId >= 0);
    }

    // ── The model's turn rules ───────────────────────────────────────────

    [Fact]
    public void MapModel_TurnsSkipEliminatedFactions_IncomeMinusUpkeep_NextRoundAfterTheLast()
    {
        var map = Row(0, 1, 2, 0);
        map.Regions[3].Building = Config<BuildingConfig>("mine");
        var army = Army(map, 0, 0);
        Army(map, 0, 3);
        army.HasMoved = true;
        map.Factions[0].ActionsRemaining = 0;
        // Faction 1 now holds nothing, so the turn passes from 0 straight to 2.
        map.Regions[1].FactionId = 2;                              // faction 1 loses its only region

        map.EndTurn();
        Assert.Equal(2, map.CurrentFaction.Id);
        Assert.Equal(1, map.Round);
        int gold = map.Factions[0].Gold;
        // Wrapping past the last faction back to 0 starts the next round.
        map.EndTurn();
        Assert.Equal(0, map.CurrentFaction.Id);
        Assert.Equal(2, map.Round);
        Assert.False(army.HasMoved);
        Assert.Equal(2, map.Factions[0].ActionsRemaining);
        Assert.Equal(gold + (1 + 1 + 3) - (1 + 2), map.Factions[0].Gold);   // two regions and a mine, upkeep 1 + 2

        map.Factions[0].InitMarket(Config<MarketConfig>("market"), new System.Random(1));
        // The expected 0 + 1 depends on the draws of Random(1) and the market configuration.
        Assert.Equal(0 + 1, map.GetArmyCost(map.Factions[0], 0) + map.GetArmyCost(map.Factions[0], 1));
    }

    [Fact]
    public void MapModel_VictorOnlyWhenOneFactionHoldsRegions_ReachableRegionsStopAtEnemies()
    {
        // Faction 1 still holds region 3, so there is no victor yet.
        var map = Row(0, 0, 0, 1, -2, 0);
        Assert.Null(map.GetVictor());
        var army = Army(map, 0, 1);
        Assert.Equal(new[] { 0, 2 }, map.GetReachableRegions(army).OrderBy(i => i));   // range 2 stops at the enemy
        var nearEnemy = Army(map, 0, 2);
        // An adjacent enemy region is reachable, and the army's own region is never listed.
        Assert.Equal(new[] { 0, 1, 3 }, map.GetReachableRegions(nearEnemy).OrderBy(i => i));
        Assert.DoesNotContain(4, map.GetReachableRegions(Army(map, 1, 3)));               // impassable
        map.Regions[3].FactionId = 0;
        // Region 4 is unowned, so faction 0 is now the only faction holding regions.
        Assert.Same(map.Factions[0], map.GetVictor());
        Assert.True(map.IsEliminated(map.Factions[1]));
    }

    [Fact]
    public void MapModel_SlotsKeepTheirPlaces_NewArmiesFillGaps_MovingFreesTheSlot()
    {
        var map = Row(0, 0);
        var a = Army(map, 0, 0);
        var b = Army(map, 0, 0);
        var c = Army(map, 0, 0);
        Assert.Equal(new[] { 0, 1, 2 }, new[] { a.SlotIndex, b.SlotIndex, c.SlotIndex });
        map.MoveArmy(b, 1);
        // In its new region, b takes the first free slot.
        Assert.Equal(0, b.SlotIndex);
        Assert.True(b.HasMoved);
        Assert.Equal(3, map.GetSlotCapacity(0));                   // c keeps slot 2
        var d = Army(map, 0, 0);
        // The new army fills the gap b left instead of appending at 3.
        Assert.Equal(1, d.SlotIndex);
    }

    // ── Combat ───────────────────────────────────────────────────────────

    // The first seed whose round satisfies the condition.
    static (MapModel map, CombatRound round) FindRound(System.Func<MapModel> build, System.Func<CombatRound, bool> wanted)
    {
        // A fresh map is built for each seed because ApplyRound changes it. The search throws
        // after 1000 seeds, so changed dice rules may need a new condition.
        for (int seed = 0; seed < 1000; seed++)
        {
            var map = build();
            // In every fixture here, region 1 is the contested one.
            var round = CombatSystem.RollRound(map.Regions[1], new System.Random(seed), map);
            if (wanted(round)) return (map, round);
        }
        throw new System.Exception("no seed gives that round");
    }

    [Fact]
    public void Combat_GarrisonBrokenCapturesTheRegion_GarrisonHeldSendsAttackersBack()
    {
        // Region 1 belongs to faction 0 but holds no armies, so the attackers face only a
        // garrison.
        MapModel Garrison() { var m = Row(1, 0); Army(m, 1, 1); return m; }
        var map = Garrison();
        Assert.True(CombatSystem.HasConflict(map.Regions[1], map));
        Assert.Single(CombatSystem.GetConflictRegions(map));

        var (won, round) = FindRound(Garrison, r => r.AttackerWins);
        Assert.True(round.IsGarrison);
        Assert.Equal(-1, round.DefenderFactionId);
        Assert.True(CombatSystem.ApplyRound(round, won));
        Assert.Equal(1, won.Regions[1].FactionId);

        var (held, lost) = FindRound(Garrison, r => !r.AttackerWins);
        CombatSystem.ApplyRound(lost, held);
        Assert.True(lost.AttackerRetreats);
        // The attackers fall back to region 0, their own neighbour.
        Assert.Equal(0, lost.AttackerRetreatedToRegionId);
        Assert.Equal(0, held.Armies[0].RegionId);
        Assert.False(CombatSystem.HasConflict(held.Regions[1], held));
    }

    [Fact]
    public void Combat_BigWinKillsTheWorstRoll_SmallWinMakesDefendersRetreat_NoRetreatPathEliminates()
    {
        MapModel Battle() { var m = Row(1, 0, 0); Army(m, 1, 1); Army(m, 0, 1); return m; }
        // A margin of more than 2 between the best rolls costs the defenders an army.
        var (map, big) = FindRound(Battle, r => r.AttackerWins && r.AttackerRolls[0].Total - r.DefenderRolls[0].Total > 2);
        Assert.Same(big.DefenderRolls[0].Army, big.Casualty);
        Assert.True(CombatSystem.ApplyRound(big, map));
        Assert.Equal(1, map.Regions[1].FactionId);                   // defenders wiped out: captured

        // A margin of 2 or less kills nobody, and the defenders fall back to region 2, their own.
        var (retreat, small) = FindRound(Battle, r => r.AttackerWins && r.AttackerRolls[0].Total - r.DefenderRolls[0].Total <= 2);
        Assert.Null(small.Casualty);
        CombatSystem.ApplyRound(small, retreat);
        Assert.True(small.DefenderRetreats);
        Assert.Equal(2, small.DefenderRetreatedToRegionId);
        Assert.Equal(1, retreat.Regions[1].FactionId);

        // Region 0 belongs to the attacker, so the defenders have nowhere to retreat.
        MapModel Cornered() { var m = Row(1, 0); Army(m, 1, 1); Army(m, 0, 1); return m; }
        var (cornered, lost) = FindRound(Cornered, r => r.AttackerWins && r.Casualty == null);
        CombatSystem.ApplyRound(lost, cornered);
        Assert.Equal(-1, lost.DefenderRetreatedToRegionId);
        Assert.Single(cornered.Armies);                              // no own neighbour: eliminated

        var all = Battle();
        // No region may remain contested after ResolveAll.
        CombatSystem.ResolveAll(all, new System.Random(3));
        Assert.Empty(CombatSystem.GetConflictRegions(all));
    }

    // ── Cards ────────────────────────────────────────────────────────────

    static (MapModel map, FactionModel me) CardTable(params string[] cards)
    {
        // Region 1 is an enemy's and region 2 is impassable, so they serve as invalid targets.
        var map = Row(0, 1, -2);
        var me = map.Factions[0];
        me.Gold = 5;
        // An unknown id would leave a null slot.
        me.MarketSlots = cards.Select(Config<CardConfig>).ToArray();
        return (map, me);
    }

    [Fact]
    public void Cards_EachEffectApplies_PayingGoldAndAnAction()
    {
        var (map, me) = CardTable("card_tax", "card_levy", "card_mine");
        Assert.True(CardSystem.PlayCard(me.MarketSlots[0], me, null, null, map));
        // Tax costs nothing, yields 3 and uses one action.
        Assert.Equal(5 - 0 + 3, me.Gold);
        Assert.Equal(1, me.ActionsRemaining);
        // A played card empties its market slot.
        Assert.Null(me.MarketSlots[0]);
        Assert.True(CardSystem.PlayCard(me.MarketSlots[1], me, 0, null, map));
        Assert.Equal(0, map.Armies.Single().RegionId);
        // 8 − 2: the levy costs 2 gold.
        Assert.Equal(6, me.Gold);

        var (map2, me2) = CardTable("card_mine", "card_frost", "card_ambush");
        var enemy = Army(map2, 1, 1);
        // Three actions are enough for the three cards played below.
        me2.ActionsRemaining = 3;
        Assert.True(CardSystem.PlayCard(me2.MarketSlots[0], me2, 0, null, map2));
        Assert.Equal("mine", map2.Regions[0].Building.id.ToString());
        Assert.True(CardSystem.PlayCard(me2.MarketSlots[1], me2, 1, null, map2));
        Assert.Equal(TerrainType.Snow, map2.Regions[1].Terrain);
        me2.Gold = 3;
        Assert.True(CardSystem.PlayCard(me2.MarketSlots[2], me2, null, enemy.Id, map2));
        Assert.Empty(map2.Armies);

        var (map3, me3) = CardTable("card_astral_wind");
        Assert.True(CardSystem.PlayCard(me3.MarketSlots[0], me3, null, null, map3));
        // Astral wind only logs, yet it still counts as played.
        Assert.True(Logged("[CardSystem] AstralWind — stub"));
    }

    static bool Logged(string text) => UnityHost.Log.Exists(l => l.Contains(text));

    [Fact]
    public void Cards_RefusedWithoutGoldActionsOrAValidTarget()
    {
        var (map, me) = CardTable("card_levy", "card_frost", "card_ambush", "card_raid");
        var mine = Army(map, 0, 0);
        Assert.False(CardSystem.PlayCard(Config<CardConfig>("card_tax"), me, null, null, map));   // not in the market
        Assert.False(CardSystem.PlayCard(me.MarketSlots[0], me, 1, null, map));                  // OwnRegion: enemy's
        Assert.False(CardSystem.PlayCard(me.MarketSlots[0], me, null, null, map));               // no target
        Assert.False(CardSystem.PlayCard(me.MarketSlots[1], me, 2, null, map));                  // AnyRegion: impassable
        Assert.False(CardSystem.PlayCard(me.MarketSlots[2], me, null, mine.Id, map));            // EnemyArmy: own army
        Assert.False(CardSystem.PlayCard(me.MarketSlots[3], me, 0, null, map));                  // EnemyRegion: own
        me.Gold = 1;
        Assert.False(CardSystem.PlayCard(me.MarketSlots[0], me, 0, null, map));                  // costs 2
        me.Gold = 5;
        me.ActionsRemaining = 0;
        Assert.False(CardSystem.PlayCard(me.MarketSlots[3], me, 1, null, map));
        // Refused plays spend no gold and remove no card.
        Assert.Equal(5, me.Gold);
        Assert.Equal(4, me.MarketSlots.Count(c => c != null));
    }

    // ── Views ────────────────────────────────────────────────────────────

    [Fact]
    public void MapView_MovesRemovesAndResyncsArmyViews_DarkensMovedOnes()
    {
        // Going through the entry scene and the play button produces a generated game.
        Load("Entry");
        UnityHost.ClickButton("PlayButton");
        UnityHost.Run(0.1f);
        var game = Find<GameState>();
        var map = game.Map;
        var view = game.MapView;
        var army = map.Armies[0];
        int from = army.RegionId;
        // The target is the first passable neighbour.
        int to = map.GetRegion(from).NeighborIds.First(n => !map.GetRegion(n).IsImpassable);

        map.MoveArmy(army, to);
        view.MoveArmyVisual(army, from, to);
        // The move animation finishes within 0.45 s, so 0.5 s lets it reach the slot.
        UnityHost.Run(0.5f);
        Assert.Equal(view.GetView(to).GetSlotWorldPosition(army.SlotIndex, map.GetSlotCapacity(to)),
                     view.GetArmyView(army.Id).transform.position);

        view.RefreshArmyMovedStates();
        Color.RGBToHSV(view.GetArmyView(army.Id).GetComponent<Renderer>().material.color, out _, out _, out float moved);
        Color.RGBToHSV(map.GetFaction(army.FactionId).Color, out _, out _, out float fresh);
        // A moved army is 0.15 darker in HSV value, compared to three decimals.
        Assert.Equal(fresh - 0.15f, moved, 3);

        var removed = map.Armies[1];
        map.Armies.Remove(removed);
        var added = new ArmyModel(0, Config<ArmyConfig>("guard"), to);
        map.Armies.Add(added);
        // Slots are assigned before the sync so the new view is placed at its slot.
        map.AssignSlots(to);
        map.GetRegion(to).Building = Config<BuildingConfig>("fortress");
        var oldView = view.GetArmyView(removed.Id);
        var oldMaterial = oldView.GetComponent<Renderer>().material;
        view.SyncWithModel();
        // The frame lets the deferred Destroy run; the removed view's material must go as well.
        UnityHost.Frame();
        Assert.True(oldView == null);
        Assert.True(oldMaterial == null);
        Assert.Null(view.GetArmyView(removed.Id));
        Assert.NotNull(view.GetArmyView(added.Id));
        Assert.Equal("fortress", view.GetView(to).GetComponentInChildren<BuildingView>().Config.id.ToString());
    }

    [Fact]
    public void ArmyView_AnimatesAlongItsCurveToTheTarget()
    {
        var go = Kit.Shape("Army", Color.white);
        var armyView = go.AddComponent<ArmyView>();
        // A null configuration is accepted.
        armyView.Initialize(new ArmyModel(0, null, 0), Color.red);
        Assert.Equal(Color.red, go.GetComponent<Renderer>().material.color);
        bool done = false;
        armyView.AnimateToPosition(new Vector3(4f, 0f, 0f), () => done = true);
        UnityHost.Run(0.15f);
        Assert.InRange(go.transform.position.x, 1.5f, 2.5f);         // ease in-out: half way at half time
        UnityHost.Run(0.3f);
        Assert.True(done);
        Assert.Equal(new Vector3(4f, 0f, 0f), go.transform.position);
    }

    [Fact]
    public void CombatLog_WritesRoundsTurnsAndCards_KeepingTheLastLines()
    {
        var text = Kit.Go("Log").AddComponent<TMPro.TextMeshProUGUI>();
        // Only the last four lines are kept.
        var log = Kit.Go("CombatLog").AddComponent<CombatLogUI>().Set("logText", text).Set("maxLines", 4);
        var map = Row(1, 0);
        map.Factions[0].Name = "Azure";
        map.Factions[1].Name = "Crimson";
        var attacker = Army(map, 1, 1);
        var round = new CombatRound
        {
            RegionId = 1, AttackerFactionId = 1, IsGarrison = true, GarrisonRoll = 3, AttackerWins = true,
            AttackerRolls = new[] { new ArmyRoll { Army = attacker, Roll = 5, Modifier = 1 } }, DefenderRolls = new ArmyRoll[0],
        };
        log.LogCombatRound(round, map.Regions[1], map);
        // The best roll of 6 is roll 5 plus modifier 1.
        Assert.Equal(new[] { "  → best: 6", "  Garrison: 3 (−2) = 1", "  Garrison broken — region captured!", "  Crimson captures R1!" },
            text.text.Split('\n'));

        log.Clear();
        var defender = Army(map, 0, 1);
        log.LogCombatRound(new CombatRound
        {
            RegionId = 1, AttackerFactionId = 1, DefenderFactionId = 0, AttackerRetreats = true, AttackerRetreatedToRegionId = -1,
            AttackerRolls = new[] { new ArmyRoll { Army = attacker, Roll = 2 } }, DefenderRolls = new[] { new ArmyRoll { Army = defender, Roll = 3 } },
        }, map.Regions[1], map);
        Assert.Equal("  Azure holds — attackers retreat!", text.text.Split('\n')[^2]);   // defending armies, not a garrison

        log.Clear();
        log.LogTurnStart(map.Factions[0], 2);
        log.LogCardBought(map.Factions[0], Config<CardConfig>("card_tax"), 0);
        log.LogCardPlayed(map.Factions[0], Config<CardConfig>("card_frost"), "R1");
        // The turn header is preceded by a blank line.
        Assert.Equal(new[] { "", "— Round 2 — Azure's turn —", "Azure buys Tax (−0 gold)", "Azure plays Frost on R1" },
            text.text.Split('\n'));
    }
}
