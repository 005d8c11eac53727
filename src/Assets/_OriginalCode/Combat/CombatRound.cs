/*
 * Record types for one combat round in a region: each army's roll with its modifier, whether the
 * defender is a garrison, the winner, one casualty, and where each side retreated.
 */
using System.Collections.Generic;

public struct ArmyRoll
{
    public ArmyModel Army;
    public int       Roll;
    public int       Modifier;
    /// <summary>
    /// Computed on each read, for example roll 4 with modifier -1 gives 3.
    /// </summary>
    public int       Total => Roll + Modifier;
}

/// <summary>
/// One full round of combat in a region.
/// </summary>
public class CombatRound
{
    public int RegionId;
    public int AttackerFactionId;
    public int DefenderFactionId;

    public ArmyRoll[] AttackerRolls;
    public ArmyRoll[] DefenderRolls;   // empty when IsGarrison
    /// <summary>
    /// When IsGarrison is set, this single roll takes the place of DefenderRolls.
    /// </summary>
    public int        GarrisonRoll;    // only used when IsGarrison

    public bool IsGarrison;
    public bool AttackerWins;
    public ArmyModel Casualty;
    public bool IsAttackerCasualty;

    public bool AttackerRetreats;
    public int AttackerRetreatedToRegionId;
    public List<ArmyModel> AttackerRetreatedArmies;
    public bool DefenderRetreats;
    public int DefenderRetreatedToRegionId;
    public List<ArmyModel> DefenderRetreatedArmies;
}
