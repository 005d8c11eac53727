/*
 * Shows an end-of-game results screen. Show clears earlier content, points the UI camera at a
 * RenderTexture drawn over a dark overlay canvas, and starts ShowRoutine, which builds one row per
 * CombatTokenStat and animates its damage and biser dice in turn. 3D objects and extra root
 * canvases are tracked in spawned, while texts and buttons are children of this object, and Show
 * destroys both before building anew. Update polls raw mouse clicks against button rectangles
 * instead of using an EventSystem. DoRestart optionally resets BiserManager and UpgradeManager,
 * restores the camera and reloads the active scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;

public class VictoryUI : MonoBehaviour
{
    // ============================================================
    // INSPECTOR
    // ============================================================
    [Header("Ссылки")]
    public Camera uiCamera;
    /// <summary>
    /// Instantiated once per row at 30% across the screen, rotated 90° about X and scaled to 0.22;
    /// rows skip it when this or uiCamera is null.
    /// </summary>
    public GameObject tokenIndicatorPrefab;
    /// <summary>
    /// Handed to every HealthDiceDisplay; when null, or without uiCamera, no dice displays are made
    /// and rows show text only.
    /// </summary>
    public GameObject dicePrefab;

    [Header("Кубики урона")]
    public float diceSpacing = 0.9f;
    /// <summary>
    /// Biser dice use 85% of this scale.
    /// </summary>
    public float diceScale = 0.55f;

    [Header("Позиционирование 3D")]
    public float depth = 10f;   // перед камерой UI

    [Header("Тайминг")]
    public float initialDelay = 0.7f;
    public float rowDelay = 0.6f;
    /// <summary>
    /// Also the per-point wait in ShowRoutine, so timing scales with the amount shown.
    /// </summary>
    public float damageStepDuration = 0.15f;

    // ============================================================
    // ПУБЛИЧНОЕ
    // ============================================================
    public bool IsShowing { get { return waiting; } }

    // ============================================================
    // ПРИВАТНОЕ
    // ============================================================
    Canvas overlayCanvas;
    /// <summary>
    /// waiting is true from Show until DoRestart and gates all input; animationDone becomes true
    /// only after the buttons exist.
    /// </summary>
    bool waiting, animationDone;

    List<CombatTokenStat>    currentStats;
    /// <summary>
    /// Both arrays are indexed like the stats list; an entry stays null when dice could not be
    /// built for that row.
    /// </summary>
    HealthDiceDisplay[]      rowHdds;   // убийство
    HealthDiceDisplay[]      biserHdds; // бисер
    /// <summary>
    /// Guards BuildRow so a row is never built twice.
    /// </summary>
    bool[]                   rowsBuilt;

    /// <summary>
    /// These objects are not parented to this canvas, so destroying its children would miss them;
    /// Show and DoRestart destroy them explicitly.
    /// </summary>
    List<GameObject> spawned = new List<GameObject>();   // все созданные GO (2D + 3D)

    /// <summary>
    /// Non-null only while the camera is redirected; RestoreCamera uses this to decide whether to
    /// put the saved camera settings back.
    /// </summary>
    RenderTexture resultRT;
    CameraClearFlags origClearFlags;
    Color origBGColor;

    /// <summary>
    /// A null rect means that button does not exist yet, and IsHit then returns false.
    /// </summary>
    RectTransform restartBtnRect;
    RectTransform resetBtnRect;
    GameObject confirmCanvas;
    bool confirmShowing;
    RectTransform confirmResetBtnRect;
    RectTransform confirmCancelBtnRect;

    // ============================================================
    void Awake()
    {
        // Reuses an existing Canvas or adds one; order 20 puts it above the background canvases at
        // 15 and 16 and below the confirmation popup at 30.
        var c = gameObject.GetComponent<Canvas>();
        if (c == null) c = gameObject.AddComponent<Canvas>();
        overlayCanvas = c;
        overlayCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        overlayCanvas.sortingOrder = 20;
        if (gameObject.GetComponent<CanvasScaler>() == null)
            gameObject.AddComponent<CanvasScaler>();
        if (gameObject.GetComponent<GraphicRaycaster>() == null)
            gameObject.AddComponent<GraphicRaycaster>();
        // Starts hidden, so Update does not run until Show activates it.
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (!waiting) return;
        if (!Input.GetMouseButtonDown(0)) return;
        // While the popup is open only its two buttons respond; clicks on the main buttons
        // underneath are ignored.
        if (confirmShowing)
        {
            if (IsHit(confirmResetBtnRect)) DoRestart(true);
            else if (IsHit(confirmCancelBtnRect)) CloseConfirmPopup();
        }
        else
        {
            // Main buttons are created at the end of ShowRoutine, so earlier clicks do nothing.
            if (!animationDone) return;
            if      (IsHit(restartBtnRect)) RestartGame();
            else if (IsHit(resetBtnRect))   AskConfirmReset();
        }
    }

    // ============================================================
    // SHOW
    // ============================================================
    public void Show(List<CombatTokenStat> stats)
    {
        AudioManager.instance.PlayGameVictory();

        // Чистим старые 2D элементы (Canvas children)
        foreach (Transform child in transform) Destroy(child.gameObject);
        foreach (var go in spawned) if (go != null) Destroy(go);
        spawned.Clear();
        // Stops a routine from an earlier Show so it cannot keep writing into the arrays rebuilt
        // below.
        StopAllCoroutines();

        // Undoes any earlier redirect before the camera state is saved again; otherwise
        // origClearFlags would capture the transparent settings applied below.
        RestoreCamera();
        restartBtnRect = resetBtnRect = null;

        currentStats = stats;

        // One slot per stat; arrays are resized on every Show.
        rowHdds    = new HealthDiceDisplay[stats.Count];
        biserHdds  = new HealthDiceDisplay[stats.Count];
        rowsBuilt  = new bool[stats.Count];
        animationDone = false;
        waiting = true;
        gameObject.SetActive(true);

        // With a camera, 3D content renders off-screen with a clear background, canvas 16 shows
        // that texture over the 85%-black canvas 15, and this canvas (order 20) draws texts and
        // buttons on top.
        if (uiCamera != null)
        {
            // Сохраняем состояние камеры
            origClearFlags = uiCamera.clearFlags;
            origBGColor    = uiCamera.backgroundColor;

            // Создаём RenderTexture — всё 3D UI рендерим сюда
            resultRT = new RenderTexture(Screen.width, Screen.height, 16, RenderTextureFormat.ARGB32);
            resultRT.Create();

            uiCamera.clearFlags    = CameraClearFlags.SolidColor;
            uiCamera.backgroundColor = Color.clear; // прозрачный фон
            // From here the camera draws only into resultRT until RestoreCamera clears the target.
            uiCamera.targetTexture = resultRT;

            // Canvas 15 — тёмный фон (ScreenSpaceOverlay, не трогает 3D-сцену)
            spawned.Add(MakeFullscreenCanvas(15, go =>
                go.AddComponent<Image>().color = new Color(0, 0, 0, 0.85f)));

            // Canvas 16 — RenderTexture как RawImage поверх тёмного фона
            spawned.Add(MakeFullscreenCanvas(16, go =>
            {
                var ri = go.AddComponent<RawImage>();
                ri.texture = resultRT;
                ri.color = Color.white;
            }));
        }
        else
        {
            // Запасной вариант: 2D-фон
            MakeBGFallback();
        }

        StartCoroutine(ShowRoutine(stats));
    }

    // ============================================================
    // КОРУТИНА
    // ============================================================
    System.Collections.IEnumerator ShowRoutine(List<CombatTokenStat> stats)
    {
        // VY turns a viewport fraction into an offset from the centre anchor: on a 1080-pixel-high
        // screen VY(0.82) = 0.32 × 1080 = 345.6 above centre.
        AddText("ИГРА ПРОЙДЕНА!", new Color(1f, 0.85f, 0.1f), 36,
            new Vector2(0, VY(0.82f)), new Vector2(600, 60));
        AddText("Финальный босс повержен", new Color(0.7f, 0.7f, 0.7f), 16,
            new Vector2(0, VY(0.74f)), new Vector2(400, 30));

        yield return new WaitForSeconds(initialDelay);

        int total = stats.Count;
        // Each row appears, then after rowDelay its damage dice fill, then its biser dice.
        for (int i = 0; i < total; i++)
        {
            BuildRow(i);
            yield return new WaitForSeconds(rowDelay);

            // Кубики урона
            if (rowHdds[i] != null && stats[i].damageDealt > 0)
                rowHdds[i].Refresh(stats[i].damageDealt);
            // The wait runs even with zero damage: damageDealt 4 with a 0.15 step waits 4 × 0.15 +
            // 0.3 = 0.9 s, and damageDealt 0 waits 0.3 s.
            yield return new WaitForSeconds(stats[i].damageDealt * damageStepDuration + 0.3f);

            // Кубики бисера
            if (biserHdds[i] != null && stats[i].biserEarned > 0)
                biserHdds[i].Refresh(stats[i].biserEarned);
            // Rows with no biser move straight on to the next row.
            if (stats[i].biserEarned > 0)
                yield return new WaitForSeconds(stats[i].biserEarned * damageStepDuration + 0.15f);
        }

        AddButtons();
        // Set only after the buttons exist, so Update never tests clicks against rects that are
        // not there.
        animationDone = true;
    }

    // ============================================================
    // СТРОКА — с 3D кубиками урона и бисера
    // ============================================================
    void BuildRow(int i)
    {
        if (rowsBuilt[i]) return;
        rowsBuilt[i] = true;

        var stat    = currentStats[i];
        int total   = currentStats.Count;
        // Vertical viewport position of this row; texts and 3D objects share it.
        float vy    = RowVY(i, total);
        // Dead tokens get a dimmer name colour.
        Color nameC = stat.survived ? new Color(0.9f, 0.9f, 0.9f) : new Color(0.48f, 0.48f, 0.48f);

        // 3D TokenIndicator
        if (tokenIndicatorPrefab != null && uiCamera != null)
        {
            Vector3 indPos = ViewportToWorld(0.30f, vy);
            var ind = Instantiate(tokenIndicatorPrefab, indPos, Quaternion.Euler(90, 0, 0));
            ind.transform.localScale = Vector3.one * 0.22f;
            // Layer is set on every descendant, since a child does not take its parent's layer.
            SetLayerRecursive(ind, LayerMask.NameToLayer("UI3D"));

            // Dead tokens are drawn grey instead of their own colour.
            var tokenColor = stat.survived ? stat.tokenColor : new Color(0.33f, 0.33f, 0.33f);
            var tokenRend = ind.GetComponentInChildren<Renderer>();
            if (tokenRend != null)
            {
                // Создаём новый материал чтобы не менять шаблон
                tokenRend.material = new Material(tokenRend.sharedMaterial);
                tokenRend.material.color = tokenColor;
            }
            spawned.Add(ind);
        }

        // Текст имени
        AddText(stat.name, nameC, 18,
            new Vector2(VX(0.36f), VY(vy)), new Vector2(160, 30));

        // Статус
        string st    = stat.survived ? "выжил"  : "погиб";
        Color  stC   = stat.survived ? new Color(0.35f, 0.85f, 0.35f) : new Color(0.85f, 0.35f, 0.35f);
        // Text columns run left to right: name at 36%, status at 44%, the damage label at 53.2%,
        // with dice starting at 57.5%.
        AddText(st, stC, 15, new Vector2(VX(0.44f), VY(vy)), new Vector2(80, 30));

        // Лейбл урона
        AddText("урон:", new Color(0.55f, 0.55f, 0.55f), 15,
            new Vector2(VX(0.532f), VY(vy)), new Vector2(65, 30));

        // 3D кубики урона
        if (dicePrefab != null && uiCamera != null)
        {
            // An empty holder placed in world space in front of the camera, just right of the
            // damage label.
            Vector3 dmgWorldPos = ViewportToWorld(0.575f, vy);
            var dmgGo = new GameObject("DmgDisplay_" + i);
            dmgGo.transform.position = dmgWorldPos;
            dmgGo.transform.rotation = Quaternion.identity;

            var hdd = dmgGo.AddComponent<HealthDiceDisplay>();
            hdd.dicePrefab  = dicePrefab;
            hdd.diceSpacing = diceSpacing;
            hdd.diceScale   = diceScale;
            hdd.stepDuration = damageStepDuration;
            // Starts at zero so the later Refresh in ShowRoutine changes it from empty.
            hdd.SetInstant(0); // пока пусто
            rowHdds[i] = hdd;
            spawned.Add(dmgGo);
        }

        // --- Бисер ---
        float bvy = vy - 0.04f; // вторая строка ниже
        AddText("бисер:", new Color(0.85f, 0.7f, 0.25f), 14,
            new Vector2(VX(0.532f), VY(bvy)), new Vector2(65, 26));

        if (dicePrefab != null && uiCamera != null)
        {
            Vector3 bWorldPos = ViewportToWorld(0.575f, bvy);
            var bGo = new GameObject("BiserDisplay_" + i);
            bGo.transform.position = bWorldPos;
            bGo.transform.rotation = Quaternion.identity;

            var bHdd = bGo.AddComponent<HealthDiceDisplay>();
            bHdd.dicePrefab   = dicePrefab;
            bHdd.diceSpacing  = diceSpacing;
            // Slightly smaller dice than the damage line.
            bHdd.diceScale    = diceScale * 0.85f;
            bHdd.stepDuration = damageStepDuration;
            bHdd.SetInstant(0);
            biserHdds[i] = bHdd;
            spawned.Add(bGo);
        }
    }

    // ============================================================
    // КНОПКИ
    // ============================================================
    void AddButtons()
    {
        // Prompt and buttons sit near the bottom, 17.5% and 13% up the screen.
        AddText("Кликни на кнопку:", new Color(0.5f, 0.5f, 0.5f), 13,
            new Vector2(0, VY(0.175f)), new Vector2(400, 24));

        restartBtnRect = MakeButton("Перезапустить игру",
            new Color(0.15f, 0.5f, 0.15f), new Vector2(-120, VY(0.130f)));
        resetBtnRect   = MakeButton("Начать заново",
            new Color(0.55f, 0.15f, 0.15f), new Vector2(120, VY(0.130f)));
    }

    /// <summary>
    /// Only an Image, with no Button component; clicks are detected by IsHit in Update.
    /// </summary>
    RectTransform MakeButton(string label, Color color, Vector2 pos)
    {
        var go = new GameObject("Btn");
        go.transform.SetParent(transform, false);
        go.AddComponent<Image>().color = color;

        var rt = go.GetComponent<RectTransform>();
        rt.pivot = rt.anchorMax = rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = pos;
        rt.sizeDelta = new Vector2(210, 58);

        AddTextToParent(go.transform, label, Color.white, 16, Vector2.zero, new Vector2(200, 54));
        return rt;
    }

    // ============================================================
    // КЛИК ПО КНОПКАМ (raw input — не зависит от EventSystem)
    // ============================================================
    bool IsHit(RectTransform rt)
    {
        if (rt == null) return false;
        // A null camera is the correct argument for ScreenSpaceOverlay canvases, where screen
        // points map straight onto the rect.
        return RectTransformUtility.RectangleContainsScreenPoint(
            rt, Input.mousePosition, null);
    }

    void RestartGame() { DoRestart(false); }

    // ------------------------------------------------------------
    // ПОПАП ПОДТВЕРЖДЕНИЯ СБРОСА
    // ------------------------------------------------------------
    void AskConfirmReset()
    {
        // Ignores a second request while the popup is already open.
        if (confirmShowing) return;
        confirmShowing = true;
        confirmResetBtnRect = confirmCancelBtnRect = null;

        // A separate root canvas at order 30, above every other canvas here, so CloseConfirmPopup
        // can remove it as one object.
        confirmCanvas = new GameObject("ConfirmCanvas");
        var c = confirmCanvas.AddComponent<Canvas>();
        c.renderMode = RenderMode.ScreenSpaceOverlay;
        c.sortingOrder = 30;
        confirmCanvas.AddComponent<CanvasScaler>();

        // Затемнение
        var bg = new GameObject("BG");
        bg.transform.SetParent(confirmCanvas.transform, false);
        bg.AddComponent<Image>().color = new Color(0, 0, 0, 0.75f);
        var bgRT = bg.GetComponent<RectTransform>();
        bgRT.anchorMin = Vector2.zero; bgRT.anchorMax = Vector2.one;
        // Zero anchors to one with zero size stretches the dim layer over the whole screen.
        bgRT.sizeDelta = Vector2.zero; bgRT.anchoredPosition = Vector2.zero;

        // Панель
        var panel = new GameObject("Panel");
        panel.transform.SetParent(confirmCanvas.transform, false);
        panel.AddComponent<Image>().color = new Color(0.12f, 0.12f, 0.12f, 1f);
        var panRT = panel.GetComponent<RectTransform>();
        panRT.pivot = panRT.anchorMax = panRT.anchorMin = new Vector2(0.5f, 0.5f);
        panRT.anchoredPosition = Vector2.zero;
        panRT.sizeDelta = new Vector2(460, 180);

        AddTextToParent(panel.transform, "Будет сброшен весь прогресс!", Color.white, 20,
            new Vector2(0, 42), new Vector2(420, 40));
        AddTextToParent(panel.transform, "Продолжить?", new Color(0.7f, 0.7f, 0.7f), 15,
            new Vector2(0, 8), new Vector2(420, 30));

        // The two buttons sit 90 px either side of the panel centre, below the message.
        confirmResetBtnRect  = MakeButtonOnParent(panel.transform, "Сбросить",
            new Color(0.65f, 0.15f, 0.15f), new Vector2(-90, -45), new Vector2(160, 48));
        confirmCancelBtnRect = MakeButtonOnParent(panel.transform, "Отмена",
            new Color(0.30f, 0.30f, 0.30f), new Vector2( 90, -45), new Vector2(160, 48));
    }

    /// <summary>
    /// Like MakeButton, but with a chosen parent and size; the label box matches the button size.
    /// </summary>
    RectTransform MakeButtonOnParent(Transform parent, string label, Color color, Vector2 pos, Vector2 size)
    {
        var go = new GameObject("Btn");
        go.transform.SetParent(parent, false);
        go.AddComponent<Image>().color = color;
        var rt = go.GetComponent<RectTransform>();
        rt.pivot = rt.anchorMax = rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
        AddTextToParent(go.transform, label, Color.white, 16, Vector2.zero, size);
        return rt;
    }

    /// <summary>
    /// Works when no popup is open, which DoRestart relies on.
    /// </summary>
    void CloseConfirmPopup()
    {
        confirmShowing = false;
        confirmResetBtnRect = confirmCancelBtnRect = null;
        if (confirmCanvas != null) { Destroy(confirmCanvas); confirmCanvas = null; }
    }

    /// <summary>
    /// resetProgress is true only from the popup's reset button; the main restart button passes
    /// false.
    /// </summary>
    void DoRestart(bool resetProgress)
    {
        // Prevents a second restart once the screen has been closed.
        if (!waiting) return;
        CloseConfirmPopup();

        if (resetProgress && BiserManager.instance != null)
            BiserManager.instance.ResetAll();
        if (resetProgress && UpgradeManager.instance != null)
            UpgradeManager.instance.ResetAll();

        // Teardown order: stop the routine, hide, destroy spawned objects and restore the camera
        // before the scene reload.
        waiting = false; animationDone = false;
        StopAllCoroutines();
        gameObject.SetActive(false);
        foreach (var go in spawned) if (go != null) Destroy(go);
        spawned.Clear();
        RestoreCamera();
        // Reloads the current scene by name.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    // ============================================================
    // ХЕЛПЕРЫ
    // ============================================================
    GameObject MakeFullscreenCanvas(int sortOrder, System.Action<GameObject> setup)
    {
        // Created at root level, not under this object, so the caller must add it to spawned;
        // setup receives a stretched child to put an Image or RawImage on.
        var cgo = new GameObject("VictoryCanvas_" + sortOrder);
        var c = cgo.AddComponent<Canvas>();
        c.renderMode = RenderMode.ScreenSpaceOverlay;
        c.sortingOrder = sortOrder;
        cgo.AddComponent<CanvasScaler>();

        var content = new GameObject("Content");
        content.transform.SetParent(cgo.transform, false);
        var rt = content.AddComponent<RectTransform>();
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
        rt.sizeDelta = Vector2.zero; rt.anchoredPosition = Vector2.zero;

        setup(content);
        return cgo;
    }

    /// <summary>
    /// Used only without uiCamera; as the first child it draws behind the texts added later.
    /// </summary>
    void MakeBGFallback()
    {
        var bg = new GameObject("BG");
        bg.transform.SetParent(transform, false);
        bg.AddComponent<Image>().color = new Color(0, 0, 0, 0.85f);
        var r = bg.GetComponent<RectTransform>();
        r.anchorMin = Vector2.zero; r.anchorMax = Vector2.one;
        r.sizeDelta = Vector2.zero; r.anchoredPosition = Vector2.zero;
    }

    void AddText(string text, Color color, int size, Vector2 pos, Vector2 sizeDelta)
    {
        AddTextToParent(transform, text, color, size, pos, sizeDelta);
    }

    void AddTextToParent(Transform parent, string text, Color color, int size,
                         Vector2 pos, Vector2 sizeDelta)
    {
        var go = new GameObject("T");
        go.transform.SetParent(parent, false);
        var t = go.AddComponent<Text>();
        t.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        t.text = text; t.color = color; t.fontSize = size;
        t.alignment = TextAnchor.MiddleCenter;
        // Texts never catch pointer events.
        t.raycastTarget = false;
        var rt = go.GetComponent<RectTransform>();
        rt.pivot = rt.anchorMax = rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = pos; rt.sizeDelta = sizeDelta;
    }

    // ---- Viewport → Screen (2D Canvas позиционирование)
    float VX(float vx) { return (vx - 0.5f) * Screen.width; }
    /// <summary>
    /// VX does the same for width: VX(0.36) on a 1920-pixel-wide screen = −0.14 × 1920 = −268.8,
    /// left of centre.
    /// </summary>
    float VY(float vy) { return (vy - 0.5f) * Screen.height; }

    // ---- Viewport → World (3D позиционирование)
    Vector3 ViewportToWorld(float vx, float vy)
    {
        // Callers only reach this with a camera set.
        if (uiCamera == null) return Vector3.zero;
        var pr = uiCamera.pixelRect;
        float aspect  = pr.width / pr.height;
        // orthographicSize is half the view height; with size 5 and a 16:9 rect, halfW ≈ 8.89, so
        // vx 0.30 lands (0.6 − 1) × 8.89 ≈ −3.56 units along the camera's right axis.
        float halfH   = uiCamera.orthographicSize;
        float halfW   = halfH * aspect;
        return uiCamera.transform.position
             + uiCamera.transform.right   * ((vx * 2f - 1f) * halfW)
             + uiCamera.transform.up      * ((vy * 2f - 1f) * halfH)
             + uiCamera.transform.forward * depth;
    }

    /// <summary>
    /// Centres the block of rows: n = 3 gives startVY = 0.5 + 2 × 0.055 = 0.61, so rows sit at
    /// 0.61, 0.50 and 0.39.
    /// </summary>
    float RowVY(int i, int n)
    {
        // Центр экрана = 0.5. Строки от верха вниз с шагом 0.11
        float startVY = 0.5f + (n - 1) * 0.11f * 0.5f;
        return startVY - i * 0.11f;
    }

    void RestoreCamera()
    {
        // Restores only when Show redirected the camera; otherwise the saved flags could hold
        // stale values.
        if (uiCamera != null && resultRT != null)
        {
            uiCamera.targetTexture  = null;
            uiCamera.clearFlags     = origClearFlags;
            uiCamera.backgroundColor = origBGColor;
        }
        // Frees the texture's GPU memory; the next Show with a camera makes a new one.
        if (resultRT != null) { resultRT.Release(); resultRT = null; }
    }

    // ---- Рекурсивная смена слоя
    static void SetLayerRecursive(GameObject go, int layer)
    {
        // Recurses through the whole child tree.
        go.layer = layer;
        foreach (Transform child in go.transform)
            SetLayerRecursive(child.gameObject, layer);
    }
}
