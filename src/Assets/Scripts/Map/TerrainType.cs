/// <summary>
/// Terrain kinds; None is explicitly -1, so the default zero value is Plain.
/// </summary>
public enum TerrainType
{
    None    = -1,
    Plain   = 0,
    Snow    = 1,
    Desert  = 2
}
