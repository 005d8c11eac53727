using UnityEngine;

[RequireComponent(typeof(Canvas))]
public sealed class FloatingTextSpawner : MonoBehaviour
{
    [SerializeField]
    private FloatingTextEffect prefab;

    [SerializeField]
    private Camera worldCamera;

    private Canvas _canvas;
    private RectTransform _canvasRect;

    private void Awake()
    {
        _canvas     = GetComponent<Canvas>();
        _canvasRect = GetComponent<RectTransform>();
    }

    /// <summary>
    /// Converts a world position to canvas space and spawns the effect there.
    /// </summary>
    public FloatingTextEffect SpawnAtWorld(string text, Vector3 worldPos,
        Color color, Sprite icon = null)
    {
        // Falls back to Camera.main when no camera is assigned.
        Camera cam = worldCamera != null ? worldCamera : Camera.main;
        Vector3 screenPos = cam.WorldToScreenPoint(worldPos);

        // If the object is behind the camera, skip spawning
        if (screenPos.z < 0) return null;

        return SpawnAtScreen(text, screenPos, color, icon);
    }

    /// <summary>
    /// Spawns directly at a screen-space position (pass canvas screen point).
    /// </summary>
    public FloatingTextEffect SpawnAtScreen(string text, Vector2 screenPos,
        Color color, Sprite icon = null)
    {
        if (prefab == null) return null;

        // Convert screen point to canvas anchoredPosition
        Camera cam = _canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _canvas.worldCamera;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            _canvasRect, screenPos, cam, out Vector2 localPos);

        // localPos is relative to the canvas pivot. It only lines up as anchoredPosition when the
        // prefab's anchors sit at that pivot.
        FloatingTextEffect effect = Instantiate(prefab, _canvasRect);
        effect.Initialize(text, localPos, color, icon);
        return effect;
    }
}
