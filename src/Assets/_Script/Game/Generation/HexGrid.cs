using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static hex grid math: pixel ↔ offset coordinate, hex center, neighbours.
/// Uses odd-r offset coordinates with pointy-top hexes.
/// </summary>
public static class HexGrid
{
    private const float Sqrt3 = 1.7320508f; // Mathf.Sqrt(3)

    /// <summary>
    /// World-space center of a hexagon at offset (col, row) with given radius.
    /// Grid is centered at world origin.
    /// </summary>
    public static Vector2 HexCenter(int col, int row, float hexRadius, int cols, int rows)
    {
        float hexWidth = hexRadius * Sqrt3;
        float vertSpacing = hexRadius * 1.5f;

        // Half the grid span, subtracted to centre it: with 3 cols and radius 1, even-row centres
        // are -1.732, 0 and 1.732.
        float totalWidth = (cols - 1) * hexWidth * 0.5f;
        float totalHeight = (rows - 1) * vertSpacing * 0.5f;

        // Odd rows shift right by half a hex, as odd-r offsets require.
        float x = col * hexWidth + (row % 2 == 1 ? hexWidth * 0.5f : 0f) - totalWidth;
        float z = row * vertSpacing - totalHeight;

        return new Vector2(x, z);
    }

    /// <summary>
    /// Convert a world position to the nearest hex grid cell.
    /// Searches all hexes to find the closest centre.
    /// </summary>
    public static (int col, int row) WorldToHex(float x, float z, float hexRadius, int cols, int rows)
    {
        // Checks every cell, so cost is cols × rows per call; points outside the grid map to the
        // nearest edge cell.
        int bestCol = 0, bestRow = 0;
        float bestDist = float.MaxValue;

        float hexWidth = hexRadius * Sqrt3;
        float vertSpacing = hexRadius * 1.5f;

        float totalWidth = (cols - 1) * hexWidth * 0.5f;
        float totalHeight = (rows - 1) * vertSpacing * 0.5f;

        // --- brute-force nearest for correctness
        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < cols; c++)
            {
                float cx = c * hexWidth + (r % 2 == 1 ? hexWidth * 0.5f : 0f) - totalWidth;
                float cz = r * vertSpacing - totalHeight;
                float d = (cx - x) * (cx - x) + (cz - z) * (cz - z);
                // Strict comparison keeps the first cell in row-major order on ties.
                if (d < bestDist)
                {
                    bestDist = d;
                    bestCol = c;
                    bestRow = r;
                }
            }
        }

        return (bestCol, bestRow);
    }

    // Neighbour offsets per hex facing — odd-r coordinates
    //   even rows: offsets mirror  with odd rows
    private static readonly (int dc, int dr)[] EvenNeighbours = new[]
    {
        (-1,  0), ( 1,  0),   // left, right
        (-1,  1), ( 0,  1),   // bottom-left, bottom-right  (even row)
        (-1, -1), ( 0, -1),   // top-left, top-right         (even row)
    };

    /// <summary>
    /// Odd rows sit half a hex further right, so their diagonal neighbours are one column right of
    /// an even row's.
    /// </summary>
    private static readonly (int dc, int dr)[] OddNeighbours = new[]
    {
        (-1,  0), ( 1,  0),   // left, right
        ( 0,  1), ( 1,  1),   // bottom-left, bottom-right   (odd row)
        ( 0, -1), ( 1, -1),   // top-left, top-right        (odd row)
    };

    /// <summary>
    /// Get all 6 neighbour coordinates for a hex at (col, row).
    /// Skips neighbours that fall outside [0, cols) x [0, rows).
    /// </summary>
    public static IEnumerable<(int col, int row)> Neighbours(int col, int row, int cols, int rows)
    {
        var offsets = row % 2 == 0 ? EvenNeighbours : OddNeighbours;
        foreach (var (dc, dr) in offsets)
        {
            int nc = col + dc;
            int nr = row + dr;
            if (nc >= 0 && nc < cols && nr >= 0 && nr < rows)
                yield return (nc, nr);
        }
    }
}
