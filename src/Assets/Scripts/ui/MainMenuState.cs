/*
 * The main menu's scene. Entering it adds a Play handler to the optional button, and exiting
 * removes all of the button's listeners. Play asks the shared SceneContext to show the scene keyed
 * by GameToken.
 */
using Tyrants.SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public sealed class MainMenuState : BaseScene<MainMenuToken>
{
    [SerializeField] private SceneContext sceneContext;

    [Header("UI — optional")]
    [SerializeField] private Button playButton;

    protected override void OnEnter(MainMenuToken token)
    {
        playButton.OnClickAddListenerSafe(OnPlayClicked);
    }

    protected override void OnExit()
    {
        playButton.OnClickRemoveAllListenersSafe();
    }

    private void OnPlayClicked() => sceneContext.Show(new GameToken());
}
