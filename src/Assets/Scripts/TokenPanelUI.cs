/*
 * Builds a small 3D panel of one to six indicator slots laid out like die pips and turns mouse
 * clicks on them into token selection. Setup destroys the previous slots, spawns one prefab per
 * token tinted with that token's material color, and adds a hidden white outline child that only
 * the selected slot shows. While participantTokens is set by SetupForCombat, slot i means the i-th
 * combat participant; otherwise it means the board manager's i-th token. Update finds the slot
 * nearest a click and either hands the participant to CombatManager during combat or asks
 * GameManager to select that index.
 */
using UnityEngine;
using System.Collections.Generic;

public class TokenPanelUI : MonoBehaviour
{
    public GameObject tokenIndicatorPrefab;
    public Camera uiCamera;

    [Tooltip("Радиус клика вокруг фишки в пикселях")]
    public float clickRadiusPx = 40f;

    [Tooltip("Масштаб контура в local-пространстве слота (итоговый world scale = 0.22 * outlineScale)")]
    public float outlineScale = 2f;

    [Tooltip("Смещение по local Z слота (slot local Z = world Y) — отрицательное = дальше от UICamera")]
    public float outlineDepth = 2f;

    /// <summary>
    /// Parallel arrays indexed by panel slot; Setup sizes them all together and Clear nulls them
    /// all together.
    /// </summary>
    private GameObject[] slots;
    private Renderer[] slotRenderers;
    private Color[] baseColors;
    private GameObject[] outlines;
    /// <summary>
    /// Null outside combat; when set, it decides which token each slot index stands for.
    /// </summary>
    private Token[] participantTokens;
    private Material outlineMat;
    /// <summary>
    /// Kept across Setup calls and reapplied at the end of each one.
    /// </summary>
    public int selectedIndex = 0;
    public float panelSize = 1.6f;

    // Раскладка точек для каждого кол-ва фишек — как на кубике 1..6
    private static readonly Vector2[][] dotPatterns = new Vector2[][]
    {
        // 1 фишка
        new Vector2[] { new Vector2(0f, 0f) },
        // 2 фишки
        new Vector2[] { new Vector2(0.33f, 0.33f), new Vector2(-0.33f, -0.33f) },
        // 3 фишки
        new Vector2[] { new Vector2(0.33f, 0.33f), new Vector2(0f, 0f), new Vector2(-0.33f, -0.33f) },
        // 4 фишки
        new Vector2[]
        {
            new Vector2(-0.33f,  0.33f), new Vector2( 0.33f,  0.33f),
            new Vector2(-0.33f, -0.33f), new Vector2( 0.33f, -0.33f)
        },
        // 5 фишек
        new Vector2[]
        {
            new Vector2(-0.33f,  0.33f), new Vector2( 0.33f,  0.33f),
            new Vector2( 0f,     0f),
            new Vector2(-0.33f, -0.33f), new Vector2( 0.33f, -0.33f)
        },
        // 6 фишек
        new Vector2[]
        {
            new Vector2(-0.33f,  0.45f), new Vector2( 0.33f,  0.45f),
            new Vector2(-0.33f,  0f),    new Vector2( 0.33f,  0f),
            new Vector2(-0.33f, -0.45f), new Vector2( 0.33f, -0.45f)
        }
    };

    public void Setup(Token[] tokens)
    {
        Clear();

        // Only six layouts exist, so more than six tokens show just the first six, and an empty
        // array still builds one white slot. With 4 tokens the layout is dotPatterns[3], the four
        // corners at ±0.33.
        int count = Mathf.Clamp(tokens.Length, 1, 6);
        slots = new GameObject[count];
        slotRenderers = new Renderer[count];
        outlines = new GameObject[count];

        Vector2[] pattern = dotPatterns[count - 1];
        int pips3dLayer = LayerMask.NameToLayer("UI3D");

        // Общий Standard-материал для контуров всех слотов
        outlineMat = new Material(Shader.Find("Standard"));
        // One material is shared by every outline and destroyed in Clear.
        outlineMat.color = Color.white;

        baseColors = new Color[count];

        for (int i = 0; i < count; i++)
        {
            Vector2 pos = pattern[i];
            // Слоты лежат лицом вверх (rotation X=90)
            // local Z слота → world Y (фиксированное, не зависит от panelSize)
            GameObject go = Instantiate(tokenIndicatorPrefab, transform);
            // Pattern coordinates are scaled by panelSize: at 1.6, 0.33 becomes about 0.53 local
            // units.
            go.transform.localPosition = new Vector3(pos.x * panelSize, 0f, pos.y * panelSize);
            go.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            // Маленькая иконка фишки на центрированном 3D-слоте: scale 0.22 = typical icon size
            go.transform.localScale = Vector3.one * 0.22f;
            SetLayerRecursive(go, pips3dLayer);

            slots[i] = go;
            // Can be null if the prefab has no renderer; later code checks before use.
            slotRenderers[i] = go.GetComponentInChildren<Renderer>();
            baseColors[i] = Color.white;

            // Reads sharedMaterial, so getting the token's color does not create a material
            // instance on the token.
            if (i < tokens.Length && slotRenderers[i] != null)
            {
                Renderer tokenMeshRenderer = tokens[i].GetComponentInChildren<Renderer>();
                if (tokenMeshRenderer != null)
                    baseColors[i] = tokenMeshRenderer.sharedMaterial.color;
            }

            // Контур-призрак выбранного слота: копия того же дочернего префаба с белым
            // Standard материалом, локальная Z позиция слота гарантирует правильный sortOrder
            GameObject outlineGO = Instantiate(tokenIndicatorPrefab, go.transform);
            // The outline is a child of the slot, so its offset and scale are in slot space: world
            // scale is 0.22 × outlineScale, 0.44 with the default 2.
            outlineGO.transform.localPosition = new Vector3(0f, 0f, outlineDepth);
            outlineGO.transform.localRotation = Quaternion.identity;
            // Родитель уменьшен до 0.22 — итоговый world scale = 0.22 * outlineScale
            outlineGO.transform.localScale = Vector3.one * outlineScale;
            SetLayerRecursive(outlineGO, pips3dLayer);

            Renderer outlineRenderer = outlineGO.GetComponentInChildren<Renderer>();
            if (outlineRenderer != null)
                outlineRenderer.material = outlineMat;

            // Stays hidden until UpdateSelection activates it for the selected slot.
            outlineGO.SetActive(false);
            outlines[i] = outlineGO;
        }

        // Reapplies the previous selectedIndex; if that index is past the new slot count, no
        // outline is shown.
        UpdateSelection(selectedIndex);
    }

    // Если сражение идёт только между некоторыми фишками — показываем только их,
    // сохраняем участников в participantTokens, чтобы сопоставлять слоты панели с фишками
    public void SetupForCombat(List<Token> participants)
    {
        // Must come after Setup, because Setup calls Clear, which nulls participantTokens.
        Setup(participants.ToArray());
        participantTokens = participants.ToArray();
    }

    public void RestoreFromCombat()
    {
        // Setup clears participantTokens, so slot indices go back to meaning board tokens.
        Setup(GameManager.instance.boardManager.tokens);
    }

    /// <summary>
    /// Returns -1 if the token is absent; in combat mode only the participants are searched.
    /// </summary>
    public int GetPanelIndex(Token t)
    {
        if (participantTokens != null)
        {
            for (int i = 0; i < participantTokens.Length; i++)
                if (participantTokens[i] == t) return i;
            return -1;
        }
        Token[] all = GameManager.instance.boardManager.tokens;
        for (int i = 0; i < all.Length; i++)
            if (all[i] == t) return i;
        return -1;
    }

    void Update()
    {
        if (!Input.GetMouseButtonDown(0)) return;
        if (uiCamera == null || slots == null) return;
        // Clicks are ignored while the combat result window is showing.
        if (GameUI.instance != null && GameUI.instance.combatResultUI != null && GameUI.instance.combatResultUI.IsShowing) return;

        Vector2 mousePos = Input.mousePosition;
        int hit = -1;
        // Starting best at the radius means only a slot closer than clickRadiusPx screen pixels
        // can win, and the nearest one does.
        float best = clickRadiusPx;

        for (int i = 0; i < slots.Length; i++)
        {
            if (slots[i] == null) continue;
            Vector3 sp = uiCamera.WorldToScreenPoint(slots[i].transform.position);
            // A negative z means the slot is behind the camera, so its screen position is
            // meaningless.
            if (sp.z < 0) continue;
            float d = Vector2.Distance(mousePos, new Vector2(sp.x, sp.y));
            if (d < best) { best = d; hit = i; }
        }

        if (hit < 0) return;

        // В бою клик по фишке выбирает участника
        if (CombatManager.instance != null && CombatManager.instance.combatActive)
        {
            // In combat a click counts only while the player is choosing a roll and only on a
            // living participant.
            if (!CombatManager.instance.waitingForPlayerRoll) return;
            if (participantTokens == null || hit >= participantTokens.Length) return;
            if (participantTokens[hit].isDead) return;
            CombatManager.instance.SelectCombatParticipant(participantTokens[hit]);
            UpdateSelection(hit);
        }
        else
        {
            // Outside combat the slot index is passed on as a board token index, which matches
            // Setup's order when it was built from board tokens.
            GameManager.instance.SelectToken(hit);
        }
    }

    public void UpdateSelection(int index)
    {
        selectedIndex = index;
        if (slotRenderers == null) return;
        for (int i = 0; i < slotRenderers.Length; i++)
        {
            // Using .material gives each renderer its own instance, which Clear destroys; this
            // resets any green, yellow or gray tint to the base color.
            if (slotRenderers[i] != null)
                slotRenderers[i].material.color = baseColors[i];

            if (outlines != null && i < outlines.Length && outlines[i] != null)
                outlines[i].SetActive(i == selectedIndex);
        }
    }

    // Подсветить только фишки, участвующие в текущем бою
    public void HighlightCombatParticipants(List<Token> participants)
    {
        if (slotRenderers == null) return;

        // Slot i is compared with board token i, so the match follows board order.
        Token[] all = GameManager.instance.boardManager.tokens;
        for (int i = 0; i < slotRenderers.Length; i++)
        {
            if (slotRenderers[i] == null) continue;

            bool isParticipant = false;
            if (i < all.Length)
            {
                foreach (Token t in participants)
                    if (t == all[i]) { isParticipant = true; break; }
            }

            // Participants turn green, the selected non-participant yellow, and the rest return to
            // their base color.
            if (isParticipant)
                slotRenderers[i].material.color = Color.green;
            else if (i == selectedIndex)
                slotRenderers[i].material.color = Color.yellow;
            else
                slotRenderers[i].material.color = baseColors[i];
        }
    }

    public void ClearCombatHighlight()
    {
        // Restores base colors and the single outline for the current selection.
        UpdateSelection(selectedIndex);
    }

    public void MarkDead(int gameTokenIndex)
    {
        if (slotRenderers == null) return;
        // gameTokenIndex is a board index; in combat mode it is translated through GetPanelIndex,
        // and a token not in the fight gives -1 and is ignored.
        int panel = gameTokenIndex;
        if (participantTokens != null)
        {
            Token token = GameManager.instance.boardManager.tokens[gameTokenIndex];
            panel = GetPanelIndex(token);
        }
        if (panel < 0 || panel >= slotRenderers.Length) return;
        if (slotRenderers[panel] != null)
            slotRenderers[panel].material.color = new Color(0.35f, 0.35f, 0.35f);
        if (outlines != null && panel < outlines.Length && outlines[panel] != null)
            outlines[panel].SetActive(false);
    }

    void Clear()
    {
        // Nothing to destroy before the first Setup.
        if (slots == null) return;
        foreach (var go in slots)
            if (go != null) Destroy(go);
        // Destroys the per-renderer material instances created by .material access.
        foreach (var r in slotRenderers)
            if (r != null) Destroy(r.material);
        // Outline objects are children of the slots and go with them, but their shared material
        // has to be destroyed separately.
        Destroy(outlineMat);
        slots = null;
        slotRenderers = null;
        baseColors = null;
        outlines = null;
        participantTokens = null;
    }

    private static void SetLayerRecursive(GameObject go, int layer)
    {
        go.layer = layer;
        // Recurses so that every descendant of the prefab ends up on the layer.
        foreach (Transform child in go.transform)
            SetLayerRecursive(child.gameObject, layer);
    }

    // Переключает выделенного участника, только если сейчас ход выбора
    public void SelectCombatParticipant(int index)
    {
        // Same guards as the click path in Update, for callers that choose a participant by index.
        if (CombatManager.instance == null) return;
        if (!CombatManager.instance.combatActive) return;
        if (!CombatManager.instance.waitingForPlayerRoll) return;
        if (participantTokens == null || index < 0 || index >= participantTokens.Length) return;

        Token t = participantTokens[index];
        if (t == null || t.isDead) return;

        CombatManager.instance.SelectCombatParticipant(t);
        UpdateSelection(index);
    }

    // Сервисный метод: первая не-мёртвая фишка из панели (или null)
    public Token GetFirstAlive()
    {
        if (participantTokens == null) return null;
        foreach (var t in participantTokens)
            if (!t.isDead && t.vitality > 0) return t;
        return null;
    }
}
