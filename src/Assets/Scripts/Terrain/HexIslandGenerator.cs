/*
 * Builds a height value and a colour for every cell of a cols × rows grid, both stored row-major.
 * Heights mix four Perlin octaves shifted by a seed-derived offset and are multiplied by a radial
 * falloff so land sinks toward the edges, then clamped to 0–1. Each height's colour is blended
 * between the two biome bands it falls between.
 */
using UnityEngine;

public static class HexIslandGenerator
{
    // Height thresholds and their colours, ordered low → high.
    // WaterLevel is the threshold separating ocean from land.
    public const float WaterLevel = 0.33f;

    /// <summary>
    /// Thresholds must stay ascending, because GetBiomeColor takes the first band whose threshold
    /// is at or above the height.
    /// </summary>
    private static readonly (float threshold, Color color)[] Biomes =
    {
        (0.22f, new Color(0.05f, 0.10f, 0.45f)), // deep ocean
        (WaterLevel, new Color(0.10f, 0.28f, 0.70f)), // shallow water
        (0.38f, new Color(0.76f, 0.72f, 0.48f)), // sand / beach
        (0.52f, new Color(0.30f, 0.65f, 0.22f)), // grassland
        (0.65f, new Color(0.18f, 0.48f, 0.12f)), // forest / hills
        (0.80f, new Color(0.52f, 0.50f, 0.48f)), // rock
        (1.00f, new Color(0.90f, 0.93f, 1.00f)), // snow
    };

    public static void Generate(
        int cols, int rows,
        float      noiseScale,
        int        seed,
        float      islandFalloff,
        out float[] heights,
        out Color[] colors)
    {
        int count = cols * rows;
        heights   = new float[count];
        colors    = new Color[count];

        // Seed-derived noise offset so each seed produces a different island
        float ox = (seed * 127 % 1000) * 0.01f;
        float oy = (seed * 311 % 1000) * 0.01f;

        // maxDist is half the shorter side, so distance 1 reaches the edge along that axis, and
        // corners exceed 1.
        float cx = (cols - 1) * 0.5f;
        float cy = (rows - 1) * 0.5f;
        float maxDist = Mathf.Min(cx, cy);

        for (int row = 0; row < rows; row++)
        {
            for (int col = 0; col < cols; col++)
            {
                int i = row * cols + col;

                // Multi-octave Perlin for natural-looking terrain
                float nx = (col / (float)(cols - 1)) * noiseScale + ox;
                float ny = (row / (float)(rows - 1)) * noiseScale + oy;
                // The octave weights sum to 1.00, keeping the total near a single octave's 0–1
                // range; Clamp01 below trims any overshoot.
                float noise =
                    Mathf.PerlinNoise(nx,        ny)        * 0.55f
                  + Mathf.PerlinNoise(nx * 2.1f, ny * 2.1f) * 0.28f
                  + Mathf.PerlinNoise(nx * 4.3f, ny * 4.3f) * 0.12f
                  + Mathf.PerlinNoise(nx * 8.7f, ny * 8.7f) * 0.05f;

                // Radial falloff: lowers heights toward the map edges
                float dx   = (col - cx) / maxDist;
                float dy   = (row - cy) / maxDist;
                float dist = Mathf.Sqrt(dx * dx + dy * dy);
                // Distance 0 gives fall 1, and distance ≥ 1 gives fall 0, so corners become height
                // 0. At distance 0.5 with islandFalloff 2, SmoothStep is 0.5, squared 0.25, so
                // fall is 0.75; a larger exponent keeps land further out.
                float fall = 1f - Mathf.Pow(Mathf.SmoothStep(0f, 1f, dist), islandFalloff);

                float h        = Mathf.Clamp01(noise * fall);
                heights[i]     = h;
                colors[i]      = GetBiomeColor(h);
            }
        }
    }

    /// <summary>
    /// Blends from the previous band's colour toward the matching band's colour. For example, h
    /// 0.45 lies halfway through (0.38, 0.52], giving t 0.5, an even mix of sand and grassland.
    /// Heights at or below 0.22 get the flat deep-ocean colour, and the final return covers heights
    /// above the last threshold.
    /// </summary>
    private static Color GetBiomeColor(float h)
    {
        for (int b = 0; b < Biomes.Length; b++)
        {
            if (h <= Biomes[b].threshold)
            {
                if (b == 0) return Biomes[0].color;
                float from = Biomes[b - 1].threshold;
                float to   = Biomes[b].threshold;
                float t    = Mathf.InverseLerp(from, to, h);
                return Color.Lerp(Biomes[b - 1].color, Biomes[b].color, t);
            }
        }
        return Biomes[Biomes.Length - 1].color;
    }
}
