/*
 * Builds and plays a game-over screen. Show clears earlier output and points uiCamera at a
 * transparent render texture that is drawn over a dark overlay. A coroutine then adds the heading
 * texts and reveals one row per stat, each with a 3D token indicator, a name and kill dice.
 * Pressing Space or left-clicking during the reveal skips to the final state; the same input
 * afterwards, or the restart button, reloads the active scene. Show, SkipAnimation and Restart
 * reset or consume the shared state: the spawned list, the per-row arrays and the saved camera
 * settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameOverUI : MonoBehaviour
{
    [Header("Ссылки")]
    public Camera uiCamera;
    public GameObject tokenIndicatorPrefab;
    public GameObject dicePrefab;

    [Header("Кубики убийств")]
    public float diceSpacing = 0.9f;
    public float diceScale = 0.55f;
    public float diceStepDuration = 0.15f;

    [Header("Позиционирование 3D")]
    public float depth = 10f;

    [Header("Тайминг")]
    public float initialDelay = 0.7f;
    public float rowDelay = 0.6f;

    private Canvas overlayCanvas;
    /// <summary>
    /// True from Show until Restart; exposed as IsShowing.
    /// </summary>
    private bool waiting = false;
    /// <summary>
    /// Stays false until initialDelay has passed, so early presses are ignored.
    /// </summary>
    private bool inputEnabled = false;
    /// <summary>
    /// Decides whether input skips the reveal or restarts.
    /// </summary>
    private bool animationDone = false;

    /// <summary>
    /// Canvases, indicators and dice holders created outside this transform's children, so they
    /// must be destroyed separately.
    /// </summary>
    private readonly List<GameObject> spawned = new List<GameObject>();
    private List<GameOverStat> currentStats;
    private HealthDiceDisplay[] rowHdds;
    /// <summary>
    /// Lets SkipAnimation call BuildRow for every row without duplicating rows the coroutine
    /// already built.
    /// </summary>
    private bool[] rowsBuilt;

    private RenderTexture resultRT;
    private CameraClearFlags origClearFlags;
    private Color origBGColor;

    public bool IsShowing => waiting;

    /// <summary>
    /// Sorting order 20 keeps this canvas's texts and button above the overlay canvases at 15 and
    /// 16. Deactivating stops Update from reading input until Show runs.
    /// </summary>
    void Awake()
    {
        overlayCanvas = gameObject.GetComponent<Canvas>();
        if (overlayCanvas == null) overlayCanvas = gameObject.AddComponent<Canvas>();
        overlayCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        overlayCanvas.sortingOrder = 20;

        if (gameObject.GetComponent<CanvasScaler>() == null)
            gameObject.AddComponent<CanvasScaler>();
        if (gameObject.GetComponent<GraphicRaycaster>() == null)
            gameObject.AddComponent<GraphicRaycaster>();

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Destroys earlier children and spawned objects, stops coroutines and restores the camera, so
    /// calling Show again while showing starts cleanly.
    /// </summary>
    public void Show(List<GameOverStat> stats)
    {
        foreach (Transform child in transform)
            Destroy(child.gameObject);
        foreach (var go in spawned)
            if (go != null) Destroy(go);
        spawned.Clear();

        StopAllCoroutines();
        RestoreCamera();

        currentStats = stats;
        rowHdds = new HealthDiceDisplay[stats.Count];
        rowsBuilt = new bool[stats.Count];
        animationDone = false;
        inputEnabled = false;
        waiting = true;

        gameObject.SetActive(true);

        if (uiCamera != null)
        {
            origClearFlags = uiCamera.clearFlags;
            origBGColor = uiCamera.backgroundColor;

            // The texture matches the screen size and is cleared to transparent. Canvas 15 darkens
            // the scene, canvas 16 draws the camera image above it, and this canvas sits on top.
            resultRT = new RenderTexture(Screen.width, Screen.height, 16, RenderTextureFormat.ARGB32);
            resultRT.Create();

            uiCamera.clearFlags = CameraClearFlags.SolidColor;
            uiCamera.backgroundColor = Color.clear;
            uiCamera.targetTexture = resultRT;

            spawned.Add(MakeFullscreenCanvas(15, false, go =>
                go.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.85f)));

            spawned.Add(MakeFullscreenCanvas(16, false, go =>
            {
                RawImage raw = go.AddComponent<RawImage>();
                raw.texture = resultRT;
                raw.color = Color.white;
            }));
        }
        else
        {
            // With no camera, BuildRow skips indicators and dice, so only texts appear over this
            // dark image.
            MakeBGFallback();
        }

        if (AudioManager.instance != null)
            AudioManager.instance.PlayGameOver();

        StartCoroutine(ShowRoutine(stats));
    }

    /// <summary>
    /// Timing example: with rowDelay 0.6 and diceStepDuration 0.15, a row with 3 kills waits 0.6 s,
    /// starts Refresh(3), then waits 3*0.15+0.3 = 0.75 s. A row with 0 kills gets no Refresh and
    /// only the 0.3 s pause.
    /// </summary>
    IEnumerator ShowRoutine(List<GameOverStat> stats)
    {
        AddText("ИГРА ОКОНЧЕНА", new Color(0.95f, 0.2f, 0.2f), 34,
            new Vector2(0f, VY(0.82f)), new Vector2(500f, 60f));

        AddText("Все фишки погибли", new Color(0.6f, 0.6f, 0.6f), 16,
            new Vector2(0f, VY(0.74f)), new Vector2(400f, 30f));

        AddText("Пробел — перезапустить", new Color(0.5f, 0.5f, 0.5f), 14,
            new Vector2(0f, VY(0.17f)), new Vector2(460f, 28f));

        yield return new WaitForSeconds(initialDelay);

        inputEnabled = true;

        for (int i = 0; i < stats.Count; i++)
        {
            BuildRow(i);
            yield return new WaitForSeconds(rowDelay);

            if (rowHdds[i] != null && stats[i].enemiesKilled > 0)
                rowHdds[i].Refresh(stats[i].enemiesKilled);

            yield return new WaitForSeconds(stats[i].enemiesKilled * diceStepDuration + 0.3f);
        }

        FinishAnimation();
    }

    void BuildRow(int i)
    {
        if (rowsBuilt[i]) return;
        rowsBuilt[i] = true;

        var stat = currentStats[i];
        int total = currentStats.Count;
        // The same viewport fraction places both the 3D objects (via ViewportToWorld) and the
        // texts (via VX/VY), which keeps each row aligned horizontally.
        float vy = RowVY(i, total);

        // Индикатор
        if (tokenIndicatorPrefab != null && uiCamera != null)
        {
            Vector3 pos = ViewportToWorld(0.30f, vy);
            GameObject g = Instantiate(tokenIndicatorPrefab, pos, Quaternion.Euler(90f, 0f, 0f));
            g.transform.localScale = Vector3.one * 0.22f;

            int uiLayer = LayerMask.NameToLayer("UI3D");
            SetLayerRecursive(g, uiLayer);

            var rend = g.GetComponentInChildren<Renderer>();
            if (rend != null)
            {
                // Tints a fresh copy of the shared material, so the grey does not change the
                // prefab's material.
                rend.material = new Material(rend.sharedMaterial);
                rend.material.color = new Color(0.33f, 0.33f, 0.33f);
            }

            spawned.Add(g);
        }

        // Текст имени
        AddText(stat.name, new Color(0.48f, 0.48f, 0.48f), 18,
            new Vector2(VX(0.36f), VY(vy)), new Vector2(160f, 30f));

        // Текст "убито:"
        AddText("убито:", new Color(0.55f, 0.55f, 0.55f), 15,
            new Vector2(VX(0.455f), VY(vy)), new Vector2(65f, 30f));

        // Кубики убийств через HealthDiceDisplay в 3D
        if (dicePrefab != null && uiCamera != null)
        {
            Vector3 dicePos = ViewportToWorld(0.535f, vy);

            GameObject diceGO = new GameObject($"KillDisplay_{i}");
            diceGO.transform.position = dicePos;
            diceGO.transform.rotation = Quaternion.identity;

            // The dice holder is a bare object configured from this component's inspector values.
            var hdd = diceGO.AddComponent<HealthDiceDisplay>();
            hdd.dicePrefab = dicePrefab;
            hdd.diceSpacing = diceSpacing;
            hdd.diceScale = diceScale;
            hdd.stepDuration = diceStepDuration;

            //печатаем кубики с нуля (отложено — Refresh вызовет позже)
            hdd.SetInstant(0);

            rowHdds[i] = hdd;
            spawned.Add(diceGO);
        }
    }

    /// <summary>
    /// The button sits just below the hint text. Setting animationDone switches Update from
    /// skipping to restarting.
    /// </summary>
    void FinishAnimation()
    {
        AddRestartButton(new Vector2(0f, VY(0.115f)));
        animationDone = true;
    }

    /// <summary>
    /// Builds any rows not yet built and jumps every dice display to its final count, including
    /// rows the coroutine already animated.
    /// </summary>
    void SkipAnimation()
    {
        StopAllCoroutines();

        for (int i = 0; i < currentStats.Count; i++)
        {
            BuildRow(i);
            if (rowHdds[i] != null)
                rowHdds[i].SetInstant(currentStats[i].enemiesKilled);
        }

        FinishAnimation();
    }

    void Restart()
    {
        // Guards against running twice, for example when both a button click and a key press
        // trigger it.
        if (!waiting) return;
        waiting = false;
        inputEnabled = false;
        animationDone = false;

        StopAllCoroutines();
        gameObject.SetActive(false);

        //уничтожаем всё spawned
        foreach (var go in spawned)
            if (go != null) Destroy(go);
        spawned.Clear();

        RestoreCamera();

        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    void Update()
    {
        // Input counts only while showing and after the initial delay.
        if (!waiting || !inputEnabled) return;
        if (!(Input.GetKeyDown(KeyCode.Space) || Input.GetMouseButtonDown(0))) return;

        if (!animationDone)
            SkipAnimation();
        else
            Restart();
    }

    /// <summary>
    /// The root is not parented to this transform, so callers add it to spawned. Its Content child
    /// stretches to fill the screen. Without a raycaster, these overlay graphics are not raycast
    /// for clicks.
    /// </summary>
    GameObject MakeFullscreenCanvas(int sortOrder, bool withRaycaster, Action<GameObject> setup)
    {
        GameObject root = new GameObject($"GameOverCanvas_{sortOrder}");
        Canvas canvas = root.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = sortOrder;
        root.AddComponent<CanvasScaler>();
        if (withRaycaster) root.AddComponent<GraphicRaycaster>();

        GameObject content = new GameObject("Content");
        content.transform.SetParent(root.transform, false);
        RectTransform rt = content.AddComponent<RectTransform>();
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
        rt.sizeDelta = Vector2.zero; rt.anchoredPosition = Vector2.zero;

        setup(content);
        return root;
    }

    void MakeBGFallback()
    {
        GameObject bg = new GameObject("BG");
        bg.transform.SetParent(transform, false);
        Image img = bg.AddComponent<Image>();
        img.color = new Color(0f, 0f, 0f, 0.85f);
        RectTransform rtBg = bg.GetComponent<RectTransform>();
        rtBg.anchorMin = Vector2.zero; rtBg.anchorMax = Vector2.one;
        rtBg.sizeDelta = Vector2.zero; rtBg.anchoredPosition = Vector2.zero;
    }

    void AddText(string text, Color color, int size, Vector2 pos, Vector2 sizeDelta)
    {
        GameObject go = new GameObject("T");
        go.transform.SetParent(transform, false);
        Text t = go.AddComponent<Text>();
        t.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        t.text = text;
        t.color = color;
        t.fontSize = size;
        t.alignment = TextAnchor.MiddleCenter;
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = pos;
        rt.sizeDelta = sizeDelta;
    }

    void AddRestartButton(Vector2 pos)
    {
        GameObject go = new GameObject("RestartBtn");
        go.transform.SetParent(transform, false);
        Image img = go.AddComponent<Image>();
        img.color = new Color(0.65f, 0.15f, 0.15f, 1f);
        Button btn = go.AddComponent<Button>();
        btn.onClick.AddListener(Restart);
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = pos;
        rt.sizeDelta = new Vector2(220f, 50f);

        GameObject lbl = new GameObject("L");
        lbl.transform.SetParent(go.transform, false);
        Text t = lbl.AddComponent<Text>();
        t.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        t.text = "Перезапустить";
        t.color = Color.white;
        t.fontSize = 20;
        t.alignment = TextAnchor.MiddleCenter;
        RectTransform lt = lbl.GetComponent<RectTransform>();
        lt.anchorMin = Vector2.zero; lt.anchorMax = Vector2.one;
        lt.sizeDelta = Vector2.zero; lt.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// Converts a viewport fraction into an offset from the canvas centre. For example, VY(0.82) on
    /// a 1080-pixel-high screen gives 0.32*1080 = 345.6.
    /// </summary>
    float VX(float vx) => (vx - 0.5f) * Screen.width;
    float VY(float vy) => (vy - 0.5f) * Screen.height;

    /// <summary>
    /// Treats the camera as orthographic. Viewport 0..1 maps to -w..w and -h..h around the camera
    /// position; for example, vx 0.30 gives -0.4*w along the camera's right axis.
    /// </summary>
    Vector3 ViewportToWorld(float vx, float vy)
    {
        if (uiCamera == null) return Vector3.zero;
        Rect pix = uiCamera.pixelRect;
        float aspect = pix.width / pix.height;
        float h = uiCamera.orthographicSize;
        float w = h * aspect;
        return uiCamera.transform.position
             + uiCamera.transform.right * (vx * 2f - 1f) * w
             + uiCamera.transform.up * (vy * 2f - 1f) * h
             + uiCamera.transform.forward * depth;
    }

    /// <summary>
    /// Stacks rows 0.08 apart, centred on 0.5. With n=3 the rows land at 0.58, 0.50 and 0.42; with
    /// n=1 the single row sits at 0.5.
    /// </summary>
    float RowVY(int i, int n) => 0.5f + (n - 1) * (0.08f * 0.5f) - i * 0.08f;

    /// <summary>
    /// Camera settings are written back only when a render texture exists, which is exactly when
    /// Show saved them. The texture is then released and cleared so a second call does nothing.
    /// </summary>
    void RestoreCamera()
    {
        if (uiCamera != null && resultRT != null)
        {
            uiCamera.targetTexture = null;
            uiCamera.clearFlags = origClearFlags;
            uiCamera.backgroundColor = origBGColor;
        }

        if (resultRT != null)
        {
            resultRT.Release();
            resultRT = null;
        }
    }

    /// <summary>
    /// Recurses so that child meshes of the indicator also render on the given layer.
    /// </summary>
    static void SetLayerRecursive(GameObject go, int layer)
    {
        go.layer = layer;
        foreach (Transform child in go.transform)
            SetLayerRecursive(child.gameObject, layer);
    }
}
