using System.Linq;
using Configurations.Model.Id;
using UnityEngine;
using Xunit;

/// <summary>The Battle and HexDemo scenes' jobs, and the landscape and view helpers beneath them.</summary>
public sealed class LandscapeJobTests : EngineTest
{
    // An inactive landscape object: add its effects, then activate it, as a scene load would.
    static HexLandscape NewLandscape(int cols = 6, int rows = 5)
    {
        var go = Kit.Go("Landscape");
        go.SetActive(false);
        return go.AddComponent<HexLandscape>().Set("cols", cols).Set("rows", rows).Set("material", Kit.Mat(Color.white));
    }

    static float DrawnTop(int index) => Graphics.InstancesThisFrame[index].matrix.position.y + 5f;   // column height 5

    [Fact]
    public void Battle_FactionsGetTheirStartResources_EscapeGoesToSceneZero()
    {
        Load("Battle");
        var settings = Field<FactionSettings>(Find<BattleController>(), "factions");
        Assert.All(settings.Factions, f => Assert.Equal(10, f[new ConfigurationId("gold")]));
        Assert.Same(FactionSettings.DefaultFaction, settings[5]);

        Key(KeyCode.Escape);
        Assert.Equal("Entry", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        UnityHost.Frame();
        Assert.IsType<MainMenuState>(Shown());
    }

    [Fact]
    public void FactionSettings_StartResourceThatNamesNoResource_IsLoggedAndSkipped()
    {
        var settings = ScriptableObject.CreateInstance<FactionSettings>();
        var type = typeof(FactionSettings).GetNestedType("ResourceAmount", System.Reflection.BindingFlags.NonPublic);
        var entries = System.Array.CreateInstance(type, 2);
        entries.SetValue(System.Activator.CreateInstance(type, true).Set("resource", new Configurations.ConfigurationField().Set("id", "mana")).Set("amount", 4), 0);
        entries.SetValue(System.Activator.CreateInstance(type, true).Set("resource", new Configurations.ConfigurationField().Set("id", "gold")).Set("amount", 3), 1);
        settings.Set("startResources", entries);
        settings.Create();
        Assert.Contains("[error] Resource value is null or not Game Res mana", UnityHost.Errors);
        Assert.All(settings.Factions, f => Assert.Equal(3, f[new ConfigurationId("gold")]));
        Assert.All(settings.Factions, f => Assert.Single(f.Container.Items));
    }

    [Fact]
    public void HexDemo_IslandFromTheDemoSeed_WaterMovesWhileLandStays()
    {
        Load("HexDemo");
        var landscape = Find<HexLandscape>();
        HexIslandGenerator.Generate(landscape.Cols, landscape.Rows, 3.5f, 42, 2.5f, out var heights, out var colors);
        int land = System.Array.FindIndex(heights, h => h > 0.6f);
        int deepSea = 0;
        Assert.Equal(-1.5f + heights[land] * 5.5f, landscape.Heights[land], 3);
        Assert.Equal(colors[land], landscape.Colors[land]);

        var before = Graphics.InstancesThisFrame.Select(i => i.matrix.position.y).ToArray();
        UnityHost.Run(0.3f);
        Assert.NotEqual(before[deepSea + 1], Graphics.InstancesThisFrame[deepSea + 1].matrix.position.y);
        Assert.Equal(before[land], Graphics.InstancesThisFrame[land].matrix.position.y);
    }

    [Fact]
    public void HexIslandGenerator_SeededNoise_FalloffToTheEdges_BiomeColours()
    {
        HexIslandGenerator.Generate(20, 16, 3.5f, 42, 2.5f, out var a, out var colorsA);
        HexIslandGenerator.Generate(20, 16, 3.5f, 42, 2.5f, out var b, out _);
        HexIslandGenerator.Generate(20, 16, 3.5f, 7, 2.5f, out var c, out _);
        Assert.Equal(a, b);
        Assert.NotEqual(a, c);
        Assert.All(a, h => Assert.InRange(h, 0f, 1f));
        Assert.Equal(0f, a[0]);                                      // corners fall into the sea
        Assert.True(a.Max() > HexIslandGenerator.WaterLevel);
        int deep = System.Array.FindIndex(a, h => h <= 0.22f);
        Assert.Equal(new Color(0.05f, 0.10f, 0.45f), colorsA[deep]);
    }

    [Fact]
    public void HexGrid_CentresRoundTripToCells_OddRowsShift_NeighboursClippedAtEdges()
    {
        var origin = HexGrid.HexCenter(0, 0, 0.5f, 5, 4);
        var odd = HexGrid.HexCenter(0, 1, 0.5f, 5, 4);
        Assert.Equal(0.5f * 1.7320508f * 0.5f, odd.x - origin.x, 4);
        Assert.Equal(0.75f, odd.y - origin.y, 4);
        Assert.Equal(-(HexGrid.HexCenter(4, 2, 0.5f, 5, 4).x), origin.x, 4);   // centred on the origin
        for (int row = 0; row < 4; row++)
            for (int col = 0; col < 5; col++)
            {
                var p = HexGrid.HexCenter(col, row, 0.5f, 5, 4);
                Assert.Equal((col, row), HexGrid.WorldToHex(p.x + 0.1f, p.y - 0.1f, 0.5f, 5, 4));
            }
        Assert.Equal(new[] { (1, 0), (0, 1) }, HexGrid.Neighbours(0, 0, 5, 4).ToArray());
        Assert.Equal(6, HexGrid.Neighbours(2, 1, 5, 4).Count());
        Assert.Equal(new[] { (1, 1), (3, 1), (2, 2), (3, 2), (2, 0), (3, 0) }, HexGrid.Neighbours(2, 1, 5, 4).ToArray());   // odd row
        Assert.Equal(new[] { (1, 2), (3, 2), (1, 3), (2, 3), (1, 1), (2, 1) }, HexGrid.Neighbours(2, 2, 5, 4).ToArray());   // even row
    }

    [Fact]
    public void HexLandscape_SumsEffectBuffers_ClampsToTheHeightRange()
    {
        var landscape = NewLandscape();
        landscape.gameObject.SetActive(true);
        int n = landscape.Count;
        landscape.SetData(Enumerable.Repeat(1f, n).ToArray(), Enumerable.Repeat(Color.gray, n).ToArray());
        var lift = new float[n];
        var tint = new Color[n];
        lift[0] = 10f;
        lift[1] = 0.5f;
        tint[1] = new Color(0.1f, 0f, 0f, 0f);
        landscape.RegisterHeightEffect(lift);
        landscape.RegisterHeightEffect(lift);                        // registered once
        landscape.RegisterColorEffect(tint);
        UnityHost.Frame();
        Assert.Equal(4f, DrawnTop(0), 4);                            // clamped to maxHeight
        Assert.Equal(1.5f, DrawnTop(1), 4);
        Assert.Equal(0.6f, Graphics.InstancesThisFrame[1].color.r, 4);
        landscape.UnregisterHeightEffect(lift);
        UnityHost.Frame();
        Assert.Equal(1f, DrawnTop(0), 4);
        Assert.Equal(3, landscape.WorldToHex(landscape.GetHexCenter(3, 2).x, landscape.GetHexCenter(3, 2).y).col);
    }

    [Fact]
    public void StartupEffect_RaisesColumnsFromTheDepth_ThenLetsGo()
    {
        var landscape = NewLandscape();
        landscape.gameObject.AddComponent<LandscapeStartupEffect>().Set("landscape", landscape);
        landscape.gameObject.SetActive(true);
        landscape.SetData(Enumerable.Repeat(2f, landscape.Count).ToArray(), new Color[landscape.Count]);
        UnityHost.Frame();
        float early = DrawnTop(0);
        Assert.True(early < 0f);
        UnityHost.Run(0.8f);
        Assert.InRange(DrawnTop(0), early, 2f);
        UnityHost.Run(3f);
        Assert.Equal(2f, DrawnTop(0), 4);
    }

    [Fact]
    public void WaveEffect_MovesOnlySeaColumns()
    {
        var landscape = NewLandscape();
        landscape.gameObject.AddComponent<LandscapeWaveEffect>().Set("landscape", landscape);
        landscape.gameObject.SetActive(true);
        var heights = Enumerable.Repeat(1f, landscape.Count).ToArray();
        heights[0] = heights[7] = -1f;
        landscape.SetData(heights, new Color[landscape.Count]);
        var seen = new System.Collections.Generic.List<float[]>();
        for (int i = 0; i < 20; i++) { UnityHost.Frame(); seen.Add(Graphics.InstancesThisFrame.Select(x => x.matrix.position.y).ToArray()); }
        Assert.True(seen.Select(s => s[7]).Distinct().Count() > 5);
        Assert.Single(seen.Select(s => s[1]).Distinct());

        heights[7] = 1f;                                             // new data: that sea column is land now
        landscape.SetData(heights, new Color[landscape.Count]);
        UnityHost.Frame();
        Assert.Equal(seen[0][1], Graphics.InstancesThisFrame[7].matrix.position.y);
        Assert.Equal(Color.clear, (Color)Field<Vector4[]>(landscape, "_colorVecs")[7]);
    }

    [Fact]
    public void DemoRipple_RaisesARingAroundTheTappedHex_ThenDiesDown()
    {
        var landscape = NewLandscape(9, 9);
        var demo = landscape.gameObject.AddComponent<HexLandscapeDemo>();
        landscape.gameObject.SetActive(true);
        UnityHost.Frame();
        int centre = 4 * 9 + 4;
        float land = landscape.Heights[centre];
        Assert.True(land > landscape.MinHeight + 0.33f * (landscape.MaxHeight - landscape.MinHeight));   // the island's middle is land

        demo.Ripple(4, 4);
        UnityHost.Run(0.1f);
        Assert.NotEqual(land, landscape.Heights[centre], 3);
        UnityHost.Run(5f);
        Assert.Equal(land, landscape.Heights[centre], 3);
    }

    [Fact]
    public void RippleSpawner_RingsExpandAndFade_BurstsAreStaggered()
    {
        var landscape = NewLandscape(9, 9);
        landscape.gameObject.SetActive(true);
        landscape.SetData(Enumerable.Repeat(0f, 81).ToArray(), new Color[81]);
        var go = Kit.Go("Ripples");
        go.SetActive(false);
        var spawner = go.AddComponent<LandscapeRippleSpawner>().Set("landscape", landscape);
        go.SetActive(true);
        spawner.Spawn(Vector3.zero);
        UnityHost.Frame();
        Assert.True(DrawnTop(4 * 9 + 4) > 0.1f);                     // the crest starts at the centre
        UnityHost.Run(2f);
        Assert.All(Enumerable.Range(0, 81), i => Assert.Equal(0f, DrawnTop(i), 3));   // past its max radius

        spawner.SpawnBurst(Vector3.zero, 3, 0.5f);
        Assert.Single(Field<System.Collections.IList>(spawner, "_active"));
        UnityHost.Run(0.55f);
        Assert.Equal(2, Field<System.Collections.IList>(spawner, "_active").Count);
    }

    [Fact]
    public void DiceSpawner_ShowsTheValueAndColour_AtRegionSlots_ThenDespawns()
    {
        var spawner = ScriptableObject.CreateInstance<DiceSpawner>();
        Assert.Null(spawner.Spawn(3, Vector3.zero));
        Assert.Contains("[warning] [DiceSpawner] dicePrefab is not assigned.", UnityHost.Log);

        var prefab = UnityHost.MakePrefab(Kit.Go("Dice"));
        var mesh = Kit.Shape("Mesh", Color.white, prefab.transform);
        var faces = Enumerable.Range(1, 6).Select(v => new DiceFaceRotation { Value = v, EulerAngles = new Vector3(0, 0, v * 10) }).ToArray();
        prefab.AddComponent<DiceView>().Set("faceRotations", faces).Set("meshRoot", mesh.transform)
            .Set("renderers", new[] { mesh.GetComponent<Renderer>() }).Set("lifetime", 1f).Set("despawnDelay", 0.5f);
        spawner.Set("dicePrefab", prefab.GetComponent<DiceView>()).Set("offset", new Vector3(0, 1, 0));

        var view = spawner.Spawn(4, new Vector3(2, 0, 0), Color.red);
        var clonedMesh = view.transform.GetChild(0);
        Assert.Equal(new Vector3(2, 1, 0), view.transform.position);
        Assert.Equal(Quaternion.Euler(0, 0, 40).ToString(), clonedMesh.localRotation.ToString());
        Assert.Equal(Color.red, clonedMesh.GetComponent<Renderer>().material.color);
        Assert.Equal(Color.white, mesh.GetComponent<Renderer>().sharedMaterial.color);   // the prefab keeps its colour
        var material = clonedMesh.GetComponent<Renderer>().material;
        UnityHost.Run(1.1f);
        Assert.True(view == null);
        Assert.True(material == null);                               // its material copy goes with it

        var region = Kit.Go("Region", null, new Vector3(10, 0, 0)).AddComponent<RegionView>()
            .Set("diceOffsets", new[] { new Vector3(1, 0, 0), new Vector3(0, 0, 1) });
        region.Initialize(new RegionModel(), null, new MapModel(), null);
        Assert.Equal(new Vector3(10, 1, 1), spawner.SpawnAtRegionSlot(1, region, 3).transform.position);   // slot 3 wraps to 1
    }

    [Fact]
    public void FloatingText_SpawnsOnTheCanvasAtTheWorldPoint_LiftsFadesAndExpires()
    {
        var cam = Kit.Go("Camera", null, new Vector3(0, 0, -10)).AddComponent<Camera>();
        cam.gameObject.tag = "MainCamera";
        var prefab = UnityHost.MakePrefab(Kit.Go("Floating"));
        var label = Kit.Go("Label", prefab.transform).AddComponent<TMPro.TextMeshProUGUI>();
        var curve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        prefab.AddComponent<FloatingTextEffect>().Set("textLabel", label).Set("liftCurve", curve)
            .Set("alphaCurve", AnimationCurve.EaseInOut(0, 1, 1, 0)).Set("lifetime", 1f);
        var canvas = Kit.Canvas("Overlay", 0);
        var spawner = canvas.gameObject.AddComponent<FloatingTextSpawner>().Set("prefab", prefab.GetComponent<FloatingTextEffect>());

        Assert.Null(spawner.SpawnAtWorld("+1", new Vector3(0, 0, -20), Color.white));      // behind the camera
        var effect = spawner.SpawnAtWorld("+3 gold", Vector3.zero, Color.yellow);
        var rect = (RectTransform)effect.transform;
        Assert.Equal(Vector2.zero, rect.anchoredPosition);           // the screen centre
        Assert.Equal("+3 gold", effect.GetComponentInChildren<TMPro.TMP_Text>().text);
        UnityHost.Run(0.5f);
        Assert.Equal(40f, rect.anchoredPosition.y, 0);
        Assert.Equal(0.5f, effect.GetComponent<CanvasGroup>().alpha, 1);
        UnityHost.Run(0.6f);
        Assert.True(effect == null);

        var prefab3D = UnityHost.MakePrefab(Kit.Go("Floating3D"));
        var text3D = prefab3D.AddComponent<TMPro.TextMeshPro>();
        prefab3D.AddComponent<FloatingText3DEffect>().Set("textMesh", text3D).Set("liftCurve", curve)
            .Set("alphaCurve", AnimationCurve.EaseInOut(0, 1, 1, 0));
        var spawner3D = ScriptableObject.CreateInstance<FloatingText3DSpawner>().Set("prefab", prefab3D.GetComponent<FloatingText3DEffect>());
        var effect3D = spawner3D.Spawn("Captured!", new Vector3(1, 0, 0), Color.green, 0.5f);
        UnityHost.Run(0.3f);
        Assert.Equal(0f, effect3D.GetComponent<TMPro.TMP_Text>().color.a);   // waits for its delay
        UnityHost.Run(0.5f);
        Assert.True(effect3D.transform.position.y > 0f);
        Assert.Equal(cam.transform.rotation.ToString(), effect3D.transform.rotation.ToString());
        UnityHost.Run(1.5f);
        Assert.True(effect3D == null);
    }
}
