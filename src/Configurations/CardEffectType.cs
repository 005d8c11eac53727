/// <summary>
/// Effects a card can apply; GainGold, listed first, is the default value.
/// </summary>
public enum CardEffectType
{
    GainGold,
    SpawnArmy,
    PlaceBuilding,
    Terraform,
    DestroyArmy,
    GainCard,
    AstralWind,
    ArcaneShock
}
