/// <summary>
/// Army kinds; ArmyModifierType has an attack-versus entry matching each one.
/// </summary>
public enum ArmyType
{
    Infantry,
    Cavalry,
    Guard
}
