/// <summary>
/// Building kinds; None is listed first, so it is the default value.
/// </summary>
public enum BuildingType
{
    None,
    Palace,
    Mine,
    Fortress,
    TradingPost,
    Ruins
}
