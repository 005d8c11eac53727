using System.Linq;
using Tyrants.SceneManagement;
using UnityEngine;
using Xunit;

public sealed class SceneManagementTests : EngineTest
{
    [Fact]
    public void SceneContext_ShowsTheSceneOfTheTokensType_AndLeavesTheOneBefore()
    {
        var context = Kit.Go("SceneContext").AddComponent<SceneContext>();
        // Scenes are registered as prefabs, so the context shows copies and never the prefab
        // objects themselves.
        var menu = UnityHost.MakePrefab(Kit.Go("MainMenu")).AddComponent<MainMenuState>().Set("sceneContext", context);
        var victory = UnityHost.MakePrefab(Kit.Go("Victory")).AddComponent<VictoryState>().Set("sceneContext", context);
        var text = Kit.Go("Winner", victory.transform).AddComponent<TMPro.TextMeshProUGUI>();
        victory.Set("winnerNameText", text);
        context.Set("scenes", new BaseScene[] { menu, victory });

        context.Show(new MainMenuToken());
        UnityHost.Frame();
        // This array is kept so the menu instance can later be checked for destruction.
        var shown = context.GetComponentsInChildren<BaseScene>();
        Assert.IsType<MainMenuState>(Assert.Single(shown));

        context.Show(new VictoryToken(new VictoryData("Azure League", Color.blue)));
        // Unity's Destroy is deferred, so a frame must pass before the old scene leaves the
        // hierarchy.
        UnityHost.Frame();
        var now = Assert.Single(context.GetComponentsInChildren<BaseScene>());
        Assert.IsType<VictoryState>(now);
        Assert.Equal("Azure League", now.GetComponentInChildren<TMPro.TMP_Text>().text);
        Assert.Equal("", text.text);   // the prefab itself is untouched
        // Unity's overloaded == reports destroyed objects as null, which Assert.Null would not
        // see.
        Assert.True(shown[0] == null);  // the menu was destroyed
    }
}
