/// <summary>
/// Modifier kinds with fixed numbers grouped by tens: terrain, enemy army type, flat bonus,
/// building.
/// </summary>
public enum ArmyModifierType
{
    AttackOnPlain = 0,
    AttackOnSnow = 1,
    AttackOnDesert = 2,
    AttackVsInfantry = 10,
    AttackVsCavalry = 11,
    AttackVsGuard = 12,
    AttackBonus = 20,
    DefenseBonus = 21,
    AttackInFortress = 30,
    DefenseInFortress = 31,
    DefenseInPalace = 32
}
