using System.Linq;
using Configurations.Model.Id;
using Configurations.Scriptable;
using UnityEngine;
using Xunit;

/// <summary>The Entry scene's jobs, played through the player's scene and the frame loop.</summary>
public sealed class EntryJobTests : EngineTest
{
    static SceneContext Context => Find<SceneContext>();

    [Fact]
    public void Entry_ShowsTheMainMenu_PlayShowsTheMapGeneratedFromTheDataFile()
    {
        Load("Entry");
        Assert.IsType<MainMenuState>(Shown());

        Assert.True(UnityHost.ClickButton("PlayButton"));
        UnityHost.Frame();
        var game = Assert.IsType<GameState>(Shown());
        var map = game.Map;

        var expected = LevelGenerator.Generate(ConfigurationDatabase.Get<GeneratorConfig>(new ConfigurationId("generator")),
            new FactionConfig[4]);
        Assert.Equal(expected.Regions.Count, map.Regions.Count);
        Assert.Equal(expected.Regions.Select(r => r.FactionId), map.Regions.Select(r => r.FactionId));
        Assert.Equal(new[] { "Azure League", "Crimson Horde", "Verdant Pact", "Amber Throne" }, map.Factions.Select(f => f.Name));
        Assert.Equal(new Color(0x33 / 255f, 0x66 / 255f, 0xE6 / 255f), map.Factions[0].Color);
        Assert.All(map.Factions, f => Assert.Equal(3, f.MarketSlots.Count(c => c != null)));

        var owned = map.Regions.Where(r => r.FactionId >= 0).ToList();
        Assert.Equal(4, owned.Count);
        Assert.All(owned, r => Assert.Equal("palace", r.Building.id.ToString()));
        Assert.Equal(8, map.Armies.Count);

        var buildings = Object.FindObjectsOfType<BuildingView>();
        Assert.Equal(4, buildings.Length);
        var view = game.MapView.GetArmyView(map.Armies[0].Id);
        Assert.Equal(map.GetFaction(map.Armies[0].FactionId).Color, view.GetComponent<Renderer>().material.color);

        var landscape = game.HexLandscape;
        Assert.Equal(landscape.Count, landscape.Heights.Length);
        var home = owned[0];
        Assert.True(landscape.GetWorldHeight(home.HexCol, home.HexRow) >= 0.3f);   // land platform, not sea
        UnityHost.Run(0.2f);
        float rising = Graphics.InstancesThisFrame.Max(i => i.matrix.position.y);
        UnityHost.Run(4f);
        Assert.True(Graphics.InstancesThisFrame.Max(i => i.matrix.position.y) > rising);   // the columns rose
    }

    [Fact]
    public void Player_TakesTheSceneAfterTheSeed_ABadNumberGetsTheUsageHint()
    {
        var stdout = System.Console.Out;
        var output = new System.IO.StringWriter();
        System.Console.SetOut(output);
        System.Console.SetIn(new System.IO.StringReader("wait x; click 1 y; quit"));
        try { Assert.Equal(0, Program.Main(new[] { "--seed", "3", "Battle" })); }
        finally { System.Console.SetOut(stdout); }

        Assert.NotNull(Find<BattleController>());
        Assert.Equal(2, output.ToString().Split('\n').Count(l => l.StartsWith("? commands")));
        Assert.Contains("player stopped", output.ToString());
    }

    [Fact]
    public void CombatLog_ToggleButtonOpensAndClosesThePanel()
    {
        Load("Entry");
        UnityHost.ClickButton("PlayButton");
        UnityHost.Run(0.1f);
        var panel = UnityHost.SceneObjects.First(g => g.name == "LogPanel");
        Assert.False(panel.activeSelf);
        Assert.True(UnityHost.ClickButton("LogToggle"));
        Assert.True(panel.activeSelf);
        Assert.Equal("▲", panel.transform.parent.GetComponentsInChildren<TMPro.TMP_Text>().Last().text);
        Assert.True(UnityHost.ClickButton("LogToggle"));
        Assert.False(panel.activeSelf);
    }

    [Fact]
    public void VictoryAndDefeat_ShowTheWinner_AndTheirButtonsOpenTheMenuOrANewGame()
    {
        Load("Entry");
        Context.Show(new VictoryToken(new VictoryData("Amber Throne", Color.yellow)));
        UnityHost.Frame();
        var victory = Assert.IsType<VictoryState>(Shown());
        Assert.Equal("Amber Throne", victory.GetComponentsInChildren<TMPro.TMP_Text>().First(t => t.name == "WinnerName").text);
        Assert.Equal(Color.yellow, victory.GetComponentsInChildren<UnityEngine.UI.Image>().First(i => i.name == "WinnerColor").color);
        UnityHost.ClickButton("MenuButton");
        UnityHost.Frame();
        Assert.IsType<MainMenuState>(Shown());

        Context.Show(new DefeatToken(new VictoryData("Crimson Horde", Color.red)));
        UnityHost.Frame();
        Assert.IsType<DefeatState>(Shown());
        UnityHost.ClickButton("PlayAgainButton");
        UnityHost.Frame();
        Assert.IsType<GameState>(Shown());
        Assert.Single(Object.FindObjectsOfType<GameState>());
    }
}
