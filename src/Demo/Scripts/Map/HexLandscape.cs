using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Hexagonal terrain renderer. Noise and wave effects are written into
/// separate CPU buffers (HeightEffectBuffers, ColorEffectBuffers) and
/// summed with the base data at flush time.  When enabled effects are
/// registered, LateUpdate() calls Refresh() and Draw() each frame, so
/// effects applied between frames (e.g. ripple bursts) are drawn immediately.
/// When no effects are active, Update() calls Draw() only — zero CPU compute.
/// </summary>
public sealed class HexLandscape : MonoBehaviour
{
    [Header("Grid shape")]
    [SerializeField] private int cols     = 31;
    [SerializeField] private int rows     = 27;
    [SerializeField] private float hexRadius = 0.5f;

    [Header("Column")]
    [Tooltip("Fixed world-space height of every column. Columns slide up/down (Y position) rather than stretching, so the bevel and proportions stay constant.")]
    [SerializeField] private float columnHeight = 5f;

    [Header("Top bevel")]
    [Tooltip("How far inward (world units) the top cap edge is from the column rim. 0 = no bevel.")]
    [Range(0f, 0.49f)]
    [SerializeField] private float bevelInset = 0.04f;
    [Tooltip("World-space height of the bevel face. 0 = no bevel.")]
    [Range(0f, 2f)]
    [SerializeField] private float bevelHeight = 0.15f;

    [Header("Height range")]
    [Tooltip("Minimum world Y of the column TOP (lowest visible surface).")]
    [SerializeField] private float minHeight = -1.5f;
    [Tooltip("Maximum world Y of the column TOP (highest visible surface).")]
    [SerializeField] private float maxHeight = 4f;

    [SerializeField] private Material material;

    public float[]   Heights;
    public Color[]   Colors;

    public event Action OnDataReady;

    private const float HexSqrt3 = 1.7320508f;
    /// <summary>
    /// Graphics.DrawMeshInstanced takes at most 1023 instances per call, so the grid is split into
    /// batches of this size.
    /// </summary>
    private const int   BatchMax = 1023;
    private Mesh        _mesh;
    private MaterialPropertyBlock _propBlock;
    private Vector3[]   _positions;
    private Matrix4x4[] _matrices;
    private Vector4[]   _colorVecs;
    private Matrix4x4[][] _batchMat;
    private Vector4[][]   _batchCol;
    private int         _batchCount;
    private float       _offsetX;
    private float       _offsetZ;

    // ---------- Effect buffer registry ----------

    readonly List<float[]> _heightEffectBuffers = new List<float[]>();
    readonly List<Color[]> _colorEffectBuffers = new List<Color[]>();

    /// <summary>Register a per-column height offset buffer.
    /// SetData()/Refresh() will sum the base Heights with all registered
    /// offset buffers.  Call UnregisterHeightEffect() to stop.</summary>
    public void RegisterHeightEffect(float[] buffer)
    {
        // Null is ignored, and a buffer already registered is not added again, so it is never
        // summed twice.
        if (buffer != null && !_heightEffectBuffers.Contains(buffer))
            _heightEffectBuffers.Add(buffer);
    }

    public void UnregisterHeightEffect(float[] buffer)
    {
        _heightEffectBuffers.Remove(buffer);
    }

    /// <summary>Register a per-column color offset buffer.
    /// SetData()/Refresh() will add the base Colors with all registered
    /// offset buffers.  Call UnregisterColorEffect() to stop.</summary>
    public void RegisterColorEffect(Color[] buffer)
    {
        if (buffer != null && !_colorEffectBuffers.Contains(buffer))
            _colorEffectBuffers.Add(buffer);
    }

    public void UnregisterColorEffect(Color[] buffer)
    {
        _colorEffectBuffers.Remove(buffer);
    }

    /// <summary>
    /// This decides which of Update or LateUpdate draws, so a frame never draws twice.
    /// </summary>
    bool HasEffects => _heightEffectBuffers.Count > 0 || _colorEffectBuffers.Count > 0;

    public int   Cols      => cols;
    public int   Rows      => rows;
    public int   Count     => cols * rows;
    public float HexRadius => hexRadius;
    public float MinHeight => minHeight;
    public float MaxHeight => maxHeight;

    public Vector2 GetHexCenter(int col, int row)
        => HexGrid.HexCenter(col, row, hexRadius, cols, rows);

    public (int col, int row) WorldToHex(float x, float z)
        => HexGrid.WorldToHex(x, z, hexRadius, cols, rows);

    public float GetWorldHeight(int col, int row)
    {
        // Out-of-range cells and a grid with no data read as 0. The value is the base height only,
        // without effect offsets or clamping.
        if (Heights == null || col < 0 || col >= cols || row < 0 || row >= rows)
            return 0f;
        // The buffers are row-major, so index = row * cols + col, the same layout Refresh and the
        // effect buffers use.
        return Heights[row * cols + col];
    }

    public float GetWorldHeightAt(float worldX, float worldZ)
    {
        var (col, row) = WorldToHex(worldX, worldZ);
        return GetWorldHeight(col, row);
    }

    void Awake()
    {
        // The mesh and positions are built once from the serialized fields. Editing radius, column
        // height, bevel or grid size later does not rebuild them.
        _mesh     = BuildHexMesh();
        _propBlock = new MaterialPropertyBlock();
        BuildPositions();
    }

    public void SetData(float[] heights, Color[] colors)
    {
        // The caller's arrays are kept by reference, so later edits show up on the next Refresh.
        // Both must hold at least Count entries.
        Heights = heights;
        Colors  = colors;

        int n = Count;
        _matrices  = new Matrix4x4[n];
        _colorVecs = new Vector4[n];

        // For example, the default 31 × 27 = 837 cells need 1 batch. 2000 cells would need 2
        // batches of 1023 and 977.
        _batchCount = Mathf.CeilToInt((float)n / BatchMax);
        _batchMat   = new Matrix4x4[_batchCount][];
        _batchCol   = new Vector4[_batchCount][];
        for (int b = 0; b < _batchCount; b++)
        {
            int start = b * BatchMax;
            int size  = Mathf.Min(BatchMax, n - start);
            _batchMat[b] = new Matrix4x4[size];
            _batchCol[b] = new Vector4[size];
        }

        Refresh();
        OnDataReady?.Invoke();
    }

    /// <summary>Re-read Heights and Colors, sum all registered effect
    /// buffers (noise, waves …), and push data to the GPU.
    /// Call after editing either buffer. No-op before SetData().</summary>
    public void Refresh()
    {
        // _matrices is allocated only in SetData, so before it there is nothing to fill.
        if (_matrices == null) return;
        int n        = Count;
        int hCount   = _heightEffectBuffers.Count;
        int cCount   = _colorEffectBuffers.Count;
        for (int i = 0; i < n; i++)
        {
            float h = Heights[i];
            for (int e = 0; e < hCount; e++)
                h += _heightEffectBuffers[e][i];
            // The clamp applies to the sum, so effects can never push a top outside the min/max
            // range.
            float clamped = Mathf.Clamp(h, minHeight, maxHeight);
            _matrices[i] = Matrix4x4.TRS(
                new Vector3(_positions[i].x, clamped - columnHeight, _positions[i].z),
                Quaternion.identity, Vector3.one);

            Color c = Colors[i];
            for (int e = 0; e < cCount; e++)
                c += _colorEffectBuffers[e][i];
            _colorVecs[i] = c;
        }
        // Draw reads only these per-batch copies, so changes to the data reach the screen only
        // after Refresh.
        for (int b = 0; b < _batchCount; b++)
        {
            int startIdx = b * BatchMax;
            int size = _batchMat[b].Length;
            Array.Copy(_matrices, startIdx, _batchMat[b], 0, size);
            Array.Copy(_colorVecs, startIdx, _batchCol[b], 0, size);
        }
    }

    void Update()
    {
        // Without effects nothing needs recomputing; just draw the
        // current data. With effects, LateUpdate refreshes and draws.
        if (!HasEffects) Draw();
    }

    // Recompute data and draw AFTER all Update() work runs, i.e. right
    // before rendering. Effects may have called Refresh() earlier (e.g.
    // ripple burst spawned in Update); using LateUpdate guarantees we
    // don't upload stale matrices to the GPU 1 frame late.
    void LateUpdate()
    {
        if (!HasEffects) return;
        Refresh();
        Draw();
    }

    void Draw()
    {
        if (_batchMat == null || material == null) return;
        for (int b = 0; b < _batchCount; b++)
        {
            _propBlock.SetVectorArray("_Color", _batchCol[b]);
            Graphics.DrawMeshInstanced(
                _mesh, 0, material, _batchMat[b], _batchMat[b].Length,
                _propBlock);
        }
    }

    private void BuildPositions()
    {
        // Spacing is √3·r between columns and 1.5·r between rows. For r = 0.5 that is about 0.866
        // and 0.75.
        float w = hexRadius * HexSqrt3;
        float h = hexRadius * 1.5f;
        _offsetX = (cols - 1) * w * 0.5f;
        _offsetZ = (rows - 1) * h * 0.5f;

        _positions = new Vector3[Count];
        for (int r = 0; r < rows; r++)
            for (int c = 0; c < cols; c++)
            {
                Vector2 center = HexGrid.HexCenter(c, r, hexRadius, cols, rows);
                _positions[r * cols + c] =
                    new Vector3(center.x, 0f, center.y);
            }
    }

    private Mesh BuildHexMesh()
    {
        var g = new MeshGenerator("HexPrism");
        float r  = hexRadius;
        float bt = columnHeight;
        // Values below 0.001 count as no bevel, so near-zero bevel faces are never emitted.
        bool hasBevel = bevelInset > 0.001f && bevelHeight > 0.001f;
        // The inner ring never shrinks below 5% of the radius, so the top cap cannot collapse. For
        // r = 0.5 and inset 0.04 it is 0.46.
        float inner = Mathf.Max(r * 0.05f, r - bevelInset);
        // The bevel can never dip below the column base at Y = 0.
        float innerY = Mathf.Max(0f, bt - bevelHeight);

        var topOut = new Vector3[7];
        var topIn = new Vector3[7];
        var bot = new Vector3[7];
        // There are seven entries because index 6 repeats index 0 at 2π, which closes the ring for
        // the [i + 1] lookups.
        for (int i = 0; i <= 6; i++)
        {
            float angle = (Mathf.PI / 3f) * i;
            float sin = Mathf.Sin(angle), cos = Mathf.Cos(angle);
            topOut[i] = new Vector3(sin * r, hasBevel ? innerY : bt, cos * r);
            topIn[i]  = new Vector3(sin * inner, bt, cos * inner);
            bot[i] = new Vector3(sin * r, 0, cos * r);
        }

        var topCenter = new Vector3(0f, bt, 0f);

        // Top cap: inner ring at full height top, outer ring at lowered Y.
        for (int i = 0; i < 6; i++)
            g.AddTriangle(topCenter, topIn[i], topIn[i + 1],
                          Vector3.up, Vector3.up, Vector3.up);

        // Side walls: six quads — outer edge (bottom) + bevel face (above)
        // OR just full-height rectangle when bevel is disabled.
        for (int i = 0; i < 6; i++)
        {
            // The wall normal points at the middle of the edge, halfway between its two corners.
            float mid = (Mathf.PI / 3f) * (i + 0.5f);
            var faceN = new Vector3(Mathf.Sin(mid), 0, Mathf.Cos(mid));
            if (hasBevel)
            {
                // Bevel face spans topOut[i..i+1] ↔ topIn[i..i+1] (inner vs
                // outer ring, different Y). Single outward normal is a wrong
                // average of a tilted + vertical face, producing visible
                // lighting seams at every grid segment under specular
                // highlights. Use a per-vertex face normal matching the
                // surface tilt: at top inner vertex the bevel faces up-out;
                // at bottom outer, ≈ straight out. Direction derived from
                // (hor=bevelHeight, ver=bevelInset).
                float len = Mathf.Sqrt(bevelInset * bevelInset +
                                       bevelHeight * bevelHeight);
                // For inset 0.04 and height 0.15, len ≈ 0.155, hor ≈ 0.966 and ver ≈ 0.258. The
                // result is mostly outward, tilted up.
                float hor = bevelHeight / len;
                float ver = bevelInset  / len;
                Vector3 bevelN = faceN * hor + Vector3.up * ver;
                Vector3 outerTopN = (bevelN + Vector3.up * 0.5f).normalized;
                Vector3 outerBotN = (bevelN + faceN * 0.5f).normalized;
                g.AddQuad(topIn[i + 1], topIn[i], topOut[i], topOut[i + 1],
                          outerTopN, outerTopN, outerBotN, outerBotN);
            }
            // The vertical wall is always added. Without a bevel, topOut sits at full height, so
            // this one quad covers the whole side.
            g.AddQuad(topOut[i + 1], topOut[i], bot[i], bot[i + 1], faceN);
        }

        return g.Generate(flipNormals: false, weldNormals: false);
    }

    private void OnDrawGizmos()
    {
        float w = hexRadius * HexSqrt3;
        float h = hexRadius * 1.5f;
        float margin = hexRadius * HexSqrt3 * 0.5f;  // half hex width beyond grid
        float left   = -(cols - 1) * w * 0.5f - margin;
        // Only the right edge gets an extra half hex width.
        float right  =  (cols - 1) * w * 0.5f + margin + (w * 0.5f);
        float bottom = -(rows - 1) * h * 0.5f - hexRadius;
        float top    =  (rows - 1) * h * 0.5f + hexRadius;
        Vector3 o = transform.position;

        Gizmos.color = new Color(0.3f, 0.6f, 1f, 0.5f);
        float yMin   = o.y + (minHeight);
        float yMax   = o.y + (maxHeight);
        // This is the base of a column whose top is at minHeight, the lowest any column bottom can
        // reach.
        float yBottom = o.y + (minHeight) - columnHeight;
        DrawRect(o, left, right, bottom, top, yBottom);
        DrawRect(o, left, right, bottom, top, yMin);

        Gizmos.color = new Color(0.3f, 1f, 0.5f, 0.4f);
        DrawRect(o, left, right, bottom, top, yMax);

        Gizmos.color = new Color(1f, 1f, 1f, 0.5f);
        Gizmos.DrawLine(
            new Vector3(o.x + left,  yMin, o.z + bottom),
            new Vector3(o.x + left,  yMax, o.z + bottom));
        Gizmos.DrawLine(
            new Vector3(o.x + right, yMin, o.z + bottom),
            new Vector3(o.x + right, yMax, o.z + bottom));
        Gizmos.DrawLine(
            new Vector3(o.x + left,  yMin, o.z + top),
            new Vector3(o.x + left,  yMax, o.z + top));
        Gizmos.DrawLine(
            new Vector3(o.x + right, yMin, o.z + top),
            new Vector3(o.x + right, yMax, o.z + top));

        // The Y = 0 plane is drawn only when the height range spans zero.
        if (minHeight < 0 && maxHeight > 0)
        {
            Gizmos.color = new Color(0.1f, 0.4f, 0.9f, 0.25f);
            DrawRect(o, left, right, bottom, top, o.y);
        }
    }

    private static void DrawRect(Vector3 origin,
                                  float l, float r, float b, float f,
                                  float y)
    {
        var a = new Vector3(origin.x + l, y, origin.z + b);
        var bb = new Vector3(origin.x + r, y, origin.z + b);
        var cc = new Vector3(origin.x + l, y, origin.z + f);
        var d = new Vector3(origin.x + r, y, origin.z + f);
        Gizmos.DrawLine(a, bb);
        Gizmos.DrawLine(bb, d);
        Gizmos.DrawLine(d, cc);
        Gizmos.DrawLine(cc, a);
    }
}
