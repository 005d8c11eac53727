/*
 * Builds a small 3D panel with one indicator token per enemy in combat, placed by a fixed dot
 * layout, and lets the player pick a target by clicking near a token. Setup tears down the
 * previous panel, creates a slot and a hidden outline copy for each enemy, records each enemy's
 * colour, then selects slot 0. UpdateSelection restores colours and shows the outline only on the
 * selected living enemy, while MarkDead greys a slot out. Update turns a left click into the
 * nearest living slot, passes it to CombatManager.SelectEnemy and highlights it. The five arrays
 * share one index, which GetPanelIndex returns for a given enemy.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyPanelUI : MonoBehaviour
{
    public GameObject enemyIndicatorPrefab;
    public Camera uiCamera;

    // ── Раскладки точек (в долях panelSize от центра) ─────────────────────────
    // Индекс = количеству врагов - 1
    private static readonly Vector2[][] dotPatterns = new Vector2[][]
    {
        new Vector2[] { new Vector2(0f,   0f) },                                          // 1
        new Vector2[] { new Vector2(0.33f, 0.33f),  new Vector2(-0.33f,-0.33f) },         // 2
        new Vector2[] { new Vector2(0.33f, 0.33f),  new Vector2(0f,    0f),   new Vector2(-0.33f,-0.33f) }, // 3
        new Vector2[] { new Vector2(-0.33f,0.33f),  new Vector2(0.33f, 0.33f), new Vector2(-0.33f,-0.33f), new Vector2(0.33f,-0.33f) }, // 4
        new Vector2[] { new Vector2(-0.33f,0.33f),  new Vector2(0.33f, 0.33f), new Vector2(0f,    0f),  new Vector2(-0.33f,-0.33f), new Vector2(0.33f,-0.33f) }, // 5
        new Vector2[] { new Vector2(-0.33f,0.45f),  new Vector2(0.33f, 0.45f), new Vector2(-0.33f, 0f),  new Vector2(0.33f, 0f),  new Vector2(-0.33f,-0.45f), new Vector2(0.33f,-0.45f) }, // 6
    };

    /// <summary>
    /// These arrays are parallel, all of length count: Setup creates them and Clear sets them all
    /// back to null.
    /// </summary>
    private GameObject[]   slots;           // корневые объекты слотов
    private Renderer[]     slotRenderers;   // рендереры внутренних моделей (для смены цвета)
    private Color[]        baseColors;      // базовые цвета врагов
    private GameObject[]   outlines;        // контурные копии (подсветка выбора)
    private EnemyToken[]   enemyTokens;     // враги в порядке слотов
    private Material       whiteMat;        // белый материал контуров
    public float panelSize = 1.6f;

    // ── Клик: радиус в пикселях вокруг фишки ─────────────────────────────────
    [Tooltip("Радиус клика вокруг фишки в пикселях")]
    public float clickRadiusPx = 40f;

    // ── Контурная копия: масштаб и глубина под лицом ─────────────────────────
    [Tooltip("Масштаб контура в local-пространстве слота")]
    public float outlineScale = 2f;
    [Tooltip("Смещение по local Z слота для контура")]
    public float outlineDepth = 2f;

    /// <summary>
    /// UpdateSelection does not bounds-check this value, but GetSelectedEnemy does, so an
    /// out-of-range index highlights nothing and returns null.
    /// </summary>
    private int selectedIndex = 0;

    // ── Инициализация ─────────────────────────────────────────────────────────

    public void Setup(List<EnemyToken> enemies)
    {
        Clear();

        // The clamp keeps dotPatterns[count - 1] in range. With 8 enemies, only the first 6 get
        // slots. With 0 enemies, there is still one centre slot, and its token is null.
        int count = Mathf.Clamp(enemies.Count, 1, 6);
        slots       = new GameObject[count];
        slotRenderers = new Renderer[count];
        outlines    = new GameObject[count];
        enemyTokens = new EnemyToken[count];
        baseColors  = new Color[count];

        Vector2[] pattern = dotPatterns[count - 1];
        int uiLayer = LayerMask.NameToLayer("UI3D");
        whiteMat = new Material(Shader.Find("Standard"));
        whiteMat.color = Color.white;

        for (int i = 0; i < count; i++)
        {
            Vector2 offset = pattern[i];

            // The null branch only runs when the list is empty, because count is never greater
            // than enemies.Count otherwise.
            if (i < enemies.Count) enemyTokens[i] = enemies[i];
            else enemyTokens[i] = null;

            // Позиция: смещение от центра панели
            GameObject slot = Instantiate(enemyIndicatorPrefab, transform);
            // Pattern x maps to local X and pattern y maps to local Z, scaled by panelSize. For
            // example, 0.33 × 1.6 gives an offset of 0.528 units from the panel centre.
            slot.transform.localPosition = new Vector3(offset.x * panelSize, 0f, offset.y * panelSize);
            slot.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            slot.transform.localScale    = Vector3.one * 0.22f;

            SetLayerRecursive(slot, uiLayer);
            slots[i] = slot;

            slotRenderers[i] = slot.GetComponentInChildren<Renderer>(true);

            // Запоминаем базовый цвет из рендерера модели врага
            baseColors[i] = new Color(0.8f, 0.2f, 0.2f);
            if (enemyTokens[i] != null && slotRenderers[i] != null)
            {
                Renderer innerRend = enemyTokens[i].GetComponentInChildren<Renderer>();
                if (innerRend != null) baseColors[i] = innerRend.sharedMaterial.color;
            }

            // ── Контурная копия — белое лицо под задним планом ───────────────
            GameObject outlineGo = Instantiate(enemyIndicatorPrefab, slot.transform);
            // The outline is a child of the slot, so the depth offset and scale are in the slot's
            // local space. Its size relative to the panel is 0.22 × outlineScale, which is 0.44
            // with the defaults.
            outlineGo.transform.localPosition = new Vector3(0f, 0f, outlineDepth);
            outlineGo.transform.localRotation = Quaternion.identity;
            outlineGo.transform.localScale    = Vector3.one * outlineScale;
            SetLayerRecursive(outlineGo, uiLayer);

            // Белый материал
            Renderer outRend = outlineGo.GetComponentInChildren<Renderer>(true);
            // Every outline shares this single whiteMat instance, which is why Clear destroys it
            // only once.
            if (outRend != null) outRend.material = whiteMat;

            // Скрываем — включится при выборе
            outlineGo.SetActive(false);
            outlines[i] = outlineGo;
        }

        gameObject.SetActive(true);
        UpdateSelection(0);
    }

    public void Clear()
    {
        if (slots != null)
            foreach (var s in slots)
                if (s != null) Destroy(s);
        if (slotRenderers != null)
            foreach (var r in slotRenderers)
                if (r != null) Destroy(r.material);
        if (whiteMat != null) Destroy(whiteMat);
        slots = null; slotRenderers = null; baseColors = null; outlines = null; enemyTokens = null;
        gameObject.SetActive(false);
    }

    public void UpdateSelection(int index)
    {
        selectedIndex = index;
        if (slotRenderers == null) return;

        for (int i = 0; i < slotRenderers.Length; i++)
        {
            // Dead slots are skipped, so the grey applied by MarkDead survives every later
            // selection change.
            if (slotRenderers[i] != null && (enemyTokens[i] == null || !enemyTokens[i].isDead))
                slotRenderers[i].material.color = baseColors[i];

            // The outline shows only when the slot is both selected and alive. Selecting a dead
            // enemy's slot therefore shows no outline at all.
            bool selected = (i == selectedIndex) && (enemyTokens[i] == null || !enemyTokens[i].isDead);
            if (outlines != null && i < outlines.Length && outlines[i] != null)
                outlines[i].SetActive(selected);
        }
    }

    // ── Пометить врага как убитого (слот становится серым) ───────────────────

    public void MarkDead(int index)
    {
        // Out-of-range indices and calls made before Setup are ignored.
        if (slotRenderers == null || index < 0 || index >= slotRenderers.Length) return;
        if (slotRenderers[index] != null)
            slotRenderers[index].material.color = new Color(0.35f, 0.35f, 0.35f);
        if (outlines != null && index < outlines.Length && outlines[index] != null)
            outlines[index].SetActive(false);
    }

    public int GetPanelIndex(EnemyToken e)
    {
        if (enemyTokens == null) return -1;
        // Enemies are matched by reference. The method returns -1 when the enemy is absent or no
        // panel has been set up.
        for (int i = 0; i < enemyTokens.Length; i++) if (enemyTokens[i] == e) return i;
        return -1;
    }

    public EnemyToken GetSelectedEnemy()
    {
        if (enemyTokens == null || selectedIndex < 0 || selectedIndex >= enemyTokens.Length) return null;
        return enemyTokens[selectedIndex];
    }

    public EnemyToken GetEnemyAt(int index)
    {
        if (enemyTokens == null || index < 0 || index >= enemyTokens.Length) return null;
        return enemyTokens[index];
    }

    // ── Клик по фишке в UI3D (расстояние в пикселях экрана) ──────────────────

    void Update()
    {
        // The check runs only on the frame the left button is pressed, not while it is held.
        if (!Input.GetMouseButtonDown(0)) return;
        if (uiCamera == null || slots == null) return;

        // Блокируем выбор врага пока показываем итог боя
        if (GameUI.instance != null && GameUI.instance.combatResultUI != null
            && GameUI.instance.combatResultUI.IsShowing) return;

        // Только во время боя и только в фазу ожидания броска игрока
        if (CombatManager.instance == null || !CombatManager.instance.combatActive) return;
        if (!CombatManager.instance.waitingForPlayerRoll) return;

        Vector2 mousePx = Input.mousePosition;

        int   closestIdx  = -1;
        // Starting from the radius means only slots strictly closer than clickRadiusPx can win.
        // For example, with a radius of 40, a slot 40 px away is ignored and one 39 px away is
        // chosen.
        float closestDist = clickRadiusPx;

        for (int i = 0; i < slots.Length; i++)
        {
            if (slots[i] == null) continue;
            // Empty slots and dead enemies cannot be clicked.
            if (enemyTokens[i] == null || enemyTokens[i].isDead) continue;

            Vector3 screenPos = uiCamera.WorldToScreenPoint(slots[i].transform.position);
            // A negative z means the slot is behind the camera, so its screen coordinates are not
            // meaningful.
            if (screenPos.z < 0f) continue;

            float dist = Vector2.Distance(mousePx, new Vector2(screenPos.x, screenPos.y));
            if (dist < closestDist) { closestDist = dist; closestIdx = i; }
        }

        if (closestIdx < 0) return;

        // The combat manager is told about the choice first, and then the panel highlight follows
        // it.
        CombatManager.instance.SelectEnemy(enemyTokens[closestIdx]);
        UpdateSelection(closestIdx);
    }

    // ── Утилита ───────────────────────────────────────────────────────────────

    private static void SetLayerRecursive(GameObject go, int layer)
    {
        // Children are set too, so every part of the prefab ends up on the same layer as its root.
        go.layer = layer;
        foreach (Transform child in go.transform)
            SetLayerRecursive(child.gameObject, layer);
    }
}
