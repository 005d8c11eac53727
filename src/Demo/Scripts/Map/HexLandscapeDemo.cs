/*
 * Drives the attached HexLandscape as a demo. Regenerate builds an island, scales its heights into
 * the landscape's MinHeight..MaxHeight range, keeps them as base arrays and hands clones to
 * SetData, which uses those working arrays as its Heights and Colors. Each frame Update rewrites
 * the working arrays in place from water waves and ripples, then calls Refresh.
 */
using UnityEngine;
using EasyButtons;

[RequireComponent(typeof(HexLandscape))]
public sealed class HexLandscapeDemo : MonoBehaviour
{
    [Header("Mode")]
    [SerializeField] private bool enablePerlinNoise = true;

    [Header("Generation")]
    [SerializeField] private float noiseScale = 3.5f;
    [SerializeField] private int seed = 42;
    [SerializeField] private float islandFalloff = 2.5f;

    [Header("Wave animation")]
    [SerializeField] private float waveSpeed = 1.2f;
    [SerializeField] private float waveAmplitude = 0.08f;

    [Header("Ripple effect")]
    [SerializeField] private float rippleSpeed = 8f;
    [SerializeField] private float rippleAmplitude = 0.25f;
    [SerializeField] private float rippleDecay = 1.5f;

    HexLandscape _landscape;
    float[] _baseHeights;
    Color[] _baseColors;
    float[] _heights;
    Color[] _colors;
    /// <summary>
    /// Used as a ring buffer: when all eight slots are in use, a new ripple overwrites the oldest
    /// one.
    /// </summary>
    readonly RippleData[] _ripples = new RippleData[8];
    int _rippleHead;
    bool[] _hasRipple;

    void Awake()
    {
        _landscape = GetComponent<HexLandscape>();
        _hasRipple = new bool[_ripples.Length];
    }

    void Start()
    {
        if (enablePerlinNoise) Regenerate();
    }

    void Update()
    {
        if (_heights == null) return;
        // Order matters: AnimateWater rewrites every height and colour from the base arrays,
        // clearing last frame's ripple offsets, so the ripples add onto fresh values instead of
        // piling up.
        AnimateWater();
        AnimateRipples();
        _landscape.Refresh();
    }

    [Button]
    public void Regenerate()
    {
        HexIslandGenerator.Generate(
            _landscape.Cols, _landscape.Rows,
            noiseScale, seed, islandFalloff,
            out _baseHeights, out _baseColors);

        float minH = _landscape.MinHeight;
        float maxH = _landscape.MaxHeight;
        // Example: with MinHeight -1.5 and MaxHeight 4, a generated 0.5 becomes -1.5 + 0.5 * 5.5 =
        // 1.25.
        for (int i = 0; i < _baseHeights.Length; i++)
            _baseHeights[i] = minH + _baseHeights[i] * (maxH - minH);

        _heights = (float[])_baseHeights.Clone();
        _colors  = (Color[])_baseColors.Clone();

        _landscape.SetData(_heights, _colors);
    }

    public void Ripple(int col, int row)
    {
        // Place ripple center at the tapped hex's actual world center
        // (consistent with how hexes are rendered), not a re-derived
        // position from col/row.
        var center = _landscape.GetHexCenter(col, row);
        _ripples[_rippleHead] = new RippleData
        {
            Origin = center,
            Time = 0f,
        };
        _hasRipple[_rippleHead] = true;
        // The head wraps from 7 back to 0.
        _rippleHead = (_rippleHead + 1) % _ripples.Length;
    }

    void AnimateWater()
    {
        int cols = _landscape.Cols;
        int rows = _landscape.Rows;
        float t = Time.time;
        float waterLevel = _landscape.MinHeight +
            HexIslandGenerator.WaterLevel * (_landscape.MaxHeight - _landscape.MinHeight);

        for (int r = 0; r < rows; r++)
            for (int c = 0; c < cols; c++)
            {
                int idx = r * cols + c;
                float baseY = _baseHeights[idx];
                if (baseY >= waterLevel)
                {
                    _heights[idx] = baseY;
                    _colors[idx] = _baseColors[idx];
                    continue;
                }

                float phase = c * 0.61f + r * 0.43f;
                float wave = Mathf.Sin(t * waveSpeed + phase) * waveAmplitude;
                _heights[idx] = baseY + wave;

                // Since wave / waveAmplitude runs from -1 to 1, water brightness swings between
                // 0.85 and 1.15 of its base colour.
                float b = 1f + (wave / waveAmplitude) * 0.15f;
                _colors[idx] = _baseColors[idx] * b;
            }
    }

    void AnimateRipples()
    {
        int cols = _landscape.Cols;
        int rows = _landscape.Rows;
        float dt = Time.deltaTime;

        bool any = false;
        for (int i = 0; i < _ripples.Length; i++)
        {
            if (!_hasRipple[i]) continue;
            _ripples[i].Time += dt;
            any = true;
        }
        // Skips the whole grid pass when no slot is active.
        if (!any) return;

        for (int r = 0; r < rows; r++)
            for (int c = 0; c < cols; c++)
            {
                int idx = r * cols + c;
                float addY = 0f;

                Vector2 p = _landscape.GetHexCenter(c, r);

                for (int k = 0; k < _ripples.Length; k++)
                {
                    if (!_hasRipple[k]) continue;

                    float age = _ripples[k].Time;
                    float dist = Vector2.Distance(p, _ripples[k].Origin);
                    float radius = age * rippleSpeed;
                    float wave = dist - radius;

                    // A Gaussian band centred on the expanding ring (wave = 0), multiplied by an
                    // exponential fade with age. With rippleSpeed 8, at age 0.5 the ring sits 4
                    // units from its origin.
                    float envelope = Mathf.Exp(-wave * wave * 4f)
                               * Mathf.Exp(-age * rippleDecay);
                    addY += Mathf.Sin(wave * 6f) * envelope * rippleAmplitude;

                    // With rippleDecay 1.5, a slot is freed after 4 s, when the fade factor is
                    // about e^-6. The check runs inside the hex loop, so hexes visited later in
                    // that frame already skip the slot.
                    if (age > 6f / rippleDecay) _hasRipple[k] = false;
                }

                if (Mathf.Abs(addY) > 0.0001f)
                {
                    // Tints toward white in proportion to the offset: an offset of 0.25 lerps
                    // halfway.
                    _heights[idx] = _heights[idx] + addY;
                    _colors[idx] = Color.Lerp(_colors[idx], Color.white,
                        Mathf.Abs(addY) * 2f);
                }
            }
    }

    struct RippleData
    {
        public Vector2 Origin;
        public float Time;
    }
}
