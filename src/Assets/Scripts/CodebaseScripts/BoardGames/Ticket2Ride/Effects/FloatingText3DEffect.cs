/*
 * World-space text that waits an optional delay, then rises and fades before destroying itself.
 * Initialize places it and hides the text, DelayedStart restores the full color and sets _running,
 * and only then does Update move, fade and turn it toward the camera each frame.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public sealed class FloatingText3DEffect : MonoBehaviour
{
    [Header("Animation")]
    [SerializeField] private float lifetime     = 1.5f;
    [SerializeField] private float liftDistance = 2f;

    [Header("Billboard")]
    [SerializeField] private bool faceCamera = true;

    [Header("References")]
    [SerializeField] private TextMeshPro   textMesh;
    [SerializeField] private AnimationCurve liftCurve;
    [SerializeField] private AnimationCurve alphaCurve;

    private Camera _cam;
    private Vector3 _startPos;
    private float _elapsed;
    private bool _running;

    public void Initialize(string text, Vector3 worldPos, Color color, float startDelay = 0f)
    {
        // Camera.main is cached once here, so the billboard keeps following that camera.
        _cam            = Camera.main;
        _startPos       = worldPos;
        _elapsed        = 0f;
        _running        = false;
        transform.position = worldPos;

        if (textMesh != null)
        {
            textMesh.text  = text;
            SetAlpha(0f);                            // start invisible until delay ends
            textMesh.color = new Color(color.r, color.g, color.b, 0f);
        }

        StartCoroutine(DelayedStart(color, startDelay));
    }

    private IEnumerator DelayedStart(Color color, float startDelay)
    {
        if (startDelay > 0f)
            yield return new WaitForSeconds(startDelay);

        if (textMesh != null)
            textMesh.color = color;

        // The clock restarts here, so the delay does not count toward lifetime.
        _elapsed = 0f;
        _running  = true;
    }

    private void Update()
    {
        if (!_running) return;

        _elapsed += Time.deltaTime;
        // t runs from 0 to 1 over lifetime; the 0.001 floor avoids dividing by zero when lifetime
        // is 0.
        float t = Mathf.Clamp01(_elapsed / Mathf.Max(lifetime, 0.001f));

        // Lift along world up axis
        transform.position = _startPos + Vector3.up * (liftCurve.Evaluate(t) * liftDistance);

        // Alpha follows the curve from the first running frame, replacing the alpha DelayedStart
        // restored.
        SetAlpha(alphaCurve.Evaluate(t));

        // Billboard — always face the camera so text is readable from any angle
        if (faceCamera && _cam != null)
            transform.rotation = _cam.transform.rotation;

        if (_elapsed >= lifetime)
            Destroy(gameObject);
    }

    private void SetAlpha(float alpha)
    {
        if (textMesh == null) return;
        Color c = textMesh.color;
        c.a = alpha;
        textMesh.color = c;
    }

    // Reset is called when the component is added or "Reset" is selected in the Inspector.
    private void Reset()
    {
        // The default lift eases from 0 to 1, raising the text by liftDistance; the default alpha
        // stays at 1 until halfway and falls to 0 at the end.
        liftCurve  = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        alphaCurve = new AnimationCurve(
            new Keyframe(0f,   1f, 0f, 0f),
            new Keyframe(0.5f, 1f, 0f, 0f),
            new Keyframe(1f,   0f, -2f, -2f));
    }
}
