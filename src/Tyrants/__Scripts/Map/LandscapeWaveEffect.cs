/*
 * Animates the sea columns of a HexLandscape by summing several travelling sine waves into one
 * height buffer and one colour buffer, both registered as effects on the landscape. OnEnable
 * allocates and registers the buffers and subscribes to OnDataReady. Rebuild then precomputes a
 * lookup-table index for each layer and column, taken from the hex centre projected on the layer
 * direction, and collects the columns whose base height is below seaThreshold. Each Update
 * advances a phase accumulator per layer and writes amplitude and tint times the looked-up sine
 * into the sea entries only. Update does nothing until Rebuild has run with heights available.
 */
using System;
using UnityEngine;

/// <summary>
/// Animates wave ripples on sea columns of a <see cref="HexLandscape"/>.
/// All layers are summed per column per frame into a single height buffer
/// and a single colour buffer registered as effects on the landscape.
///
/// Optimised: flat indexing, per-layer pre-computed spatial dot-product indices,
/// and a shared sine lookup table (no per-column Sin/Cos calls).
/// </summary>
public sealed class LandscapeWaveEffect : MonoBehaviour
{
    /// <summary>
    /// A power of two, so masking with LUT_MASK wraps any index, negative ones included, into
    /// 0..511; for example -1 &amp; 511 = 511.
    /// </summary>
    private const int LUT_SIZE = 512;
    private const int LUT_MASK = LUT_SIZE - 1;
    private const float TWO_PI = Mathf.PI * 2f;
    /// <summary>
    /// Shared by every instance and filled once by EnsureLut; entry i holds sin(2π·i/512).
    /// </summary>
    private static float[] _sinLut;

    [Serializable]
    public struct WaveLayerConfig
    {
        [Tooltip("Uncheck to skip this layer without removing it.")]
        public bool Enabled;
        public float Amplitude;
        [Tooltip("Temporal frequency — how fast the wave moves (radians per second).")]
        public float Speed;
        [Tooltip("Spatial frequency — wave density (radians per world unit).")]
        public float SpatialFreq;
        /// <summary>
        /// Normalised in Rebuild; a zero vector is replaced by Vector2.right so the layer still has
        /// a travel direction.
        /// </summary>
        public Vector2 Direction;
        [Tooltip("Additive colour tint at wave crests. Use small values (e.g. 0.1 * white).")]
        public Color TintColor;
    }

    [SerializeField] private HexLandscape landscape;

    [Header("Wave layers")]
    [SerializeField] private WaveLayerConfig[] layers = DefaultLayers();

    /// <summary>
    /// Sea membership is read from the base heights only in Rebuild, so a changed threshold takes
    /// effect after the next Rebuild.
    /// </summary>
    [Header("Sea threshold")]
    [Tooltip("Columns with base height below this value are treated as sea and get wave animation.")]
    [SerializeField] private float seaThreshold;

    // ── Pre-computed per layer ────────────────────────────────────────────────
    //
    //   _spatialIdx[layer][flatIdx]  — LUT index for the wave front at this column
    //
    // ── Per-layer run-time state ──────────────────────────────────────────────
    //
    //   _phaseAccum[layer] — running LUT phase accumulator
    //   _lutSpeedF[layer]  — speed × (LUT_SIZE / 2π), converts dt to LUT entries
    //
    private int[][] _spatialIdx;
    /// <summary>
    /// Measured in table entries and kept across Rebuild while the layer count is unchanged, so
    /// waves do not jump back to phase zero.
    /// </summary>
    private float[] _phaseAccum;
    private float[] _lutSpeedF;

    /// <summary>
    /// Flat indices of the sea columns; Update touches only these, so other columns keep the zeros
    /// written in Rebuild.
    /// </summary>
    private int[]   _seaIndices;
    private float[] _heightBuffer;
    private Color[] _colorBuffer;

    // ── Lifecycle ─────────────────────────────────────────────────────────────

    private static void EnsureLut()
    {
        if (_sinLut != null) return;

        _sinLut = new float[LUT_SIZE];
        for (int i = 0; i < LUT_SIZE; i++)
        {
            _sinLut[i] = Mathf.Sin(TWO_PI * i / LUT_SIZE);
        }
    }

    private static WaveLayerConfig[] DefaultLayers()
    {
        return new WaveLayerConfig[]
        {
            new WaveLayerConfig
            {
                Enabled     = true,
                Amplitude   = 0.10f,
                Speed       = 1.20f,
                SpatialFreq = 1.50f,
                Direction   = new Vector2( 1.00f,  0.70f),
                TintColor   = new Color(0.08f, 0.08f, 0.12f),
            },
            new WaveLayerConfig
            {
                Enabled     = true,
                Amplitude   = 0.04f,
                Speed       = 0.85f,
                SpatialFreq = 2.10f,
                Direction   = new Vector2(-0.50f,  1.00f),
                TintColor   = new Color(0.04f, 0.04f, 0.06f),
            },
        };
    }

    /// <summary>
    /// Registers the buffers right away; if heights already exist the caches are built now,
    /// otherwise OnDataReady triggers Rebuild later.
    /// </summary>
    private void OnEnable()
    {
        EnsureLut();
        if (landscape == null) return;
        landscape.OnDataReady += OnDataReady;

        _heightBuffer = new float[landscape.Count];
        _colorBuffer  = new Color[landscape.Count];
        landscape.RegisterHeightEffect(_heightBuffer);
        landscape.RegisterColorEffect(_colorBuffer);

        if (landscape.Heights != null)
            Rebuild();
    }

    private void OnDisable()
    {
        if (landscape == null) return;
        landscape.OnDataReady -= OnDataReady;
        landscape.UnregisterHeightEffect(_heightBuffer);
        landscape.UnregisterColorEffect(_colorBuffer);
        _heightBuffer = null;
        _colorBuffer  = null;
    }

    private void OnDataReady() => Rebuild();

    // ── Cache ─────────────────────────────────────────────────────────────────

    [ContextMenu("Rebuild")]
    public void Rebuild()
    {
        // Without base heights there is nothing to classify as sea, so the previous caches are
        // left as they are.
        if (landscape == null || landscape.Heights == null || landscape.Heights.Length == 0)
            return;

        int n = landscape.Count;
        int cols = landscape.Cols;
        int rows = landscape.Rows;
        int layerCount = layers.Length;

        if (_phaseAccum == null || _phaseAccum.Length != layerCount)
            _phaseAccum = new float[layerCount];

        // When the landscape's column count changed, the old buffers are unregistered and replaced
        // by registered arrays of the new size.
        if (_heightBuffer == null || _heightBuffer.Length != n)
        {
            if (_heightBuffer != null) landscape.UnregisterHeightEffect(_heightBuffer);
            if (_colorBuffer != null) landscape.UnregisterColorEffect(_colorBuffer);
            _heightBuffer = new float[n];
            _colorBuffer  = new Color[n];
            landscape.RegisterHeightEffect(_heightBuffer);
            landscape.RegisterColorEffect(_colorBuffer);
        }
        Array.Clear(_heightBuffer, 0, n);   // columns that are no longer sea keep no wave
        Array.Clear(_colorBuffer, 0, n);

        // ── Per-layer spatial indices & time speeds ─────────────────────────
        _spatialIdx = new int[layerCount][];
        _lutSpeedF  = new float[layerCount];

        for (int li = 0; li < layerCount; li++)
        {
            _spatialIdx[li] = new int[n];
            // Converts radians per second into table entries per second: a speed of 1.2 gives 1.2
            // / 6.283 × 512 ≈ 97.8 entries per second.
            _lutSpeedF[li]  = layers[li].Speed / TWO_PI * LUT_SIZE;

            // Disabled layers keep a zeroed index array and are skipped in Update.
            if (!layers[li].Enabled) continue;

            Vector2 dir = layers[li].Direction == Vector2.zero
                ? Vector2.right
                : layers[li].Direction.normalized;

            float f = layers[li].SpatialFreq;
            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < cols; col++)
                {
                    int flat = row * cols + col;

                    Vector2 hexCenter = landscape.GetHexCenter(col, row);
                    float spatialPhase = Vector2.Dot(hexCenter, dir) * f;
                    // Projects the hex centre on the direction, scales it by the spatial frequency
                    // and turns radians into a wrapped table index: a phase of π maps to 256, and
                    // 3π maps to 768 & 511 = 256.
                    _spatialIdx[li][flat] = (int)(spatialPhase / TWO_PI * LUT_SIZE) & LUT_MASK;
                }
            }
        }

        // Counts first and fills afterwards, so the index array is allocated at its exact size.
        int seaCount = 0;
        for (int i = 0; i < n; i++)
            if (landscape.Heights[i] < seaThreshold) seaCount++;

        _seaIndices = new int[seaCount];
        int k = 0;
        for (int i = 0; i < n; i++)
            if (landscape.Heights[i] < seaThreshold)
                _seaIndices[k++] = i;
    }

    // ── Per-frame ────────────────────────────────────────────────────────────

    private void Update()
    {
        // Skips frames until Rebuild has found the sea columns, and while the buffers are
        // unregistered after OnDisable.
        if (_seaIndices == null || _heightBuffer == null) return;

        float dt         = Time.deltaTime;
        int   layerCount = layers.Length;

        // ── Advance accumulators, compute layer offset only for enabled layers ──
        Span<int> layerOffset = stackalloc int[layerCount];
        for (int layerIndex = 0; layerIndex < layerCount; layerIndex++)
        {
            if (!layers[layerIndex].Enabled)
            {
                layerOffset[layerIndex] = 0;
                continue;
            }

            _phaseAccum[layerIndex] += _lutSpeedF[layerIndex] * dt;
            // Subtracting 1024 whole table lengths leaves the integer offset unchanged modulo 512
            // and keeps the float small enough to stay precise as time grows.
            if (_phaseAccum[layerIndex] > LUT_SIZE * 1024)
                _phaseAccum[layerIndex] -= LUT_SIZE * 1024;

            // The cast truncates, so the visible wave advances in whole table entries.
            layerOffset[layerIndex] = (int)_phaseAccum[layerIndex];
        }

        int seaCount = _seaIndices.Length;
        for (int k = 0; k < seaCount; k++)
        {
            // Sea entries are reset first because every layer below adds into them.
            int i = _seaIndices[k];
            _heightBuffer[i] = 0f;
            _colorBuffer[i]  = Color.clear;
        }

        for (int layerIndex = 0; layerIndex < layerCount; layerIndex++)
        {
            if (!layers[layerIndex].Enabled) continue;

            float     amp  = layers[layerIndex].Amplitude;
            Color     tint = layers[layerIndex].TintColor;
            int[]     si   = _spatialIdx[layerIndex];
            int       off  = layerOffset[layerIndex];

            for (int k = 0; k < seaCount; k++)
            {
                int i = _seaIndices[k];
                // Subtracting the time offset from the spatial index gives sin(k·x − ω·t), so
                // crests move along the layer direction; with si = 10 and off = 20 the index is
                // -10 & 511 = 502.
                float sinVal = _sinLut[(si[i] - off) & LUT_MASK];
                _heightBuffer[i] += amp * sinVal;
                _colorBuffer[i]  += tint * sinVal;
            }
        }
    }
}
