/*
 * Displays one army. It tints every child renderer with the faction colour and darkens that tint
 * once the army has moved. It can also slide the object to a new position along an ease curve and
 * then invoke an optional callback. Initialize must run before SetMoved, because darkening starts
 * from the colour stored there.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public sealed class ArmyView : MonoBehaviour
{
    public ArmyModel Army { get; private set; }

    [Tooltip("How much darker (in HSV Value) when the army has already moved this turn.")]
    [SerializeField] private float darknessFactor = 0.15f;

    [Header("Movement")]
    [Tooltip("Duration of the move animation in seconds.")]
    [SerializeField] private float moveDuration = 0.3f;
    [Tooltip("Ease curve for move animation (default EaseInOut).")]
    [SerializeField] private AnimationCurve moveCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    private Color _baseColor;
    private Coroutine _moveRoutine;

    private void Reset()
    {
        moveCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    }

    public void Initialize(ArmyModel army, Color color)
    {
        Army = army;
        _baseColor = color;
        ApplyColor(color);
    }

    public void SetMoved(bool moved)
    {
        // The tint is always derived from the stored base colour, so repeated calls never darken
        // it twice.
        ApplyColor(moved ? DarkenColor(_baseColor) : _baseColor);
    }

    public void AnimateToPosition(Vector3 worldTarget, System.Action onComplete = null)
    {
        // Any running move is stopped first so only one coroutine drives the transform; the
        // stopped move's callback is never invoked.
        if (_moveRoutine != null)
            StopCoroutine(_moveRoutine);
        _moveRoutine = StartCoroutine(MoveRoutine(worldTarget, onComplete));
    }

    private IEnumerator MoveRoutine(Vector3 target, System.Action onComplete)
    {
        var start = transform.position;
        float elapsed = 0f;
        // The 0.01 floor avoids dividing by zero when the duration is set to 0 or below.
        float dur = Mathf.Max(moveDuration, 0.01f);

        while (elapsed < dur)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / dur);
            float ct = EvalCurve(t);
            // The unclamped lerp lets a curve that overshoots 0 to 1 move past the start or the
            // target.
            transform.position = Vector3.LerpUnclamped(start, target, ct);
            yield return null;
        }

        // The final assignment lands exactly on the target even if the curve's value at 1 is not
        // exactly 1.
        transform.position = target;
        _moveRoutine = null;
        onComplete?.Invoke();
    }

    private float EvalCurve(float t)
    {
        // With no curve, or one with no keys, SmoothStep supplies the ease-in-out.
        if (moveCurve == null || moveCurve.length == 0)
            return Mathf.SmoothStep(0f, 1f, t);
        return moveCurve.Evaluate(t);
    }

    public void ApplyColor(Color color)
    {
        var rend = GetComponentsInChildren<Renderer>();
        foreach (var r in rend)
            r.material.color = color;
    }

    // The renderers' own material copies go with the view.
    private void OnDestroy()
    {
        // Reading Renderer.material creates a per-renderer copy, so those copies are destroyed
        // along with the view.
        foreach (var r in GetComponentsInChildren<Renderer>())
            Destroy(r.material);
    }

    private Color DarkenColor(Color c)
    {
        // Lowers the HSV value by darknessFactor, clamped at 0; with the default 0.15, a value of
        // 0.8 becomes 0.65.
        Color.RGBToHSV(c, out float h, out float s, out float v);
        float t = Mathf.Max(0f, v - darknessFactor);
        return Color.HSVToRGB(h, s, t);
    }
}
