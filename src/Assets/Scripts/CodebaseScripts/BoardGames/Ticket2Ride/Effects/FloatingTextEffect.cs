/*
 * UI text, with an optional icon, that rises within its canvas and fades out, then destroys
 * itself. Initialize caches the CanvasGroup and RectTransform, which the RequireComponent
 * attributes guarantee, and sets the start position; Update then animates from the first frame,
 * with no delay.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
[RequireComponent(typeof(RectTransform))]
public sealed class FloatingTextEffect : MonoBehaviour
{
    [Header("Animation")]
    [SerializeField] private float lifetime     = 1.5f;
    [SerializeField] private float liftDistance = 80f;   // canvas units upward

    [Header("References")]
    [SerializeField] private TMP_Text  textLabel;
    [SerializeField] private Image     iconImage;
    [SerializeField] private AnimationCurve liftCurve;
    [SerializeField] private AnimationCurve alphaCurve;

    private CanvasGroup _group;
    private RectTransform _rect;
    private Vector2 _startPos;
    private float _elapsed;

    public void Initialize(string text, Vector2 anchoredPos, Color color, Sprite icon = null)
    {
        _group = GetComponent<CanvasGroup>();
        _rect  = GetComponent<RectTransform>();

        _startPos         = anchoredPos;
        _rect.anchoredPosition = anchoredPos;
        _elapsed          = 0f;

        // Set text safely via TMProExtension
        TMProExtension.SetTextSafe(textLabel, text);
        if (textLabel != null) textLabel.color = color;

        // An icon is shown and tinted with the text color; without one the icon image is hidden.
        if (icon != null)
        {
            iconImage.SetActiveSafe(true);
            iconImage.SetSpriteSafe(icon);
            iconImage.SetColorSafe(color);
        }
        else
        {
            iconImage.SetActiveSafe(false);
        }
    }

    private void Update()
    {
        _elapsed += Time.deltaTime;
        // t runs 0 to 1 over lifetime; the 0.001 floor avoids dividing by zero.
        float t = Mathf.Clamp01(_elapsed / Mathf.Max(lifetime, 0.001f));

        // Move along the lift curve — eased start from zero so it feels punchy
        Vector2 offset = Vector2.up * (liftCurve.Evaluate(t) * liftDistance);
        _rect.anchoredPosition = _startPos + offset;

        // Fade along the alpha curve
        if (_group != null)
            _group.alpha = alphaCurve.Evaluate(t);

        if (_elapsed >= lifetime)
            Destroy(gameObject);
    }

    // Reset is called when the component is added or "Reset" is selected in the Inspector.
    private void Reset()
    {
        // Defaults: lift eases from 0 to liftDistance, alpha holds at 1 until halfway and drops to
        // 0 at the end.
        liftCurve  = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        alphaCurve = new AnimationCurve(
            new Keyframe(0f,   1f, 0f, 0f),
            new Keyframe(0.5f, 1f, 0f, 0f),
            new Keyframe(1f,   0f, -2f, -2f));
    }
}
