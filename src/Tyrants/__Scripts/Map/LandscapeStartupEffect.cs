using System.Collections;
using UnityEngine;

/// <summary>
/// Rises landscape columns from below sea level to their natural height over time.
/// Each column has a delay based on its distance from the map centre, and all columns
/// share the same lift duration. The result is a wavy reveal that hides individual
/// column movement since all columns rise at the same generalized pace.
///
/// Attach to the same GameObject as HexLandscape, or assign a reference.
/// Subscribe to onDataReady so it starts once terrain data is ready.
/// </summary>
public sealed class LandscapeStartupEffect : MonoBehaviour
{
    [SerializeField] private HexLandscape landscape;

    [Header("Rise animation")]
    [Tooltip("Effective world-Y all columns start at (below sea level).")]
    [SerializeField] private float startDepth = -3f;
    [Tooltip("Duration (seconds) for each column's individual rise.")]
    [SerializeField] private float riseDuration = 1.2f;
    [Tooltip("Extra delay per grid-unit distance from the map centre. Creates wave-like radial reveal.")]
    [SerializeField] private float radialDelay = 0.04f;
    [Tooltip("Maximum radial delay so outer columns don't wait forever.")]
    [SerializeField] private float maxDelay = 2f;

    [Tooltip("Play automatically once landscape data is ready.")]
    [SerializeField] private bool autoPlay = true;

    private float[] _buffer;

    private void Awake()
    {
        // Subscribing in Awake requires landscape to be assigned in the inspector; an OnDataReady
        // raised before Awake is not seen.
        if (landscape != null)
        {
            landscape.OnDataReady += OnDataReady;
        }
    }

    private void OnDestroy()
    {
        if (landscape != null)
            landscape.OnDataReady -= OnDataReady;

        Unregister();
    }

    private void OnDataReady()
    {
        if (autoPlay)
            Play();
    }

    // ── Public API ───────────────────────────────────────────────────────────

    /// <summary>Start the rise animation, restarting it if already playing.</summary>
    public void Play()
    {
        // Heights are required because the start offsets are computed from the final heights.
        if (landscape == null || landscape.Heights == null) return;

        // Stops any running rise and drops its buffer first, so only one buffer from this
        // component is registered at a time.
        StopAllCoroutines();
        Unregister();

        _buffer = new float[landscape.Count];
        landscape.RegisterHeightEffect(_buffer);

        StartCoroutine(RiseRoutine());
    }

    // ── Animation ────────────────────────────────────────────────────────────

    private IEnumerator RiseRoutine()
    {
        int cols  = landscape.Cols;
        int rows  = landscape.Rows;
        // Final heights are read once here; later changes to Heights do not alter startOffset.
        float[] finalHeights = landscape.Heights;
        int n = landscape.Count;

        float[] startOffset = new float[n];
        float[] delay       = new float[n];
        float[] timers      = new float[n];   // elapsed time since the animation started

        // The centre is in grid cells, not world units, so delays scale with cell distance. For
        // example, cols 20 gives x 9.5.
        Vector2 mapCenter = new Vector2((cols - 1) * 0.5f, (rows - 1) * 0.5f);

        for (int row = 0; row < rows; row++)
        {
            for (int col = 0; col < cols; col++)
            {
                int idx     = row * cols + col;
                float dist  = Vector2.Distance(new Vector2(col, row), mapCenter);
                // Making the offset relative to the final height starts every column at startDepth
                // whatever its terrain. For example, a final height of 1.5 with startDepth −3
                // gives −4.5.
                startOffset[idx] = startDepth - finalHeights[idx];
                // For example, 30 cells × 0.04 gives 1.2 s; delays are capped at maxDelay.
                delay[idx]       = Mathf.Min(dist * radialDelay, maxDelay);
                // Seeded before the first yield, so the first rendered frame already shows columns
                // sunk.
                _buffer[idx]     = startOffset[idx];
            }
        }

        bool anyActive = true;
        while (anyActive)
        {
            anyActive = false;
            float dt = Time.deltaTime;

            for (int i = 0; i < n; i++)
            {
                float totalNeeded = delay[i] + riseDuration;
                timers[i] += dt;

                if (timers[i] < totalNeeded)
                {
                    // InverseLerp returns 0 while the timer is still inside the delay, so the
                    // column holds its start offset until then.
                    float t = Mathf.InverseLerp(delay[i], totalNeeded, timers[i]);
                    t = t * t * (3f - 2f * t); // smooth-step ease-in-out
                    _buffer[i] = Mathf.Lerp(startOffset[i], 0f, t);
                    anyActive = true;
                }
                else
                {
                    // An exact zero leaves finished columns at precisely their final height.
                    _buffer[i] = 0f;
                }
            }

            yield return null;
        }

        // Runs only after every column has finished, releasing the buffer.
        Unregister();
    }

    private void Unregister()
    {
        if (_buffer == null) return;
        landscape?.UnregisterHeightEffect(_buffer);
        _buffer = null;
    }
}
