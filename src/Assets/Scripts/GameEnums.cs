/// <summary>
/// Declares four enumerations with explicit integer values, so each member's number stays fixed if
/// members are reordered: cell kinds, status effects, token classes and upgrade kinds.
/// </summary>
public enum CellType
{
    Normal = 0,
    Chest = 1,
    Trap = 2,
    Altar = 3,
    Portal = 4,
    Duo = 5,
    Enemy = 6,
    Boss = 7,
    Upgrade = 8,
}

public enum StatusType
{
    Stun = 0,
    Slow = 1,
    Poison = 2,
    Weakness = 3,
    Haste = 4,
    Shield = 5,
    Inspired = 6,
    Regen = 7,
}

public enum TokenClass
{
    Warrior = 0,
    Archer = 1,
    Mage = 2,
    Support = 3,
}

public enum UpgradeType
{
    UpgradeDiceD3toD6 = 0,
    AddNewDice = 1,
    UnlockToken = 2,
    HealToken = 3,
    IncreaseMaxVitality = 4,
    IncreaseMaxShakes = 5,
}
