/// <summary>
/// What a card may target; None, listed first, is the default value.
/// </summary>
public enum CardTargetType
{
    None,
    AnyRegion,
    OwnRegion,
    EnemyRegion,
    EnemyArmy
}
