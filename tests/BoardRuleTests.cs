using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules the board jobs rest on.</summary>
public sealed class BoardRuleTests : BoardTest
{
    static Token NewToken(TokenClass cls, int vitality)
    {
        var token = Kit.Go(cls.ToString()).AddComponent<Token>();
        token.tokenClass = cls;
        token.vitality = vitality;
        return token;
    }

    static Cell NewCell(CellType type, int index = 0)
    {
        var cell = Kit.Go("Cell" + index).AddComponent<Cell>();
        cell.type = type;
        cell.index = index;
        return cell;
    }

    // Seed whose first Random.Range(1, 7) is the wanted roll.
    static void SeedFirstRoll(int roll)
    {
        for (int seed = 0; ; seed++)
        {
            Random.InitState(seed);
            if (Random.Range(1, 7) != roll) continue;
            Random.InitState(seed);
            return;
        }
    }

    [Fact]
    public void Trap_RollAbovePowerHitsEachClassItsOwnWay_PowerIsBasePlusVitalityPlusLevel()
    {
        var trap = NewCell(CellType.Trap);
        var cases = new (TokenClass cls, int vitality, StatusType status, int damage)[]
        {
            (TokenClass.Warrior, 0, StatusType.Stun, 0),      // power 4 + 0 + 1 = 5
            (TokenClass.Archer, 1, StatusType.Slow, 1),       // 3 + 1 + 1 = 5
            (TokenClass.Mage, 2, StatusType.Weakness, 1),     // 2 + 2 + 1 = 5
            (TokenClass.Support, 2, StatusType.Poison, 1),
        };
        foreach (var c in cases)
        {
            var token = NewToken(c.cls, c.vitality);
            SeedFirstRoll(6);
            CellEventResolver.Resolve(trap, token);
            Assert.True(token.HasStatus(c.status), c.cls.ToString());
            Assert.Equal(System.Math.Max(0, c.vitality - c.damage), token.vitality);

            var strong = NewToken(c.cls, 5);   // power ≥ 6: no roll beats it
            SeedFirstRoll(6);
            CellEventResolver.Resolve(trap, strong);
            Assert.Empty(strong.effects);
        }
    }

    [Fact]
    public void Statuses_PoisonHurtsRegenHeals_DurationsExpire_LongerDurationWins()
    {
        var token = NewToken(TokenClass.Archer, 5);
        token.AddStatus(StatusType.Poison, 2);
        token.AddStatus(StatusType.Regen, 1);
        token.AddStatus(StatusType.Poison, 1);                 // keeps the longer 2
        token.TickStatuses();
        Assert.Equal(5, token.vitality);                        // −1 poison, +1 regen
        Assert.False(token.HasStatus(StatusType.Regen));
        token.TickStatuses();
        Assert.Equal(4, token.vitality);
        Assert.Empty(token.effects);
    }

    [Fact]
    public void Movement_SlowSubtractsHasteAdds_NeverBelowOne()
    {
        var token = NewToken(TokenClass.Mage, 5);
        token.AddStatus(StatusType.Slow, 2, 2);
        Assert.Equal(1, token.ApplyMovementStatuses(2));
        token.AddStatus(StatusType.Haste, 2, 3);
        Assert.Equal(5, token.ApplyMovementStatuses(4));
    }

    [Fact]
    public void Damage_ShieldAbsorbsOneHit_WeaknessDoubles_HealCapsAtMax()
    {
        var token = NewToken(TokenClass.Warrior, 10);
        token.maxVitality = 12;
        token.AddStatus(StatusType.Shield, 3);
        token.TakeDamage(4);
        Assert.Equal(10, token.vitality);
        Assert.False(token.HasStatus(StatusType.Shield));
        token.AddStatus(StatusType.Weakness, 1);
        token.TakeDamage(3);
        Assert.Equal(4, token.vitality);
        token.Heal(20);
        Assert.Equal(12, token.vitality);
    }

    [Fact]
    public void Altar_LevelsUpToThree_RestoresVitality_MageAlsoGetsHaste()
    {
        var altar = NewCell(CellType.Altar);
        var mage = NewToken(TokenClass.Mage, 2);
        CellEventResolver.Resolve(altar, mage);
        CellEventResolver.Resolve(altar, mage);
        CellEventResolver.Resolve(altar, mage);
        Assert.Equal(3, mage.level);
        Assert.Equal(mage.maxVitality, mage.vitality);
        Assert.True(mage.HasStatus(StatusType.Haste));
        Assert.True(Logged("Mage уже максимальный уровень"));
    }

    [Fact]
    public void Portal_WithoutDestination_WarnsAndStays_DuoHealsOnlyInCompany_HealCardHeals()
    {
        var portal = NewCell(CellType.Portal, 8);
        var token = NewToken(TokenClass.Archer, 3);
        token.PlaceOnCell(portal);
        CellEventResolver.Resolve(portal, token);
        Assert.Same(portal, token.currentCell);
        Assert.True(Logged("[warning] Portal: не указан portalDestination на клетке 8"));

        var duo = NewCell(CellType.Duo);
        var friend = NewToken(TokenClass.Warrior, 3);
        duo.occupants.Add(token);
        CellEventResolver.Resolve(duo, token);
        Assert.Equal(3, token.vitality);
        duo.occupants.Add(friend);
        CellEventResolver.Resolve(duo, token);
        Assert.Equal(4, token.vitality);
        Assert.Equal(4, friend.vitality);

        var healing = NewCell(CellType.Normal);
        healing.upgradeCell = Kit.Go("HealCard").AddComponent<UpgradeCell>();
        healing.upgradeCell.upgradeType = UpgradeType.HealToken;
        healing.upgradeCell.healAmount = 3;
        CellEventResolver.Resolve(healing, token);
        Assert.Equal(7, token.vitality);                        // a heal card heals on any cell
    }

    [Fact]
    public void CombatRange_CountsCellsAlongTheChainBothWays_SkipsTheDead()
    {
        Load("Board");
        Warrior.PlaceOnCell(CellAt(8));
        Archer.PlaceOnCell(CellAt(12));
        Assert.Equal(new[] { Warrior, Archer }, Board.GetTokensInCombatRange(CellAt(10)));
        Assert.Equal(new[] { Warrior }, Board.GetTokensInCombatRange(CellAt(7)));   // the Archer is 5 cells ahead
        Warrior.isDead = true;
        Assert.Empty(Board.GetTokensInCombatRange(CellAt(7)));
    }

    [Fact]
    public void Shake_OnlyInTheWindowAfterARoll_AndOnlyWhilePointsLast()
    {
        Load("Board");
        Warrior.dice = new[] { Fixed(3) };
        Key(KeyCode.Alpha1);
        Key(KeyCode.Space);
        Until(() => Warrior.currentCell.index == 3 && !Warrior.isMoving);
        Warrior.currentCell.enemies[0].config.dice = new[] { Fixed(3) };
        Key(KeyCode.Space);
        Combat.maxShakePoints = 1;
        Combat.shakePoints = 1;

        Key(KeyCode.Space);                                     // round: dice in the air, no window yet
        Key(KeyCode.Space);
        Assert.Equal(1, Combat.shakePoints);
        Until(() => Logged("EnemyCombatDice бросок"));
        UnityHost.Frame();
        Key(KeyCode.Space);                                     // in the window
        Assert.Equal(0, Combat.shakePoints);
        Assert.True(Logged("Тряска! Осталось трясок: 0"));
        UnityHost.Run(0.3f);
        Key(KeyCode.Space);                                     // no points left
        Assert.Equal(0, Combat.shakePoints);
        Assert.Equal(1, UnityHost.Log.Count(l => l.StartsWith("Тряска!")));

        var roller = Combat.playerDiceRoller;                   // a shake of dice still on display
        roller.SetDice(new[] { Fixed(3) });
        roller.ResetToDisplay();
        int shaken = 0;
        roller.ShakeRoll(r => shaken = r);
        Until(() => shaken == 3);
        UnityHost.Run(0.2f);
        Assert.Equal(Quaternion.identity.ToString(), roller.units[0].diceCube.rotation.ToString());   // the rolled face stays up
    }

    [Fact]
    public void Biser_CollectedOncePerEnemy_SpentOnlyWhenEnough_KeptInPrefs()
    {
        var biser = Kit.Go("Biser").AddComponent<BiserManager>();
        var token = NewToken(TokenClass.Warrior, 5);
        Assert.Equal(3, biser.TryCollect("e_3_0", 3, token));
        Assert.Equal(0, biser.TryCollect("e_3_0", 3, token));
        Assert.Equal(3, biser.GetCombatBiser(token));
        Assert.False(biser.SpendBiser(4));
        Assert.True(biser.SpendBiser(2));

        var reloaded = Kit.Go("Biser2").AddComponent<BiserManager>();
        Assert.Equal(1, reloaded.GetTotal());
        Assert.True(reloaded.HasCollected("e_3_0"));
    }

    [Fact]
    public void UpgradeManager_ReadsOldAndNewSavedFormats_SavesIdWithTokenIndex()
    {
        PlayerPrefs.SetString("UsedUpgrades", "old_id,new_id:1");
        var upgrades = Kit.Go("Upgrades").AddComponent<UpgradeManager>();
        Assert.True(upgrades.IsUsed("old_id"));
        Assert.Equal(-1, upgrades.GetAppliedTokenIndex("old_id"));
        Assert.Equal(1, upgrades.GetAppliedTokenIndex("new_id"));
        Assert.False(upgrades.IsUsed("other"));

        upgrades.MarkUsed("third", 0);
        Assert.Equal(new[] { "new_id:1", "old_id:-1", "third:0" },
            PlayerPrefs.GetString("UsedUpgrades").Split(',').OrderBy(s => s));
    }

    [Fact]
    public void Upgrades_ApplyOnlyWhenAffordableAndUseful()
    {
        PlayerPrefs.SetInt("BiserTotal", 2);
        Load("Board");
        UpgradeCell Card(int cell) => CellAt(cell).upgradeCell;
        bool Applies(Token token, int cell)
        {
            token.PlaceOnCell(CellAt(cell));
            int before = BiserManager.instance.GetTotal();
            Game.StartPendingUpgrade();
            return BiserManager.instance.GetTotal() != before;
        }

        Assert.False(Applies(Warrior, 4));                      // D3 → D6: the Warrior has no D3
        Assert.False(Applies(Warrior, 11));                     // a new die costs 3, there are 2
        BiserManager.instance.TryCollect("gift", 20, Warrior);
        Warrior.dice = Enumerable.Repeat(Fixed(6), 6).ToArray();
        Assert.False(Applies(Warrior, 11));                     // six dice already
        Card(13).maxVitalityIncrease = 0;
        Assert.False(Applies(Warrior, 13));
        Assert.True(Applies(Warrior, 12));                      // unlock the Mage
        Assert.Equal(3, Board.tokens.Length);
        Card(12).gameObject.SetActive(true);
        Assert.False(Applies(Warrior, 12));                     // used cards do not apply again
        Assert.True(Applies(Warrior, 9));
        Assert.Equal(8, Combat.maxShakePoints);
    }

    [Fact]
    public void HealthDiceDisplay_ShowsOneDiePerSixPoints_AndAnimatesDownToTheTarget()
    {
        var display = Kit.Go("Display").AddComponent<HealthDiceDisplay>();
        display.dicePrefab = Kit.Prefab("Die", Color.white);
        display.SetInstant(13);
        Assert.Equal(3, display.transform.childCount);
        display.Refresh(6);
        UnityHost.Run(3f);
        Assert.Equal(1, display.transform.childCount);
        display.SetInstant(0);
        UnityHost.Frame();
        Assert.Equal(0, display.transform.childCount);
    }
}
