using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Galaxy map terrain view using a Voronoi-noisy approach.
///
/// Each region has a terrain type that determines its height range, platform size,
/// and noise amplitude. Per-hex elevation comes from three layered signals:
///   1. Region platform — flat zone around the region centre (platformRadius),
///      blending into a noisy falloff at the edges.
///   2. Height noise   — world-space Perlin noise whose amplitude comes from
///      the terrain config's NoiseAmplitude (rough mountains vs flat plains).
///   3. Biome boundary noise — the Voronoi assignment is perturbed by extra
///      noise so borders drift organically instead of following hard grid lines.
///
/// Usage:
///   var landscape = planet.GetComponent&lt;LandscapeRegionView&gt;();
///   landscape.Initialize(mapModel);      // once, computes everything
///   landscape.Repaint(mapModel);          // cheap repaint on colour change
///   landscape.SetHighlight(ids);           // cheap highlight change
/// </summary>
[RequireComponent(typeof(HexLandscape))]
public sealed class LandscapeRegionView : MonoBehaviour
{
    // ── Terrain configs ──────────────────────────────────────────────────────

    /// <summary>Per-terrain-type settings controlling height profile and noise.</summary>
    [Serializable]
    public class TerrainEntry
    {
        public TerrainType Terrain;

        [Tooltip("World-Y range for this terrain. Each region gets a random height from this range.")]
        public Vector2 HeightRange = new Vector2(0.6f, 1f);

        [Tooltip("Flat platform radius (world units) around each region centre. " +
                 "Hexes inside this radius are perfectly flat at the region's assigned height.")]
        public float PlatformRadius = 1f;

        [Tooltip("Perlin noise amplitude added on top of the interpolated height. " +
                 "Higher values = rougher terrain for this biome.")]
        [Range(0f, 2f)]
        public float NoiseAmplitude = 0.15f;

        [Tooltip("Gradient sampled across the GLOBAL height range " +
                 "(impassableOceanHeight → impassableMountainHeight). " +
                 "Include ocean/deep colours at the low end — every terrain's gradient spans the full world height.")]
        public Gradient ColorGradient = new Gradient();

        [Tooltip("Biome border colour: the same gradient sampled at (height + offset). " +
                 "Positive offset → brighter/higher colour on the border. " +
                 "Negative → darker/deeper. Typical range −0.3 … +0.3.")]
        [Range(-1f, 1f)]
        public float BorderGradientOffset = -0.15f;
    }

    // ── Inspector ────────────────────────────────────────────────────────────

    [Header("Terrain")]
    [SerializeField] private TerrainEntry[] terrainConfigs = new TerrainEntry[]
    {
        new TerrainEntry
        {
            Terrain          = TerrainType.Plain,
            HeightRange      = new Vector2(0.5f, 0.9f),
            PlatformRadius   = 1f,
            NoiseAmplitude   = 0.12f,
        },
        new TerrainEntry
        {
            Terrain          = TerrainType.Snow,
            HeightRange      = new Vector2(1.2f, 2f),
            PlatformRadius   = 0.8f,
            NoiseAmplitude   = 0.30f,
        },
        new TerrainEntry
        {
            Terrain          = TerrainType.Desert,
            HeightRange      = new Vector2(0.3f, 0.7f),
            PlatformRadius   = 1.2f,
            NoiseAmplitude   = 0.08f,
        },
    };

    /// <summary>
    /// Upper clamp for every computed hex height, and the top of the heightSteps quantisation
    /// range.
    /// </summary>
    [SerializeField] private float maxHeight = 50f;

    [Header("Height noise (world-space Perlin)")]
    [Tooltip("Spatial frequency of the height noise. Higher = smaller features.")]
    [SerializeField] private float noiseFrequency = 3f;

    [Header("Biome boundaries")]
    [Tooltip("Spatial frequency of the boundary-blurring noise.")]
    [SerializeField] private float biomeBoundaryNoiseFreq = 1.5f;

    [Tooltip("How far (world units) boundaries can shift due to noise. 0 = sharp Voronoi.")]
    [SerializeField] private float biomeBoundaryNoiseMag = 0.6f;

    /// <summary>
    /// Both 0 and 1 leave heights continuous, because quantisation only runs with at least 2
    /// levels.
    /// </summary>
    [Tooltip("Number of discrete height levels. 0 = continuous.")]
    [SerializeField, Min(0)] private int heightSteps = 0;

    [Tooltip("Seed offset applied to the Perlin noise (change to get different terrain shapes).")]
    [SerializeField] private int noiseSeed = 0;

    /// <summary>
    /// Lower clamp for computed heights, and the base of the heightSteps quantisation grid.
    /// </summary>
    [SerializeField] private float minHeight = 0f;

    [Header("Highlight")]
    [SerializeField] private Color highlightColor = Color.white;

    // ── Runtime state ────────────────────────────────────────────────────────

    private HexLandscape       _landscape;
    private int[]              _nearest;       // hex index → region id (clean Voronoi, for faction/owner)
    private int[]              _nearestNoisy;  // hex index → region id (noisy Voronoi, for terrain colour)
    private float[]            _heights;
    private Color[]            _baseColors;
    /// <summary>
    /// Null means nothing is highlighted. An empty collection passed to SetHighlight is stored as
    /// null too.
    /// </summary>
    private HashSet<int>       _highlighted;
    private Dictionary<int, RegionInfo> _regionData;

    private struct RegionInfo
    {
        public Vector2 Center;        // hex-grid XZ
        public float   Height;        // random value from the terrain config's HeightRange
        public float   PlatformRadius;
        public float   NoiseAmplitude;
        public TerrainType Terrain;
        public bool    IsImpassable;
    }

    // ── Lifecycle ────────────────────────────────────────────────────────────

    private void Awake()
    {
        _landscape = GetComponent<HexLandscape>();
    }

    // ── Public API ───────────────────────────────────────────────────────────

    /// <summary>
    /// Full computation: assigns each hex to a region (with noise), computes platform +
    /// height-noise elevation, paints colours, and pushes everything to HexLandscape.
    /// </summary>
    public void Initialize(MapModel map)
    {
        int count = _landscape.Count;
        int cols  = _landscape.Cols;
        int rows  = _landscape.Rows;
        float r   = _landscape.HexRadius;

        // BuildRegionData must run first because FindNearest and ComputeHeight look up every
        // region in _regionData. _baseColors is then allocated at the grid size before PaintColors
        // writes into it.
        BuildRegionData(map);
        ComputeVoronoiAndHeights(map, count, cols, rows, r);
        _baseColors = new Color[count];
        PaintColors(map, cols, rows);
        PushToLandscape();
    }

    /// <summary>
    /// Repaint colours only; the computed heights and region assignment are kept.
    /// </summary>
    public void Repaint(MapModel map)
    {
        // PaintColors reads the Voronoi and height arrays, so a Repaint before any Initialize
        // falls back to the full computation.
        if (_nearest == null) { Initialize(map); return; }
        PaintColors(map, _landscape.Cols, _landscape.Rows);
        PushToLandscape();
    }

    /// <summary>Set or clear the highlighted regions and repaint affected hexes.</summary>
    public void SetHighlight(ICollection<int> regionIds)
    {
        // Before Initialize there are no base colours to restore, so the call is dropped and the
        // highlight set is not remembered.
        if (_baseColors == null) return;
        // The ids are copied into a new set, so later changes to the caller's collection do not
        // affect the outline.
        _highlighted = regionIds != null && regionIds.Count > 0 ? new HashSet<int>(regionIds) : null;
        PushToLandscape();
    }

    // ── Region data ──────────────────────────────────────────────────────────

    private void BuildRegionData(MapModel map)
    {
        _regionData = new Dictionary<int, RegionInfo>(map.Regions.Count);

        foreach (RegionModel region in map.Regions)
        {
            float height          = 0f;
            float platformRadius  = 0f;
            float noiseAmplitude  = 0f;

            // Impassable regions take their profile from the TerrainType.None entry. If no such
            // entry is configured, GetTerrainEntry's built-in defaults apply.
            if (!region.IsImpassable)
            {
                TerrainEntry entry = GetTerrainEntry(region.Terrain);
                // The hash gives each id a fixed fraction in 0..1, so re-initialising reproduces
                // the same heights. For example, id 3 gives ((381 + 31) % 100) / 99 ≈ 0.12. A
                // negative id gives a negative fraction, which Mathf.Lerp clamps to HeightRange.x.
                float h = NormalizedHash(region.Id);
                height         = Mathf.Lerp(entry.HeightRange.x, entry.HeightRange.y, h);
                platformRadius = entry.PlatformRadius;
                noiseAmplitude = entry.NoiseAmplitude;
            }
            else
            {
                // Impassable regions use the TerrainType.None entry.
                TerrainEntry lowEntry  = GetTerrainEntry(TerrainType.None);
                float lowH             = NormalizedHash(region.Id);
                height         = Mathf.Lerp(lowEntry.HeightRange.x, lowEntry.HeightRange.y, lowH);
                platformRadius = lowEntry.PlatformRadius;
                noiseAmplitude = lowEntry.NoiseAmplitude;
            }

            _regionData[region.Id] = new RegionInfo
            {
                Center         = new Vector2(region.X, region.Z),
                Height         = height,
                PlatformRadius = platformRadius,
                NoiseAmplitude = noiseAmplitude,
                Terrain        = region.Terrain,
                IsImpassable   = region.IsImpassable,
            };
        }
    }

    // ── Voronoi + height computation ─────────────────────────────────────────

    private void ComputeVoronoiAndHeights(MapModel map, int count, int cols, int rows, float r)
    {
        _nearest      = new int[count];
        _nearestNoisy = new int[count];
        _heights      = new float[count];

        // Shifts the Perlin sampling window per seed. For example, seed 2 gives offsets 34.6 and
        // 23.4.
        float offsetX = noiseSeed * 17.3f;
        float offsetZ = noiseSeed * 11.7f;

        for (int i = 0; i < count; i++)
        {
            // Hex arrays are row-major: i = row * cols + col. For example, with cols 10, i 23 is
            // col 3, row 2.
            int col = i % cols;
            int row = i / cols;
            Vector2 hexCenter = HexGrid.HexCenter(col, row, r, cols, rows);
            float cx = hexCenter.x;
            float cz = hexCenter.y;

            // Clean Voronoi — faction ownership, border colouring, elevation.
            _nearest[i] = FindNearest(cx, cz, map, noisy: false);

            // Noisy Voronoi — biome/terrain type so borders drift organically.
            _nearestNoisy[i] = FindNearest(cx, cz, map, noisy: true);

            // Elevation follows the clean owner, so platform radius and noise amplitude match
            // ownership rather than the drifted biome colour.
            _heights[i] = ComputeHeight(cx, cz, _nearest[i], offsetX, offsetZ);
        }

        if (heightSteps >= 2)
        {
            // The levels span minHeight..maxHeight, not the heights that actually occur. For
            // example, min 0, max 50 and 6 steps give a step of 10, so a height of 23 snaps to 20.
            float step = (maxHeight - minHeight) / (heightSteps - 1f);
            for (int i = 0; i < count; i++)
                _heights[i] = Mathf.Round((_heights[i] - minHeight) / step) * step + minHeight;
        }
    }

    /// <summary>
    /// Nearest-region Voronoi. When <paramref name="noisy"/> is true, boundary noise is
    /// added so biome borders drift. When false, the clean geometric boundary is used.
    /// </summary>
    private int FindNearest(float hx, float hz, MapModel map, bool noisy)
    {
        // With no regions this returns 0. On ties the earlier region in map order wins, because
        // the comparison is strict.
        int best       = 0;
        float bestDist = float.MaxValue;

        foreach (RegionModel region in map.Regions)
        {
            // Every region in the map must already be in _regionData; otherwise the indexer
            // throws.
            RegionInfo info = _regionData[region.Id];
            float dx = hx - info.Center.x;
            float dz = hz - info.Center.y;
            float dist = Mathf.Sqrt(dx * dx + dz * dz);

            if (noisy)
            {
                // Per-region offsets give each region its own noise field, so the two sides of a
                // border are perturbed differently. A distance can grow by at most about
                // biomeBoundaryNoiseMag.
                dist += Mathf.PerlinNoise(
                    hx * biomeBoundaryNoiseFreq + region.Id * 13.7f,
                    hz * biomeBoundaryNoiseFreq + region.Id * 11.3f
                ) * biomeBoundaryNoiseMag;
            }

            if (dist < bestDist)
            {
                bestDist = dist;
                best     = region.Id;
            }
        }

        return best;
    }

    /// <summary>
    /// Compute the final elevation for a hex by blending the nearest regions
    /// (inverse-distance weighted). This creates smooth transitions between
    /// adjacent terrain types instead of hard step edges.
    /// </summary>
    private float ComputeHeight(float hx, float hz, int nearestId,
                               float ox, float oz)
    {
        RegionInfo nearestInfo = _regionData[nearestId];
        Vector2    pos         = new Vector2(hx, hz);
        TerrainEntry ocean      = GetTerrainEntry(TerrainType.None);

        // Platform: hex sits inside this region's flat zone → no blending needed.
        if (Vector2.Distance(pos, nearestInfo.Center) < nearestInfo.PlatformRadius)
            return Mathf.Clamp(nearestInfo.Height, minHeight, maxHeight);

        // Collect N nearest regions and compute IDW-weighted height.
        const int N = 3;
        // Holds up to three (effective distance, height) pairs sorted by ascending distance. The
        // field named weight stores that distance, not the IDW weight.
        Span<(float weight, float height)> neighbours = stackalloc (float, float)[N];
        int count  = 0;
        float oceanDist = float.MaxValue;
        float oceanH    = ocean.HeightRange.x;

        foreach (KeyValuePair<int, RegionInfo> kv in _regionData)
        {
            RegionInfo info = kv.Value;
            float dist      = Vector2.Distance(pos, info.Center);
            // Distance is measured from the platform edge and floored at 0.001, so the
            // inverse-square weight stays finite. A hex inside another region's platform gives
            // that region a very large weight.
            float effective = Mathf.Max(0.001f, dist - info.PlatformRadius);

            // Sorted insert, keep the N nearest.
            if (count < N)
            {
                neighbours[count++] = (effective, info.Height);
                for (int i = count - 1; i > 0 && neighbours[i].weight < neighbours[i-1].weight; i--)
                    (neighbours[i], neighbours[i-1]) = (neighbours[i-1], neighbours[i]);
            }
            else if (effective < neighbours[N-1].weight)
            {
                // Overwrites the current farthest entry, then bubbles it up at most two slots.
                // This unrolled form keeps the order only while N is 3.
                neighbours[N-1] = (effective, info.Height);
                if (neighbours[N-1].weight < neighbours[N-2].weight)
                {
                    (neighbours[N-1], neighbours[N-2]) = (neighbours[N-2], neighbours[N-1]);
                    if (neighbours[N-2].weight < neighbours[N-3].weight)
                        (neighbours[N-2], neighbours[N-3]) = (neighbours[N-3], neighbours[N-2]);
                }
            }
        }

        float sumWeight = 0f, sumHeight = 0f;
        for (int i = 0; i < count; i++)
        {
            // Inverse-square weighting: effective distances 1 and 2 give weights 1 and 0.25, so
            // the nearer height counts four times as much.
            float w = 1f / (neighbours[i].weight * neighbours[i].weight);
            sumWeight += w;
            sumHeight += w * neighbours[i].height;
        }

        if (oceanDist < float.MaxValue)
        {
            float w = 1f / (oceanDist * oceanDist);
            sumWeight += w;
            sumHeight += w * oceanH;
        }

        // Falls back to the nearest region's own height if nothing was gathered.
        float height = sumWeight > 0f ? sumHeight / sumWeight : nearestInfo.Height;

        // Add terrain-type noise amplitude on top.
        if (nearestInfo.NoiseAmplitude > 0f)
        {
            float n = Mathf.PerlinNoise(
                hx * noiseFrequency + ox,
                hz * noiseFrequency + oz
            );
            // Maps Perlin's 0..1 onto −1..1, so noise can lower as well as raise the height. For
            // example, n 0.75 with amplitude 0.12 adds 0.06.
            height += (n - 0.5f) * 2f * nearestInfo.NoiseAmplitude;
        }

        // The clamp comes after the noise, so noise cannot push a hex outside
        // minHeight..maxHeight.
        return Mathf.Clamp(height, minHeight, maxHeight);
    }

    // ── Colouring ────────────────────────────────────────────────────────────

    private void PaintColors(MapModel map, int cols, int rows)
    {
        int       count       = _landscape.Count;
        float     minTerrainH = _landscape.MinHeight;
        float     maxTerrainH = _landscape.MaxHeight;
        // Normalises against the landscape's own height span, floored at 0.001 so a flat map does
        // not divide by zero.
        float     heightRange = Mathf.Max(0.001f, maxTerrainH - minTerrainH);
        TerrainEntry impassableEntry = GetTerrainEntry(TerrainType.None);

        for (int i = 0; i < count; i++)
        {
            int col         = i % cols;
            int row         = i / cols;
            int cleanId     = _nearest[i];        // for faction / border logic
            int noisyId     = _nearestNoisy[i];   // for terrain colour (includes noise)
            // Both lookups are dereferenced without null checks, so every id stored in the Voronoi
            // arrays must resolve to a region.
            RegionModel cleanRegion = map.GetRegion(cleanId);
            RegionModel noisyRegion = map.GetRegion(noisyId);
            float       h01         = Mathf.Clamp01((_heights[i] - minTerrainH) / heightRange);

            // Impassable hexes skip the border pass, so they never receive faction or biome border
            // colours.
            if (noisyRegion.IsImpassable)
            {
                _baseColors[i] = impassableEntry.ColorGradient.Evaluate(h01);
                continue;
            }

            TerrainEntry entry = GetTerrainEntry(noisyRegion.Terrain);
            _baseColors[i] = entry.ColorGradient.Evaluate(h01);

            // Check grid neighbours for borders.
            // Faction border uses clean Voronoi; biome border uses noisy Voronoi.
            bool factionBorder = false;
            bool terrainBorder = false;

            foreach ((var neighbourCol, var neighbourRow) in HexGrid.Neighbours(col, row, cols, rows))
            {
                var neighbourIndex = neighbourRow * cols + neighbourCol;

                // Biome border: noisy region ID differs.
                if (_nearestNoisy[neighbourIndex] != noisyId)
                    terrainBorder = true;

                // Faction border: clean faction ownership differs.
                RegionModel neighbourRegion = map.GetRegion(_nearest[neighbourIndex]);
                // Regions with a negative FactionId never draw a faction border. Hexes facing an
                // impassable neighbour do not get one from that neighbour either.
                if (cleanRegion.FactionId >= 0
                    && cleanRegion.FactionId != neighbourRegion.FactionId
                    && !neighbourRegion.IsImpassable)
                {
                    factionBorder = true;
                }

                // Both flags are final once set, so the remaining neighbours cannot change the
                // result.
                if (factionBorder && terrainBorder) break;
            }

            if (factionBorder && cleanRegion.FactionId >= 0)
            {
                // A faction border takes precedence over a biome border. If the faction lookup
                // yields null, the biome border colour is used instead.
                _baseColors[i] = map.GetFaction(cleanRegion.FactionId)?.Color
                    ?? entry.ColorGradient.Evaluate(Mathf.Clamp01(h01 + entry.BorderGradientOffset));
                continue;
            }

            // Biome border colour: the terrain's gradient sampled at (h01 + offset),
            // giving a brighter (+) or deeper (−) colour on the border hex.
            if (terrainBorder)
                _baseColors[i] = entry.ColorGradient.Evaluate(Mathf.Clamp01(h01 + entry.BorderGradientOffset));
        }
    }

    // ── Push to Landscape ────────────────────────────────────────────────────

    private void PushToLandscape()
    {
        int count = _landscape.Count;
        int cols  = _landscape.Cols;
        int rows  = _landscape.Rows;

        // On the first push, or after a grid-size change, fresh arrays go through SetData. The
        // clone keeps later highlight writes into the landscape's colours from touching
        // _baseColors. On this path the highlight is not applied until the next push.
        if (_landscape.Colors == null || _landscape.Colors.Length != count)
        {
            _landscape.SetData(_heights, (Color[])_baseColors.Clone());
            return;
        }

        for (int i = 0; i < count; i++)
        {
            // Only hexes of highlighted regions that touch a non-highlighted neighbour get
            // highlightColor, which draws an outline rather than filling the region.
            bool isHighlightBorder = _highlighted != null
                && _highlighted.Contains(_nearest[i])
                && IsHighlightBorder(i, cols, rows);

            _landscape.Colors[i] = isHighlightBorder ? highlightColor : _baseColors[i];
        }

        // Heights are copied into the existing array only when its size matches the grid.
        if (_landscape.Heights != null && _landscape.Heights.Length == count)
            Array.Copy(_heights, _landscape.Heights, count);

        _landscape.Refresh();
    }

    /// <summary>Returns true if any neighbour is NOT highlighted (i.e. this hex sits on the outline).</summary>
    private bool IsHighlightBorder(int i, int cols, int rows)
    {
        int col = i % cols;
        int row = i / cols;

        foreach ((var neighbourCol, var neighbourRow) in HexGrid.Neighbours(col, row, cols, rows))
        {
            var neighbourIndex = neighbourRow * cols + neighbourCol;
            if (_highlighted == null || !_highlighted.Contains(_nearest[neighbourIndex]))
                return true;
        }

        return false;
    }

    // ── Colour helpers ───────────────────────────────────────────────────────

    private TerrainEntry GetTerrainEntry(TerrainType terrain)
    {
        // The first entry with a matching Terrain wins; later duplicates are ignored.
        foreach (TerrainEntry e in terrainConfigs)
        {
            if (e.Terrain == terrain) return e;
        }
        // Fallback — hardcoded defaults
        return new TerrainEntry
        {
            HeightRange      = new Vector2(0.6f, 0.9f),
            PlatformRadius   = 1f,
            ColorGradient    = new Gradient(),
        };
    }

    // Same id always maps to the same value.
    private static float NormalizedHash(int id) => ((id * 127 + 31) % 100) / 99f;
}
