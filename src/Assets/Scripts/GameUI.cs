/*
 * Builds and drives the in-game HUD: it mirrors token vitality, enemy health, shake points and
 * biser totals into HealthDiceDisplay widgets, and creates three overlay buttons in code (fight,
 * shake, upgrade) that forward clicks to GameManager or CombatManager. Awake publishes the
 * singleton and builds the buttons hidden; Start then reads the board's tokens, subscribes to each
 * token's vitality event and sets every display instantly. After that, other scripts push changes
 * through the Refresh, Show and On methods, while Update hides the top-right buttons whenever
 * combat is active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameUI : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so with several GameUI objects the last to wake wins.
    /// </summary>
    public static GameUI instance;

    public HealthDiceDisplay healthDisplay;
    public HealthDiceDisplay enemyHealthDisplay;
    /// <summary>
    /// A HealthDiceDisplay reused to show shake points as dice rather than health; it is optional,
    /// and every use is null-checked.
    /// </summary>
    public HealthDiceDisplay shakeDisplay;
    /// <summary>
    /// Optional display of the BiserManager total; it is skipped when missing.
    /// </summary>
    public HealthDiceDisplay biserDisplay;
    public TokenPanelUI tokenPanel;
    public EnemyPanelUI enemyPanel;
    public CombatResultUI combatResultUI;
    public GameOverUI gameOverUI;
    public VictoryUI victoryUI;
    public TopRightButtonsUI topRightButtonsUI;

    // Кнопка боя (создаётся в коде)
    private Canvas fightCanvas;
    /// <summary>
    /// Label of the fight button, written only by ShowFightButton.
    /// </summary>
    private Text fightButtonText;

    // Кнопка тряски
    private Canvas shakeCanvas;
    private Text shakeButtonText;

    // Кнопка улучшения
    private Canvas upgradeCanvas;
    private Text upgradeButtonText;

    // Иконки участников боя
    private readonly List<GameObject> participantIndicators = new List<GameObject>();

    /// <summary>
    /// Runs before any Start, so the three canvases exist by the time other scripts call
    /// ShowFightButton, ShowShakeButton or ShowUpgradeButton.
    /// </summary>
    private void Awake()
    {
        instance = this;
        CreateFightButton();
        CreateShakeButton();
        CreateUpgradeButton();
    }

    void Start()
    {
        // Depends on GameManager and its boardManager already holding the token array;
        // healthDisplay and tokenPanel are not null-checked here.
        Token[] tokens = GameManager.instance.boardManager.tokens;
        tokenPanel.Setup(tokens);

        // Every token shares the same handler, which redraws the currently relevant token rather
        // than the one that raised the event.
        foreach (Token t in tokens)
            t.onVitalityChanged += OnVitalityChanged;

        Token cur = tokens[GameManager.instance.currentTokenIndex];
        // SetInstant skips the animation, so the first frame shows the real value instead of
        // counting up from zero.
        healthDisplay.SetInstant(cur.vitality);
        if (shakeDisplay != null)
            shakeDisplay.SetInstant(CombatManager.instance.shakePoints);
        if (biserDisplay != null && BiserManager.instance != null)
            biserDisplay.SetInstant(BiserManager.instance.GetTotal());
    }

    void Update()
    {
        if (topRightButtonsUI != null && CombatManager.instance != null)
        {
            // Re-evaluated every frame, so the buttons come back as soon as combatActive turns
            // false, with no separate event.
            topRightButtonsUI.gameObject.SetActive(!CombatManager.instance.combatActive);
        }
    }

    public void RefreshBiser(int value)
    {
        if (biserDisplay != null)
            biserDisplay.Refresh(value);
    }

    public void OnTokenSelected(int index)
    {
        tokenPanel.UpdateSelection(index);

        Token selected = GameManager.instance.boardManager.tokens[index];
        // The two-argument Refresh spreads the whole change over 0.5 s, so switching from 3 to 15
        // HP takes as long as switching from 3 to 4.
        healthDisplay.Refresh(selected.vitality, 0.5f);
    }

    public void OnTokenDied(int index)
    {
        tokenPanel.MarkDead(index);
    }

    void OnVitalityChanged()
    {
        // During combat the display follows the fighting token; outside combat it follows the
        // token at currentTokenIndex.
        if (CombatManager.instance != null && CombatManager.instance.combatActive)
        {
            Token combatToken = CombatManager.instance.CurrentCombatToken;
            if (combatToken != null)
                healthDisplay.Refresh(combatToken.vitality);
        }
        else
        {
            Token current = GameManager.instance.boardManager.tokens[GameManager.instance.currentTokenIndex];
            healthDisplay.Refresh(current.vitality);
        }
    }

    // ── Кнопка боя ───────────────────────────────────────────────

    void CreateFightButton()
    {
        GameObject go = new GameObject("FightButtonCanvas");
        fightCanvas = go.AddComponent<Canvas>();
        fightCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Order 10 draws these buttons above overlay canvases with a lower sorting order.
        fightCanvas.sortingOrder = 10;
        go.AddComponent<CanvasScaler>();
        // Without a GraphicRaycaster the Button on this canvas would receive no clicks.
        go.AddComponent<GraphicRaycaster>();

        GameObject btnGo = new GameObject("FightButton");
        btnGo.transform.SetParent(go.transform, false);
        Image img = btnGo.AddComponent<Image>();
        img.color = new Color(0.75f, 0.15f, 0.15f, 0.92f);

        Button btn = btnGo.AddComponent<Button>();
        // GameManager.instance is read at click time, not when the button is built.
        btn.onClick.AddListener(() => GameManager.instance.StartPendingCombat());

        RectTransform btnRect = btnGo.GetComponent<RectTransform>();
        // Anchor and pivot sit at bottom-centre, so the 220×65 button rests 20 px above the bottom
        // edge, horizontally centred.
        btnRect.anchorMin = new Vector2(0.5f, 0f);
        btnRect.anchorMax = new Vector2(0.5f, 0f);
        btnRect.pivot = new Vector2(0.5f, 0f);
        btnRect.anchoredPosition = new Vector2(0f, 20f);
        btnRect.sizeDelta = new Vector2(220f, 65f);

        GameObject textGo = new GameObject("Label");
        textGo.transform.SetParent(btnGo.transform, false);
        fightButtonText = textGo.AddComponent<Text>();
        fightButtonText.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        fightButtonText.fontSize = 20;
        fightButtonText.color = Color.white;
        fightButtonText.alignment = TextAnchor.MiddleCenter;

        RectTransform textRect = textGo.GetComponent<RectTransform>();
        // Zero offsets with full anchors stretch the label over the whole button.
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.offsetMin = Vector2.zero;
        textRect.offsetMax = Vector2.zero;

        // Starts hidden; ShowFightButton(true) reveals it.
        fightCanvas.gameObject.SetActive(false);
    }

    public void RefreshEnemyHealth(int value)
    {
        if (enemyHealthDisplay != null)
            enemyHealthDisplay.Refresh(value);
    }

    public void RefreshShakePoints(int value)
    {
        if (shakeDisplay != null)
            shakeDisplay.Refresh(value);
    }

    // ── Кнопка тряски ────────────────────────────────────────────

    void CreateShakeButton()
    {
        GameObject go = new GameObject("ShakeButtonCanvas");
        shakeCanvas = go.AddComponent<Canvas>();
        shakeCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        shakeCanvas.sortingOrder = 10;
        go.AddComponent<CanvasScaler>();
        go.AddComponent<GraphicRaycaster>();

        GameObject btnGo = new GameObject("ShakeButton");
        btnGo.transform.SetParent(go.transform, false);
        Image img = btnGo.AddComponent<Image>();
        img.color = new Color(0.15f, 0.35f, 0.75f, 0.92f);

        Button btn = btnGo.AddComponent<Button>();
        // The shake click goes straight to CombatManager, not through GameManager.
        btn.onClick.AddListener(() => CombatManager.instance.TriggerShake());

        RectTransform btnRect = btnGo.GetComponent<RectTransform>();
        btnRect.anchorMin = new Vector2(0.5f, 0f);
        btnRect.anchorMax = new Vector2(0.5f, 0f);
        btnRect.pivot = new Vector2(0.5f, 0f);
        // 95 px places it above the fight button, whose top edge is at 20 + 65 = 85 px, leaving a
        // 10 px gap.
        btnRect.anchoredPosition = new Vector2(0f, 95f);
        btnRect.sizeDelta = new Vector2(220f, 65f);

        GameObject textGo = new GameObject("Label");
        textGo.transform.SetParent(btnGo.transform, false);
        shakeButtonText = textGo.AddComponent<Text>();
        shakeButtonText.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        shakeButtonText.fontSize = 20;
        shakeButtonText.color = Color.white;
        shakeButtonText.alignment = TextAnchor.MiddleCenter;

        RectTransform textRect = textGo.GetComponent<RectTransform>();
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.offsetMin = Vector2.zero;
        textRect.offsetMax = Vector2.zero;

        shakeCanvas.gameObject.SetActive(false);
    }

    void CreateUpgradeButton()
    {
        GameObject go = new GameObject("UpgradeButtonCanvas");
        upgradeCanvas = go.AddComponent<Canvas>();
        upgradeCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        upgradeCanvas.sortingOrder = 10;
        go.AddComponent<CanvasScaler>();
        go.AddComponent<GraphicRaycaster>();

        GameObject btnGo = new GameObject("UpgradeButton");
        btnGo.transform.SetParent(go.transform, false);
        Image img = btnGo.AddComponent<Image>();
        img.color = new Color(0.75f, 0.6f, 0.1f, 0.92f);

        Button btn = btnGo.AddComponent<Button>();
        // Clicks are forwarded to GameManager.StartPendingUpgrade.
        btn.onClick.AddListener(() => GameManager.instance.StartPendingUpgrade());

        RectTransform btnRect = btnGo.GetComponent<RectTransform>();
        btnRect.anchorMin = new Vector2(0.5f, 0f);
        btnRect.anchorMax = new Vector2(0.5f, 0f);
        btnRect.pivot = new Vector2(0.5f, 0f);
        // Same bottom anchor and 20 px offset as the fight button, but 280 px wide to fit the
        // longer cost text.
        btnRect.anchoredPosition = new Vector2(0f, 20f);
        btnRect.sizeDelta = new Vector2(280f, 65f);

        GameObject textGo = new GameObject("Label");
        textGo.transform.SetParent(btnGo.transform, false);
        upgradeButtonText = textGo.AddComponent<Text>();
        upgradeButtonText.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        upgradeButtonText.fontSize = 18;
        upgradeButtonText.color = Color.white;
        upgradeButtonText.alignment = TextAnchor.MiddleCenter;

        RectTransform textRect = textGo.GetComponent<RectTransform>();
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.offsetMin = Vector2.zero;
        textRect.offsetMax = Vector2.zero;

        upgradeCanvas.gameObject.SetActive(false);
    }

    public void ShowUpgradeButton(bool show, UpgradeCell uc)
    {
        // If Awake has not built the canvas, the call does nothing.
        if (upgradeCanvas == null) return;
        upgradeCanvas.gameObject.SetActive(show);
        // When hiding, the label is left as it was.
        if (!show || upgradeButtonText == null) return;

        // A null cell still leaves the button visible, just with an empty label.
        if (uc == null) { upgradeButtonText.text = ""; return; }

        string label = "";
        // Any upgrade type not listed here keeps an empty label, followed only by the cost tag.
        switch (uc.upgradeType)
        {
            case UpgradeType.UpgradeDiceD3toD6: label = "д3 → д6"; break;
            case UpgradeType.AddNewDice:        label = "Новый куб"; break;
            case UpgradeType.UnlockToken:       label = "Новая фишка"; break;
            case UpgradeType.IncreaseMaxVitality: label = "Макс. HP +" + uc.maxVitalityIncrease; break;
            case UpgradeType.IncreaseMaxShakes:   label = "Тряски +" + uc.maxShakesIncrease; break;
        }

        // Without a BiserManager the total counts as 0, so any positive cost shows the
        // short-of-resources text.
        int biser = BiserManager.instance != null ? BiserManager.instance.GetTotal() : 0;
        string costTag = " (" + uc.cost + "฿)";
        // A total equal to the cost counts as affordable; for example 5 biser and cost 5 gives
        // "ПРОБЕЛ — … (5฿)".
        if (biser < uc.cost)
            upgradeButtonText.text = "НЕДОСТАТОЧНО РЕСУРСОВ — ПРОБЕЛ: " + label + costTag;
        else
            upgradeButtonText.text = "ПРОБЕЛ — " + label + costTag;
    }

    public void OnTokenUnlocked(Token t)
    {
        // A newly unlocked token needs its own subscription before the panel is rebuilt with the
        // updated array.
        t.onVitalityChanged += OnVitalityChanged;
        tokenPanel.Setup(GameManager.instance.boardManager.tokens);
    }

    public void ShowShakeButton(bool show)
    {
        if (shakeCanvas == null) return;
        shakeCanvas.gameObject.SetActive(show);
        // The label is set on every show, because nothing else writes it.
        if (show && shakeButtonText != null)
            shakeButtonText.text = "ТРЯСКА";
    }

    public void ShowFightButton(bool show, List<Token> participants = null)
    {
        if (fightCanvas == null) return;

        fightCanvas.gameObject.SetActive(show);
        // The label is only written when a participant list is passed, so ShowFightButton(true)
        // alone keeps the previous text.
        if (show && participants != null && fightButtonText != null)
            fightButtonText.text = "ПРОБЕЛ — СРАЖАТЬСЯ";

        // Passing null on hide makes UpdateParticipantIndicators only destroy the old icons.
        UpdateParticipantIndicators(show ? participants : null);
    }

    void UpdateParticipantIndicators(List<Token> participants)
    {
        // Old icons are destroyed on every call, so repeated calls never stack duplicates.
        foreach (var go in participantIndicators)
            if (go != null) Destroy(go);
        participantIndicators.Clear();

        if (participants == null || fightCanvas == null) return;

        float size = 40f;
        float spacing = 8f;
        // For 3 participants: width = 3·40 + 2·8 = 136 and startX = −68 + 20 = −48, giving centres
        // at −48, 0 and 48.
        float totalWidth = participants.Count * size + (participants.Count - 1) * spacing;
        float startX = -totalWidth / 2f + size / 2f;
        // The row sits 100 px above the bottom edge of the fight canvas.
        float y = 100f;

        for (int i = 0; i < participants.Count; i++)
        {
            Token t = participants[i];
            GameObject indicator = new GameObject("PI_" + i);
            // Parenting to the fight canvas ties the icons to that canvas, so they vanish whenever
            // the canvas is deactivated.
            indicator.transform.SetParent(fightCanvas.transform, false);

            Image img = indicator.AddComponent<Image>();
            Renderer r = t.GetComponentInChildren<Renderer>();
            // The icon takes the colour of the first Renderer found on the token or its children;
            // a token without one gets white.
            img.color = r != null ? r.material.color : Color.white;

            RectTransform rect = indicator.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(0.5f, 0f);
            rect.anchorMax = new Vector2(0.5f, 0f);
            rect.pivot = new Vector2(0.5f, 0f);
            rect.anchoredPosition = new Vector2(startX + i * (size + spacing), y);
            rect.sizeDelta = new Vector2(size, size);

            participantIndicators.Add(indicator);
        }
    }

}
