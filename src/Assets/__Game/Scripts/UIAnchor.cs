/*
 * Each frame, pins this object to a point in front of an orthographic camera, chosen as fractions
 * of the camera's visible width and height plus a distance along its view direction. Each fraction
 * is mapped to the range -1..1 and scaled by the camera's half-height (orthographicSize) or its
 * half-width (half-height times pixel aspect ratio).
 */
using UnityEngine;

/// <summary>
/// Вешай на любой UI/камерный объект. Прикрепляет его к указанному
/// виртуальному углу UICamera.
/// </summary>
public class UIAnchor : MonoBehaviour
{
    // ---------- инспектор ----------
    public Camera uiCamera;          // перетащи сюда UICamera
    [Range(0, 1)]
    [Tooltip("0 = левый край, 1 = правый край")]
    public float viewportX = 0.5f;

    [Range(0, 1)]
    [Tooltip("0 = нижний край, 1 = верхний край")]
    public float viewportY = 0.1f;

    [Tooltip("Расстояние от UICamera до объектов вдоль forward (UICamera.y - объект.y для top-down)")]
    public float depth = 10f;
    // ---------- /инспектор ----------

    void LateUpdate()
    {
        // Without a camera the warning repeats every frame and the position is left unchanged.
        if (uiCamera == null)
        {
            Debug.LogWarning($"UIAnchor: uiCamera не назначена на {gameObject.name}", this);
            return;
        }

        Rect pixelRect = uiCamera.pixelRect;
        // The aspect ratio comes from the camera's own pixel rectangle, so a camera drawing into
        // part of the screen uses that part's proportions.
        float aspectRatio = pixelRect.width / pixelRect.height;
        float camHeight = uiCamera.orthographicSize;
        // camWidth is a half-width, like orthographicSize: size 5 at 1920x1080 gives 8.89;
        // viewportX 0.5 gives offset 0, viewportY 0.1 gives (0.2 - 1) * 5 = -4 units.
        float camWidth = camHeight * aspectRatio;
        /* формулирование позиции */
        Vector3 anchorWorldPosition = uiCamera.transform.position
            + uiCamera.transform.right * (viewportX * 2 - 1) * camWidth
            + uiCamera.transform.up * (viewportY * 2 - 1) * camHeight
            + uiCamera.transform.forward * depth;
        // Running in LateUpdate means camera movement done in this frame's Update calls is already
        // applied.
        transform.position = anchorWorldPosition;
        
    }
}
