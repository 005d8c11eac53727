/*
 * These are null-guarded setters for optional UI references. Each one checks its target and does
 * nothing when the target is null, which includes Unity objects that have been destroyed. Scene
 * classes such as MainMenuState call them, so a button or text left unassigned in the inspector is
 * skipped instead of throwing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// "Safe" helpers: each does nothing when its target is missing (optional inspector references).
public static class TMProExtension
{
    public static void SetTextSafe(this TMP_Text text, string value)
    {
        if (text != null) text.text = value;
    }
}

public static class UiSafeExtensions
{
    public static void SetColorSafe(this Image image, Color color)
    {
        if (image != null) image.color = color;
    }

    public static void SetSpriteSafe(this Image image, Sprite sprite)
    {
        if (image != null) image.sprite = sprite;
    }

    public static void SetActiveSafe(this GameObject go, bool active)
    {
        if (go != null) go.SetActive(active);
    }

    /// <summary>
    /// This overload toggles the component's whole GameObject, not just the component.
    /// </summary>
    public static void SetActiveSafe(this Component component, bool active)
    {
        if (component != null) component.gameObject.SetActive(active);
    }

    public static void OnClickAddListenerSafe(this Button button, UnityAction action)
    {
        if (button != null) button.onClick.AddListener(action);
    }

    /// <summary>
    /// This clears every listener on the button, including ones added by other code.
    /// </summary>
    public static void OnClickRemoveAllListenersSafe(this Button button)
    {
        if (button != null) button.onClick.RemoveAllListeners();
    }
}
