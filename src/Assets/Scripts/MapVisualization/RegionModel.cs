/*
 * Plain mutable data for one region: id, name, owner faction id (−1 by default), neighbour ids,
 * terrain, building, hex grid column and row, and the world X/Z that MapView places it at.
 */
using System.Collections.Generic;

public sealed class RegionModel
{
    public int          Id;
    public string       Name = "";
    public int          FactionId     = -1;
    public bool         IsImpassable;
    public List<int>    NeighborIds   = new();
    public TerrainType  Terrain;
    public BuildingConfig Building;
    public int          HexCol;
    public int          HexRow;
    public float        X;
    public float        Z;
}
