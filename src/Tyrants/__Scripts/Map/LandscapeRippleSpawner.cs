using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns expanding ripple effects on a HexLandscape.
/// Each ripple is a Gaussian ring that expands outward from a world-space origin,
/// briefly displacing hex heights and tinting vertex colors as the ring passes.
/// Multiple ripples can be active simultaneously; they accumulate additively.
///
/// Best fit for galaxy maps: spawn from a star's world position for a pulse effect,
/// or loop a short interval for a radar heartbeat display.
/// </summary>
public sealed class LandscapeRippleSpawner : MonoBehaviour
{
    /// <summary>
    /// Buffers are sized from Count when the component is enabled, so a grid resize is only picked
    /// up by re-enabling it.
    /// </summary>
    [SerializeField] private HexLandscape landscape;

    [Header("Defaults (used when calling the short Spawn overload)")]
    [SerializeField] private float defaultSpeed      = 5f;
    [SerializeField] private float defaultAmplitude  = 0.35f;
    [SerializeField] private float defaultMaxRadius  = 6f;
    [SerializeField] private float defaultFalloff    = 0.55f;
    [SerializeField] private Color defaultColor      = Color.white;

    [Header("Color")]
    [Tooltip("How strongly the ring colour is blended additively into the base colour.")]
    [SerializeField] private float colorStrength = 0.4f;

    [Header("Fade")]
    [Tooltip("Amplitude multiplier over normalised ring lifetime (X = radius/maxRadius, Y = scale). " +
             "Set key at (0,1) and (1,0) for a simple linear fade; add ease-out for a natural look.")]
    [SerializeField] private AnimationCurve fadeCurve
        = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);

    private struct Ripple
    {
        public Vector2 CenterXZ;
        public float   Radius;
        public float   Speed;
        public float   Amplitude;
        public float   MaxRadius;
        public float   Falloff;
        public Color   RingColor;
    }

    private readonly List<Ripple> _active = new List<Ripple>();
    private float[]               _heightBuffer;
    private Color[]               _colorBuffer;

    private void OnEnable()
    {
        if (landscape == null) return;
        _heightBuffer = new float[landscape.Count];
        _colorBuffer  = new Color[landscape.Count];
        landscape.RegisterHeightEffect(_heightBuffer);
        landscape.RegisterColorEffect(_colorBuffer);
    }

    private void OnDisable()
    {
        if (landscape == null) return;
        landscape.UnregisterHeightEffect(_heightBuffer);
        landscape.UnregisterColorEffect(_colorBuffer);
        // Nulling the buffers makes Update return early until the next OnEnable.
        _heightBuffer = null;
        _colorBuffer  = null;
        _active.Clear();
    }

    /// <summary>Spawn a ripple from a world-space XZ position using inspector defaults.</summary>
    public void Spawn(Vector3 worldPos)
        => Spawn(worldPos, defaultSpeed, defaultAmplitude, defaultMaxRadius, defaultFalloff, defaultColor);

    /// <summary>Spawn a ripple from a world-space XZ position with explicit parameters.</summary>
    public void Spawn(Vector3 worldPos, float speed, float amplitude,
                      float maxRadius, float falloff, Color color)
    {
        // Falloff is floored at 0.01 because it divides both the Gaussian distance and the sine
        // period below.
        _active.Add(new Ripple
        {
            CenterXZ  = new Vector2(worldPos.x, worldPos.z),
            Radius    = 0f,
            Speed     = speed,
            Amplitude = amplitude,
            MaxRadius = maxRadius,
            Falloff   = Mathf.Max(0.01f, falloff),
            RingColor = color,
        });
    }

    /// <summary>
    /// Spawns <paramref name="count"/> concentric ripples with a staggered delay.
    /// Each successive wave is slightly faster and more faded than the last.
    /// </summary>
    public void SpawnBurst(Vector3 worldPos, int count,
                           float intervalDelay = 0.15f, float speedMultiplier = 1f)
    {
        StartCoroutine(BurstRoutine(worldPos, count, intervalDelay, speedMultiplier));
    }

    private void Update()
    {
        if (_heightBuffer == null) return;

        float dt = Time.deltaTime;

        // Advance and prune finished ripples.
        for (int r = _active.Count - 1; r >= 0; r--)
        {
            Ripple ripple  = _active[r];
            ripple.Radius += ripple.Speed * dt;
            // Removal once Radius exceeds MaxRadius keeps life within 0..1 for fadeCurve.
            if (ripple.Radius > ripple.MaxRadius) _active.RemoveAt(r);
            else                                   _active[r] = ripple;
        }

        // Clear buffers each frame.
        System.Array.Clear(_heightBuffer, 0, _heightBuffer.Length);
        System.Array.Clear(_colorBuffer,  0, _colorBuffer.Length);

        if (_active.Count == 0) return;

        int cols  = landscape.Cols;
        int rows  = landscape.Rows;

        for (int row = 0; row < rows; row++)
        {
            for (int col = 0; col < cols; col++)
            {
                int     idx    = row * cols + col;
                Vector2 center = landscape.GetHexCenter(col, row);

                foreach (Ripple ripple in _active)
                {
                    // Distance from this hex to the wavefront (negative = inside ring).
                    float delta     = Vector2.Distance(center, ripple.CenterXZ) - ripple.Radius;
                    float falloff   = ripple.Falloff;
                    // For example, delta 0.55 with falloff 0.55 gives gaussian 1, so gaussH ≈
                    // 0.37.
                    float gaussian  = delta / falloff;
                    float gaussH    = Mathf.Exp(-gaussian * gaussian);

                    // Scale amplitude by curve based on ring lifetime.
                    float life    = ripple.Radius / ripple.MaxRadius;
                    float fade    = fadeCurve.Evaluate(life);

                    // Wave shape: negative trough inside the ring, positive crest outside.
                    float   wave      = Mathf.Sin(delta * (Mathf.PI / falloff));
                    // The sine has a period of twice the falloff and scales the height by ±30%
                    // around the Gaussian bump.
                    float   heightAmt = gaussH * ripple.Amplitude * fade * (1f + 0.3f * wave);
                    _heightBuffer[idx] += heightAmt;

                    // Colour pulse: brightest at the wavefront centre, baseline at the trough.
                    float   colorGauss = Mathf.Exp(-gaussian * gaussian * 0.5f);
                    _colorBuffer[idx] += ripple.RingColor * (colorGauss * colorStrength * fade);
                }
            }
        }
    }

    private IEnumerator BurstRoutine(Vector3 origin, int count,
                                     float delay, float speedMult)
    {
        for (int i = 0; i < count; i++)
        {
            Spawn(origin,
                  speed:      defaultSpeed * speedMult * (1f + i * 0.1f),
                  amplitude:  defaultAmplitude * Mathf.Lerp(1f, 0.4f, (float)i / count),
                  maxRadius:  defaultMaxRadius,
                  falloff:    defaultFalloff,
                  color:      defaultColor);
            // There is no wait after the final spawn, so the routine ends immediately.
            if (i < count - 1) yield return new WaitForSeconds(delay);
        }
    }
}
