/*
 * Builds a random MapModel from a GeneratorConfig, using fixed defaults when the config is null.
 * It lays out a grid of regions, optionally ringed by impassable border regions and, in hex mode,
 * with two opposite corners cut away. It then turns random regions into inland seas, links nearby
 * regions, and links any isolated region to its nearest one. Finally it creates the factions,
 * places one start region per faction at the map edge, and gives owned regions their starting
 * building and armies. All draws come from one seeded generator, so a given seed and config
 * reproduce the same layout.
 */
using System.Collections.Generic;
using Configurations.Model;
using Configurations.Scriptable;
using UnityEngine;

public static class LevelGenerator
{
    private static float NextJitter(System.Random rng, float jitter) =>
        (float)(rng.NextDouble() * 2 - 1) * jitter;

    public static MapModel Generate(GeneratorConfig config, FactionConfig[] visuals = null, bool[] isAI = null,
        int? seedOverride = null)
    {
        // Seed priority is the explicit override, then the config Seed, then 42; negative seeds
        // become 0.
        int seed = seedOverride ?? (config != null ? config.Seed : 42);
        if (seed < 0)
            seed = 0;

        var rng = new System.Random(seed);
        var map = new MapModel();

        int cols = config != null ? config.Cols : 6;
        int rows = config != null ? config.Rows : 4;
        // Half the column count sets how deep the hex corner cuts reach; 6 columns give a halfW of
        // 3.
        int halfW = cols / 2;
        float cellSpacing = config != null ? config.CellSpacing : 3f;
        float jitter = config != null ? config.Jitter : 0.7f;
        float neighborRadius = config != null ? config.NeighborRadius : 4.5f;
        bool addBorderRegions = config != null ? config.AddBorderRegions : true;
        var mode = config != null ? config.Mode : GridMode.Hex;

        // These values are subtracted from each position so the grid is centred on the world
        // origin; 6 columns at spacing 3 give an X centre of 7.5.
        float gridCenterX = (cols - 1) * cellSpacing * 0.5f;
        float gridCenterZ = (rows - 1) * cellSpacing * 0.5f;

        // With border regions the loops run one cell past each edge, e.g. i from -1 to 6 for 6
        // columns, which gives 8 columns in total.
        int iStart = addBorderRegions ? -1 : 0;
        int jStart = addBorderRegions ? -1 : 0;
        int iEnd = addBorderRegions ? cols : cols - 1;
        int jEnd = addBorderRegions ? rows : rows - 1;

        int regionId = 0;
        for (int j = jStart; j <= jEnd; j++)
        {
            for (int i = iStart; i <= iEnd; i++)
            {
                bool isInBounds;
                if (mode == GridMode.Hex)
                {
                    bool isMainlandBounds = i >= 0 && i < cols && j >= 0 && j < rows;
                    bool isCut = IsHexCut(i, j, cols, rows, halfW);
                    isInBounds = isMainlandBounds && !isCut;

                    // Cells outside the mainland or inside a cut corner are kept as impassable
                    // border unless a corner cut one cell smaller also removes them. With 6
                    // columns (halfW 3), cell (1,1) has a sum of 2: the cut of 3 removes it but
                    // the cut of 2 does not, so it stays as border. Cell (0,1) has a sum of 1 and
                    // is dropped.
                    if (!isInBounds && addBorderRegions)
                    {
                        int inlandHalfW = Mathf.Max(0, halfW - 1);
                        if (IsHexCut(i, j, cols, rows, inlandHalfW))
                        {
                            continue;
                        }
                    }
                    else if (!isInBounds)
                    {
                        continue;
                    }
                }
                else
                {
                    isInBounds = i >= 0 && i < cols && j >= 0 && j < rows;
                }

                // Hex mode shifts each row by half a cell per row away from the middle row; with 4
                // rows at spacing 3, row 0 shifts by -2.25 and row 3 by +2.25.
                float hexOffsetX = mode == GridMode.Hex ? (j - (rows - 1) * 0.5f) * 0.5f * cellSpacing : 0f;
                // Jitter and terrain are drawn only for in-bounds cells, so every later random
                // draw depends on the grid layout.
                float jx = isInBounds ? NextJitter(rng, jitter) : 0f;
                float jz = isInBounds ? NextJitter(rng, jitter) : 0f;
                TerrainType terrain = isInBounds
                    ? (TerrainType)rng.Next(0, 3)
                    : TerrainType.Plain;

                // Id equals the region's index in Regions, which MapModel.GetRegion and the
                // regions[bestId] lookups rely on. Because the initializer increments regionId
                // before Name is set, region 0 is named "Region 1".
                map.Regions.Add(new RegionModel
                {
                    Id = regionId++,
                    Name = $"Region {regionId}",
                    X = i * cellSpacing + hexOffsetX + jx - gridCenterX,
                    Z = j * cellSpacing + jz - gridCenterZ,
                    Terrain = terrain,
                    FactionId = -1,
                    IsImpassable = !isInBounds
                });
            }
        }

        // Seas are placed before neighbours are linked, and linking ignores passability, so
        // impassable regions still get neighbour lists; the movement search skips them.
        SpawnInlandSeas(map, rng, config != null ? config.InlandSeaChance : 0.10f);
        ConnectNeighbours(map, neighborRadius);
        EnsureConnectivity(map);

        // --- Create factions from visuals (configurable count via slots) ---
        int factionCount = visuals != null ? visuals.Length : 4;
        map.Factions = new List<FactionModel>();
        for (int fi = 0; fi < factionCount; fi++)
        {
            FactionConfig fc = visuals != null && fi < visuals.Length ? visuals[fi] : null;
            bool ai = isAI != null && fi < isAI.Length ? isAI[fi] : fi > 0;
            map.Factions.Add(new FactionModel(fi, fc, ai, 1));
        }

        AssignStartRegions(map, rng, factionCount);

        foreach (var region in map.Regions)
        {
            // At this point only the start regions are owned, so only they receive the starting
            // building and armies; AssignSlots then numbers their armies 0, 1, and so on.
            if (region.FactionId >= 0 && !region.IsImpassable)
            {
                region.Building = config != null ? config.StartingBuilding : null;
                if (config != null && config.StartingArmies != null)
                {
                    foreach (var armyConfig in config.StartingArmies)
                    {
                        if (armyConfig != null)
                            map.Armies.Add(new ArmyModel(region.FactionId, armyConfig, region.Id));
                    }

                    map.AssignSlots(region.Id);
                }
            }
        }

        return map;
    }

    /// <summary>
    /// Returns true for cells in the top-left or bottom-right corner triangle. With W 6, H 4 and
    /// halfW 3, cell (0,2) has a sum of 2 and is cut, cell (5,3) has a far-corner sum of 0 and is
    /// cut, and cell (2,1) has sums of 3 and 5 and is kept.
    /// </summary>
    public static bool IsHexCut(int col, int row, int W, int H, int halfW)
    {
        return (col + row) < halfW || ((W - 1 - col) + (H - 1 - row)) < halfW;
    }

    // ---------------------------------------------------------------
    //  Neighbour connectivity (proximity-based)
    // ---------------------------------------------------------------
    private static void ConnectNeighbours(MapModel map, float radius)
    {
        // Squared distances avoid square roots; each pair is tested once and linked in both
        // directions.
        float r2 = radius * radius;
        var regions = map.Regions;
        for (int i = 0; i < regions.Count; i++)
        {
            for (int j = i + 1; j < regions.Count; j++)
            {
                float dx = regions[i].X - regions[j].X;
                float dz = regions[i].Z - regions[j].Z;
                if (dx * dx + dz * dz <= r2)
                {
                    regions[i].NeighborIds.Add(regions[j].Id);
                    regions[j].NeighborIds.Add(regions[i].Id);
                }
            }
        }
    }

    // ---------------------------------------------------------------
    //  Ensure no isolated region (safety for weird edge cases)
    // ---------------------------------------------------------------
    private static void EnsureConnectivity(MapModel map)
    {
        var regions = map.Regions;
        foreach (var region in regions)
        {
            // Only regions with no neighbour at all are fixed here, and the nearest region found
            // may itself be impassable.
            if (region.NeighborIds.Count > 0) continue;

            // Connect to nearest
            int bestId = -1;
            float bestDist = float.MaxValue;
            foreach (var other in regions)
            {
                if (other.Id == region.Id) continue;
                float dx = region.X - other.X;
                float dz = region.Z - other.Z;
                float d = dx * dx + dz * dz;
                if (d < bestDist)
                {
                    bestDist = d;
                    bestId = other.Id;
                }
            }

            if (bestId >= 0)
            {
                region.NeighborIds.Add(bestId);
                regions[bestId].NeighborIds.Add(region.Id);
            }
        }
    }

    // ---------------------------------------------------------------
    //  Random inland seas — mark random passable regions impassable
    // ---------------------------------------------------------------
    private static void SpawnInlandSeas(MapModel map, System.Random rng, float chance)
    {
        if (chance <= 0f) return;

        foreach (var region in map.Regions)
        {
            if (region.IsImpassable) continue;

            // Each region still passable at this point converts independently, e.g. about one in
            // ten at the default chance of 0.10.
            if (rng.NextDouble() < chance)
            {
                region.IsImpassable = true;
            }
        }
    }

    // ---------------------------------------------------------------
    //  Start positions — assigned from configurable faction count
    // ---------------------------------------------------------------
    private static void AssignStartRegions(MapModel map, System.Random rng, int factionCount)
    {
        // Start targets sit on a circle around the origin, evenly spaced with a random rotation.
        // Its radius is twice the distance of the farthest passable region plus 10, so a farthest
        // distance of 8 gives 26. Each faction takes the unused passable region nearest its
        // target, which lies on the map's outer edge in that direction.
        var passable = new List<RegionModel>();
        foreach (var r in map.Regions)
            if (!r.IsImpassable) passable.Add(r);

        if (factionCount == 0 || passable.Count == 0) return;

        float angleStep = (Mathf.PI * 2f) / factionCount;
        float angleOffset = (float)(rng.NextDouble() * 2.0 * System.Math.PI);

        float maxR2 = 0f;
        foreach (var r in passable)
        {
            float d2 = r.X * r.X + r.Z * r.Z;
            if (d2 > maxR2) maxR2 = d2;
        }

        float ringRadius = Mathf.Sqrt(maxR2) * 2.0f + 10.0f;

        int[] spawnIndices = new int[factionCount];
        for (int i = 0; i < factionCount; i++)
            spawnIndices[i] = i;

        // A Fisher–Yates shuffle makes it random which faction id gets which ring position.
        for (int i = factionCount - 1; i > 0; i--)
        {
            int j = rng.Next(i + 1);
            int tmp = spawnIndices[i];
            spawnIndices[i] = spawnIndices[j];
            spawnIndices[j] = tmp;
        }

        var usedRegions = new HashSet<int>();

        for (int i = 0; i < factionCount; i++)
        {
            float angle = i * angleStep + angleOffset;
            float targetX = Mathf.Sin(angle) * ringRadius;
            float targetZ = Mathf.Cos(angle) * ringRadius;

            int bestId = -1;
            float bestDist = float.MaxValue;

            foreach (var r in passable)
            {
                // Regions already taken are skipped, so start regions are distinct; once passable
                // regions run out, the remaining factions receive none.
                if (usedRegions.Contains(r.Id)) continue;
                float dx = r.X - targetX;
                float dz = r.Z - targetZ;
                float d = dx * dx + dz * dz;
                if (d < bestDist)
                {
                    bestDist = d;
                    bestId = r.Id;
                }
            }

            if (bestId >= 0)
            {
                usedRegions.Add(bestId);
                // The shuffled index matches the faction's position in map.Factions, because each
                // FactionModel was created with its loop index as its id.
                map.Regions[bestId].FactionId = spawnIndices[i];
            }
        }
    }
}
