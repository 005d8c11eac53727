/// <summary>
/// Holds composite-format text templates and fixed labels for turn, economy, combat, card and log
/// messages, with numbered placeholders the caller fills.
/// </summary>
public static class GameStrings
{
    /// <summary>
    /// The placeholders appear out of order: {1} fills the round and {0} the turn owner.
    /// </summary>
    public const string TurnStart         = "— Round {1} — {0}'s turn —";
    public const string GoldIncome        = "Income: +{0} gold";
    /// <summary>
    /// This and the other negative amounts use the Unicode minus sign U+2212 rather than a hyphen.
    /// </summary>
    public const string Maintenance       = "Upkeep: −{0} gold";

    public const string CombatHeader          = "⚔  {0}  —  {1} attacks {2}";
    public const string CombatHeaderGarrison  = "⚔  {0}  —  {1} attacks Garrison";
    /// <summary>
    /// {1} and {2} touch with no separator, so any text put in {2} needs its own leading space, as
    /// ModifierPart has.
    /// </summary>
    public const string RollLine          = "  {0}: {1}{2} = {3}";
    public const string ModifierPart      = " ({0} {1})";
    public const string BestRoll          = "  → best: {0}";
    /// <summary>
    /// The −2 is literal text; only the roll and the total are placeholders.
    /// </summary>
    public const string GarrisonRollLine  = "  Garrison: {0} (−2) = {1}";
    public const string AttackerWins      = "  {0} wins the round!";
    public const string DefenderWins      = "  {0} holds!";
    public const string GarrisonBroken    = "  Garrison broken — region captured!";
    public const string GarrisonHolds     = "  Garrison holds — attackers retreat!";
    public const string ArmyEliminated    = "  {0} ({1}) eliminated.";
    public const string ArmyRetreatedTo   = "  {0} ({1}) retreats to {2}.";
    public const string ArmyEliminatedNoRetreat = "  {0} ({1}) eliminated — no retreat path.";
    public const string RegionCaptured    = "  {0} captures {1}!";
    public const string CardBought        = "{0} buys {1} (−{2} gold)";
    public const string CardPlayed        = "{0} plays {1}";
    public const string CardPlayedOn      = "{0} plays {1} on {2}";

    public const string LogToggleExpand   = "▲";
    public const string LogToggleCollapse = "▼";

    public const string UnknownArmy       = "Army";
    public const string UnknownFaction    = "?";
    public const string RegionPrefix      = "Region ";
    public const string GarrisonName      = "Garrison";
}
