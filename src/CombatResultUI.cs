/*
 * Shows an end-of-combat report over the whole screen and tears it down when the player closes it.
 * Show clears leftovers from a previous report, points uiCamera at a screen-sized RenderTexture
 * that a separate canvas displays, and starts ShowRoutine. ShowRoutine adds the title and hint,
 * then builds one row per stat and fills that row's damage and biser dice with pauses. Update
 * sends Space or a left click to SkipAnimation while the rows are still appearing, and to Dismiss
 * once the OK button exists. Dismiss destroys everything tracked in spawned and spawnedMaterials,
 * restores the camera and invokes the onClose callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Боевой отчёт. Один Canvas (Screen Space Overlay) на весь экран:
/// текст рисуется CanvasRenderer-ом, RawImage — снимок 3D-рендера UICamera,
/// плоские индикаторы и кубики урона по координатам фишек.
/// </summary>
public class CombatResultUI : MonoBehaviour
{
    [Header("Ссылки")]
    public Camera uiCamera;
    public GameObject tokenIndicatorPrefab;
    public GameObject dicePrefab;

    /// <summary>
    /// The canvas on this object at sorting order 20. Texts and the OK button are its children, so
    /// deactivating this object hides them.
    /// </summary>
    private Canvas overlayCanvas;
    private Action onDismissCallback;
    /// <summary>
    /// True from Show until Dismiss, and exposed through IsShowing. Dismiss returns early when it
    /// is false, so the close callback cannot run twice for one showing.
    /// </summary>
    private bool waiting;
    /// <summary>
    /// Stays false during initialDelay, so Update ignores Space and clicks in the first pause.
    /// </summary>
    private bool inputEnabled;
    /// <summary>
    /// Set by FinishAnimation. It decides whether input skips the animation or closes the report.
    /// </summary>
    private bool animationDone;

    private List<CombatTokenStat> currentStats;

    [Header("Кубики урона")]
    public float diceSpacing = 0.9f;
    public float diceScale = 0.55f;

    /// <summary>
    /// Both arrays are indexed by stat row. An entry stays null when dicePrefab or uiCamera is
    /// missing, which is why every use is null-checked.
    /// </summary>
    private HealthDiceDisplay[] rowHdds;
    private HealthDiceDisplay[] biserHdds;
    /// <summary>
    /// Lets SkipAnimation call BuildRow for every row without duplicating rows that ShowRoutine has
    /// already built.
    /// </summary>
    private bool[] rowsBuilt;

    [Header("Позиционирование 3D")]
    [Tooltip("Расстояние от UICamera вдоль forward (как в UIAnchor)")]
    public float depth = 10f;

    [Header("Тайминг")]
    public float initialDelay = 0.7f;
    public float rowDelay = 0.6f;
    public float damageStepDuration = 0.15f;

    // Все временные GameObject-ы для явного Destroy() на Dismiss.
    private readonly List<GameObject> spawned = new List<GameObject>();
    // Материалы индикаторов — уничтожаются вместе с ними.
    private readonly List<Material> spawnedMaterials = new List<Material>();

    // Снимок: UICamera рисует 3D в RenderTexture, который показывается
    // через RawImage на полноэкранном Canvas.
    private RenderTexture resultRT;
    /// <summary>
    /// Saved in Show and put back by RestoreCamera.
    /// </summary>
    private CameraClearFlags origClearFlags;
    private Color origBGColor;

    public bool IsShowing
    {
        get { return waiting; }
    }

    void Awake()
    {
        var canvas = GetComponent<Canvas>();
        if (canvas == null) canvas = gameObject.AddComponent<Canvas>();
        overlayCanvas = canvas;
        overlayCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        overlayCanvas.sortingOrder = 20;

        if (GetComponent<CanvasScaler>() == null) gameObject.AddComponent<CanvasScaler>();
        if (GetComponent<GraphicRaycaster>() == null) gameObject.AddComponent<GraphicRaycaster>();

        // The report starts hidden, and Show activates it.
        gameObject.SetActive(false);
    }

    public void Show(bool victory, List<CombatTokenStat> stats, Action onClose)
    {
        // Removes the texts, button and fallback background left from an earlier showing.
        foreach (Transform child in transform) Destroy(child.gameObject);
        foreach (var go in spawned) if (go != null) Destroy(go);
        spawned.Clear();
        foreach (var m in spawnedMaterials) Destroy(m);
        spawnedMaterials.Clear();
        // Stops an earlier ShowRoutine, which would otherwise keep writing into the arrays that
        // are replaced below.
        StopAllCoroutines();
        RestoreCamera(); // На случай повторного Show, пока ещё идёт предыдущий

        currentStats = stats;
        // Each per-row array has exactly stats.Count slots, so stats must not be null.
        rowHdds = new HealthDiceDisplay[stats.Count];
        biserHdds = new HealthDiceDisplay[stats.Count];
        rowsBuilt = new bool[stats.Count];
        animationDone = false;

        inputEnabled = false;
        onDismissCallback = onClose;
        waiting = true;
        gameObject.SetActive(true);

        if (uiCamera != null)
        {
            origClearFlags = uiCamera.clearFlags;
            origBGColor = uiCamera.backgroundColor;
            // The texture is sized to the screen at the moment Show is called, with a 16-bit depth
            // buffer.
            resultRT = new RenderTexture(Screen.width, Screen.height, 16, RenderTextureFormat.ARGB32);
            resultRT.Create();
            // Clearing to transparent makes the texture show only the 3D objects, on top of the
            // dim layer at order 15.
            uiCamera.clearFlags = CameraClearFlags.SolidColor;
            uiCamera.backgroundColor = Color.clear;
            uiCamera.targetTexture = resultRT;

            // Сортировка канвасов: 15 = затемнение, 16 = снимок 3D,
            // 20 = этот канвас (текст, кнопки) с raycaster-ом.
            spawned.Add(MakeFullscreenCanvas(15, false, delegate(GameObject go)
            {
                go.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.72f);
            }));
            spawned.Add(MakeFullscreenCanvas(16, false, delegate(GameObject go)
            {
                var raw = go.AddComponent<RawImage>();
                raw.texture = resultRT;
                raw.color = Color.white;
            }));
        }
        else
        {
            // Резервный вариант без UICamera: просто затемняющий фон.
            MakeBGFallback();
        }

        StartCoroutine(ShowRoutine(victory, stats));
    }

    IEnumerator ShowRoutine(bool victory, List<CombatTokenStat> stats)
    {
        var victoryColor = victory
            ? new Color(0.2f, 0.95f, 0.3f)
            : new Color(0.95f, 0.2f, 0.2f);
        AddText(victory ? "ПОБЕДА!" : "ПОРАЖЕНИЕ", victoryColor, 34,
            new Vector2(0f, VY(0.8f)), new Vector2(500f, 60f));

        var hintColor = new Color(0.5f, 0.5f, 0.5f);
        AddText("Пробел — пропустить / закрыть", hintColor, 14,
            new Vector2(0f, VY(0.17f)), new Vector2(460f, 28f));

        // After this pause, inputEnabled becomes true and Update starts reacting.
        yield return new WaitForSeconds(initialDelay);

        inputEnabled = true;

        for (int i = 0, n = stats.Count; i < n; i++)
        {
            BuildRow(i);

            yield return new WaitForSeconds(rowDelay);

            // Обновляем кубики урона: сначала урон, потом бисер
            if (rowHdds[i] != null && stats[i].damageDealt > 0)
            {
                rowHdds[i].Refresh(stats[i].damageDealt);
            }

            // The wait scales with damage. With damage 4 and a step of 0.15, the wait is 4 × 0.15
            // + 0.3 = 0.9 s. Zero damage still waits 0.3 s.
            yield return new WaitForSeconds(stats[i].damageDealt * damageStepDuration + 0.3f);

            if (biserHdds[i] != null && stats[i].biserEarned > 0)
            {
                biserHdds[i].Refresh(stats[i].biserEarned);
            }

            if (stats[i].biserEarned > 0)
            {
                // The biser wait happens only when biser was earned. For example, 2 × 0.15 + 0.15
                // = 0.45 s.
                yield return new WaitForSeconds(stats[i].biserEarned * damageStepDuration + 0.15f);
            }
        }

        FinishAnimation();
    }

    void BuildRow(int i)
    {
        if (rowsBuilt[i]) return;

        rowsBuilt[i] = true;
        var s = currentStats[i];
        int n = currentStats.Count;
        // Gives the row's vertical viewport fraction. The same fraction places both the canvas
        // texts, through VY, and the 3D objects, through ViewportToWorld.
        float rowY = RowVY(i, n);

        var nameColor = s.survived
            ? new Color(0.9f, 0.9f, 0.9f)
            : new Color(0.48f, 0.48f, 0.48f);

        if (tokenIndicatorPrefab != null && uiCamera != null)
        {
            // The indicator sits at 30% of the viewport width and is rotated 90° about X.
            Vector3 tokenPos = ViewportToWorld(0.30f, rowY);
            GameObject indicator = Instantiate(tokenIndicatorPrefab, tokenPos,
                Quaternion.Euler(90f, 0f, 0f));
            indicator.transform.localScale = Vector3.one * 0.22f;
            SetLayerRecursive(indicator, LayerMask.NameToLayer("UI3D"));

            var ren = indicator.GetComponentInChildren<Renderer>();
            if (ren != null)
            {
                // Assigns a copy of the shared material, so the colour change below affects only
                // this indicator. The copy is listed for destruction.
                ren.material = new Material(ren.sharedMaterial);
                spawnedMaterials.Add(ren.material);
                ren.material.color = s.survived ? s.tokenColor : new Color(0.33f, 0.33f, 0.33f);
            }
            spawned.Add(indicator);
        }

        AddText(s.name, nameColor, 18, new Vector2(VX(0.36f), VY(rowY)), new Vector2(160f, 30f));

        string status = s.survived ? "выжил" : "погиб";
        Color statusColor = s.survived
            ? new Color(0.35f, 0.85f, 0.35f)
            : new Color(0.85f, 0.35f, 0.35f);
        AddText(status, statusColor, 15, new Vector2(VX(0.44f), VY(rowY)), new Vector2(80f, 30f));

        AddText("урон:", new Color(0.55f, 0.55f, 0.55f), 15, new Vector2(VX(0.532f), VY(rowY)), new Vector2(65f, 30f));

        if (dicePrefab != null && uiCamera != null)
        {
            Vector3 dmgPos = ViewportToWorld(0.575f, rowY);
            var dmgGO = new GameObject("DmgDisplay_" + i);
            dmgGO.transform.position = dmgPos;
            dmgGO.transform.rotation = Quaternion.identity;

            var hdd = dmgGO.AddComponent<HealthDiceDisplay>();
            hdd.dicePrefab = dicePrefab;
            hdd.diceSpacing = diceSpacing;
            hdd.diceScale = diceScale;
            hdd.stepDuration = damageStepDuration;
            // Each display starts at zero. ShowRoutine's Refresh or SkipAnimation's SetInstant
            // later sets the real value.
            hdd.SetInstant(0);
            rowHdds[i] = hdd;
            spawned.Add(dmgGO);
        }

        // The biser sub-row sits 0.04 of the viewport height below the damage row.
        float biserY = rowY - 0.04f;
        AddText("бисер:", new Color(0.85f, 0.7f, 0.25f), 14, new Vector2(VX(0.532f), VY(biserY)), new Vector2(65f, 26f));

        if (dicePrefab != null && uiCamera != null)
        {
            Vector3 biserPos = ViewportToWorld(0.575f, biserY);
            var biserGO = new GameObject("BiserDisplay_" + i);
            biserGO.transform.position = biserPos;
            biserGO.transform.rotation = Quaternion.identity;

            var hdd = biserGO.AddComponent<HealthDiceDisplay>();
            hdd.dicePrefab = dicePrefab;
            hdd.diceSpacing = diceSpacing;
            hdd.diceScale = diceScale * 0.85f;  // бисер чуть мельче урона
            hdd.stepDuration = damageStepDuration;
            hdd.SetInstant(0);
            biserHdds[i] = hdd;
            spawned.Add(biserGO);
        }
    }

    void FinishAnimation()
    {
        // The button only appears here, so Update's second branch, Dismiss, becomes reachable only
        // after this runs.
        AddOKButton(new Vector2(0f, VY(0.115f)));
        animationDone = true;
    }

    void SkipAnimation()
    {
        // Halts ShowRoutine wherever it is. BuildRow creates only the missing rows, and every
        // row's displays then jump straight to their final values.
        StopAllCoroutines();
        for (int i = 0, n = currentStats.Count; i < n; i++)
        {
            BuildRow(i);
            if (rowHdds[i] != null) rowHdds[i].SetInstant(currentStats[i].damageDealt);
            if (biserHdds[i] != null) biserHdds[i].SetInstant(currentStats[i].biserEarned);
        }
        FinishAnimation();
    }

    /// <summary>
    /// Canvas на весь экран (ScreenSpaceOverlay) + опц. GraphicRaycaster.
    /// Дочерний GO Content растягивает RectTransform на весь экран.
    /// setup рисует в Content.
    /// </summary>
    GameObject MakeFullscreenCanvas(int sortOrder, bool withRaycaster, Action<GameObject> setup)
    {
        var go = new GameObject("ResultCanvas_" + sortOrder);
        var cv = go.AddComponent<Canvas>();
        cv.renderMode = RenderMode.ScreenSpaceOverlay;
        cv.sortingOrder = sortOrder;
        go.AddComponent<CanvasScaler>();
        if (withRaycaster) go.AddComponent<GraphicRaycaster>();

        var content = new GameObject("Content");
        content.transform.SetParent(go.transform, false);
        var rt = content.AddComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.sizeDelta = Vector2.zero;
        rt.anchoredPosition = Vector2.zero;

        setup(content);
        return go;
    }

    /// <summary>
    /// Parented to this object, so the child-destroy loop in Show removes it.
    /// </summary>
    void MakeBGFallback()
    {
        var bg = new GameObject("BG");
        bg.transform.SetParent(transform, false);
        bg.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.72f);
        var rt = bg.GetComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.sizeDelta = Vector2.zero;
        rt.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// The anchors and pivot are all at the centre, so pos is an offset from the screen centre as
    /// produced by VX and VY.
    /// </summary>
    void AddText(string text, Color color, int size, Vector2 pos, Vector2 sizeDelta)
    {
        var go = new GameObject("T");
        go.transform.SetParent(transform, false);
        var t = go.AddComponent<Text>();
        t.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        t.text = text;
        t.color = color;
        t.fontSize = size;
        t.alignment = TextAnchor.MiddleCenter;
        var rt = go.GetComponent<RectTransform>();
        rt.pivot = rt.anchorMax = rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = pos;
        rt.sizeDelta = sizeDelta;
    }

    void AddOKButton(Vector2 pos)
    {
        var btnGO = new GameObject("OKBtn");
        btnGO.transform.SetParent(transform, false);
        btnGO.AddComponent<Image>().color = new Color(0.2f, 0.45f, 0.8f, 1f);
        var btn = btnGO.AddComponent<Button>();
        // Clicking OK goes through the same Dismiss as the keyboard path.
        btn.onClick.AddListener(Dismiss);

        var rt = btnGO.GetComponent<RectTransform>();
        rt.pivot = rt.anchorMax = rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = pos;
        rt.sizeDelta = new Vector2(180f, 50f);

        var labelGO = new GameObject("L");
        labelGO.transform.SetParent(btnGO.transform, false);
        var txt = labelGO.AddComponent<Text>();
        txt.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        txt.text = "ОК";
        txt.color = Color.white;
        txt.fontSize = 22;
        txt.alignment = TextAnchor.MiddleCenter;
        var trt = labelGO.GetComponent<RectTransform>();
        trt.anchorMin = Vector2.zero;
        trt.anchorMax = Vector2.one;
        trt.sizeDelta = Vector2.zero;
        trt.anchoredPosition = Vector2.zero;
    }

    float VX(float vx)
    {
        // Converts a viewport fraction to an offset from the centre. For example, 0.36 on a
        // 1920-pixel-wide screen gives (0.36 − 0.5) × 1920 = −268.8.
        return (vx - 0.5f) * Screen.width;
    }

    float VY(float vy)
    {
        return (vy - 0.5f) * Screen.height;
    }

    /// <summary>
    /// Maps viewport 0..1 onto the camera's orthographic half-extents, placing the point depth
    /// units ahead. For example, vx 0.575 gives (1.15 − 1) × halfW = 0.15 × halfW to the right.
    /// </summary>
    Vector3 ViewportToWorld(float vx, float vy)
    {
        if (uiCamera == null) return Vector3.zero;

        var pr = uiCamera.pixelRect;
        float aspect = pr.width / pr.height;
        float halfH = uiCamera.orthographicSize;
        float halfW = halfH * aspect;

        return uiCamera.transform.position
            + uiCamera.transform.right * (vx * 2f - 1f) * halfW
            + uiCamera.transform.up * (vy * 2f - 1f) * halfH
            + uiCamera.transform.forward * depth;
    }

    /// <summary>
    /// Spaces rows 0.11 apart around the screen centre. With n = 3, the top is 0.5 + 2 × 0.055 =
    /// 0.61, so the rows sit at 0.61, 0.50 and 0.39.
    /// </summary>
    float RowVY(int i, int n)
    {
        float topVY = 0.5f + (n - 1) * 0.11f * 0.5f;
        return topVY - i * 0.11f;
    }

    void Update()
    {
        // Input is ignored when the report is not showing or initialDelay has not yet passed.
        if (!waiting || !inputEnabled) return;
        if (!(Input.GetKeyDown(KeyCode.Space) || Input.GetMouseButtonDown(0))) return;

        if (!animationDone) SkipAnimation();
        else Dismiss();
    }

    void Dismiss()
    {
        if (!waiting) return;
        waiting = false;
        inputEnabled = false;
        animationDone = false;

        StopAllCoroutines();
        // Hides this canvas and its children. The separate canvases and 3D objects are destroyed
        // below.
        gameObject.SetActive(false);

        foreach (var go in spawned)
            if (go != null) Destroy(go);
        spawned.Clear();
        foreach (var m in spawnedMaterials) Destroy(m);
        spawnedMaterials.Clear();
        RestoreCamera();

        // The field is cleared before the invoke, so if the callback calls Show again, the new
        // callback is not erased.
        var callback = onDismissCallback;
        onDismissCallback = null;
        if (callback != null) callback();
    }

    void RestoreCamera()
    {
        // Restoring only when a texture exists keeps this call harmless when nothing was
        // redirected. Otherwise it would write the never-saved default values into the camera.
        if (uiCamera != null && resultRT != null)
        {
            uiCamera.targetTexture = null;
            uiCamera.clearFlags = origClearFlags;
            uiCamera.backgroundColor = origBGColor;
        }
        if (resultRT != null)
        {
            // Releases the GPU memory, then destroys the texture object. Setting it to null lets a
            // repeated call skip this block.
            resultRT.Release();
            Destroy(resultRT);
            resultRT = null;
        }
    }

    static void SetLayerRecursive(GameObject go, int layer)
    {
        // Applies the layer to the whole hierarchy, because the layer of a parent does not
        // propagate to its children.
        go.layer = layer;
        foreach (Transform child in go.transform)
            SetLayerRecursive(child.gameObject, layer);
    }
}
