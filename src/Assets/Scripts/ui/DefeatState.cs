/*
 * Defeat screen: on enter it shows the winner's name and colour from the token's VictoryData and
 * hooks the buttons to open the main menu or start a new game. On exit it removes all button
 * listeners so entering again does not stack handlers.
 */
using Tyrants.SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public sealed class DefeatState : BaseScene<DefeatToken>
{
    [SerializeField] private SceneContext sceneContext;

    [Header("UI — all optional")]
    [SerializeField] private TMPro.TMP_Text winnerNameText;
    [SerializeField] private Image          winnerColorImage;
    [SerializeField] private Button         menuButton;
    [SerializeField] private Button         playAgainButton;

    protected override void OnEnter(DefeatToken token)
    {
        winnerNameText.SetTextSafe(token.Data.WinnerName);
        winnerColorImage.SetColorSafe(token.Data.WinnerColor);
        menuButton.OnClickAddListenerSafe(OnMenuClicked);
        playAgainButton.OnClickAddListenerSafe(OnPlayAgainClicked);
    }

    protected override void OnExit()
    {
        menuButton.OnClickRemoveAllListenersSafe();
        playAgainButton.OnClickRemoveAllListenersSafe();
    }

    private void OnMenuClicked()      => sceneContext.Show(new MainMenuToken());
    private void OnPlayAgainClicked() => sceneContext.Show(new GameToken());
}
