using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The board game's jobs, played through the player's Board scene and the frame loop.</summary>
public sealed class BoardJobTests : BoardTest
{
    static GameObject Active(string name) => UnityHost.SceneObjects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

    [Fact]
    public void Start_ChecksTheChain_PlacesTokens_HidesLocked_ReappliesStoredUpgrades_SelectsFirst()
    {
        PlayerPrefs.SetString("UsedUpgrades", "upgrade_d3_to_d6:1,upgrade_unlock_mage:-1");
        Load("Board");

        Assert.True(Logged("Цепочка OK! Клеток: 16"));
        Assert.Equal(new[] { "Warrior", "Archer", "Mage" }, Board.tokens.Select(t => t.name));
        Assert.All(Board.tokens, t => Assert.Same(Board.startCell, t.currentCell));
        Assert.False(Board.lockedTokens[1].gameObject.activeSelf);          // Support stays locked
        Assert.Equal(DiceType.Shape.D6, Archer.dice[0].shape);             // D3 → D6 kept from the last run
        Assert.Null(Active("Upgrade_UpgradeDiceD3toD6"));                   // used cards are gone
        Assert.Equal(0, Game.currentTokenIndex);
        Assert.True(Logged("Выбрана фишка: Warrior"));
        Assert.Equal(3, Field<GameObject[]>(GameUI.instance.tokenPanel, "slots").Length);
    }

    [Fact]
    public void SelectToken_ByKeyAndByPanelClick_RefusesDeadAndStunned()
    {
        Load("Board");
        Key(KeyCode.Alpha2);
        Assert.Equal(1, Game.currentTokenIndex);

        var panel = GameUI.instance.tokenPanel;
        var slot = Field<GameObject[]>(panel, "slots")[0];
        UnityHost.Click(panel.uiCamera.WorldToScreenPoint(slot.transform.position));
        UnityHost.Frame();
        Assert.Equal(0, Game.currentTokenIndex);

        Archer.isDead = true;
        Key(KeyCode.Alpha2);
        Assert.Equal(0, Game.currentTokenIndex);
        Assert.True(Logged("Archer мёртв"));

        Archer.isDead = false;
        Archer.AddStatus(StatusType.Stun, 2);
        Key(KeyCode.Alpha2);
        Assert.Equal(0, Game.currentTokenIndex);
        Assert.True(Logged("Archer оглушён"));
    }

    [Fact]
    public void RollAndMove_OneDiePerSpace_ThenTheCellsEvent()
    {
        Load("Board");
        Archer.dice = new[] { Fixed(1), Fixed(1) };
        Key(KeyCode.Alpha2);

        Key(KeyCode.Space);
        UnityHost.Run(2f);
        Assert.True(DiceRoller.instance.isRolling);             // the second die waits for its own press
        Assert.Same(Board.startCell, Archer.currentCell);

        Key(KeyCode.Space);
        Until(() => Archer.currentCell.index == 2 && !Archer.isMoving);
        Assert.True(Logged("MoveDice ход итого: 2"));
        Assert.True(Logged("Сундук! Тянешь карту"));
    }

    [Fact]
    public void GroupFight_RoundOnSpace_DamageByDifference_KillPaysBiser_ResultScreenSkipsThenCloses()
    {
        Load("Board");
        Warrior.dice = new[] { Fixed(3) };
        Key(KeyCode.Alpha1);
        Key(KeyCode.Space);
        Until(() => Warrior.currentCell.index == 3 && !Warrior.isMoving);
        Assert.NotNull(Active("FightButton"));

        var goblin = Warrior.currentCell.enemies[0];
        goblin.config.dice = new[] { Fixed(1) };
        Warrior.dice = new[] { Fixed(6) };
        Key(KeyCode.Space);
        Assert.True(Combat.combatActive && Combat.waitingForPlayerRoll);
        var materials = new[] { GameUI.instance.enemyPanel, (Object)GameUI.instance.tokenPanel }
            .SelectMany(p => new Object[] { Field<Renderer[]>(p, "slotRenderers")[0].material, Field<GameObject[]>(p, "outlines")[0].GetComponentInChildren<Renderer>(true).sharedMaterial })
            .ToList();

        Key(KeyCode.Space);
        Until(() => goblin.isDead);
        Assert.True(Logged("Игрок: 6 Враг: 1 Разница: 5"));
        Assert.Equal(2, BiserManager.instance.GetTotal());

        var result = GameUI.instance.combatResultUI;
        Until(() => result.IsShowing);
        UnityHost.Run(1f);
        Key(KeyCode.Space);                                     // skip the animation
        Assert.NotNull(Active("OKBtn"));
        materials.Add(Field<Camera>(result, "uiCamera").targetTexture);
        materials.Add(Field<System.Collections.Generic.List<GameObject>>(result, "spawned")
            .Select(g => g.GetComponentInChildren<Renderer>()).First(r => r != null).sharedMaterial);   // the row's token indicator
        Key(KeyCode.Space);                                     // close
        Assert.False(result.IsShowing);
        Assert.All(materials, m => Assert.True(m == null));    // the panels' and the report's materials and texture are freed
        Assert.False(Combat.combatActive);
        Assert.True(Logged("Групповой бой завершён"));

        int goblinVitality = goblin.currentVitality;
        Key(KeyCode.T);                                         // a single fight after the group fight
        Combat.enemyDiceRoller.SetDice(new[] { Fixed(1) });
        Key(KeyCode.Space);
        Until(() => Logged("Goblin получил 5 урона, HP: 1"));
        Assert.Equal(goblinVitality, goblin.currentVitality);   // the group fight's enemy keeps its vitality
    }

    [Fact]
    public void GroupFight_PicksParticipantAndEnemyByKeys_NextEnemyFollowsAKill()
    {
        Load("Board");
        Archer.PlaceOnCell(CellAt(8));
        Warrior.PlaceOnCell(CellAt(9));
        Warrior.dice = new[] { Fixed(1) };
        Key(KeyCode.Alpha1);
        Key(KeyCode.Space);
        Until(() => Warrior.currentCell.index == 10 && !Warrior.isMoving);
        var orc = CellAt(10).enemies[0];
        var goblinArcher = CellAt(10).enemies[1];
        orc.config.dice = goblinArcher.config.dice = new[] { Fixed(1) };
        Archer.dice = new[] { Fixed(6) };

        Key(KeyCode.Space);
        Key(KeyCode.Alpha2);                                    // the Archer fights
        Assert.Same(Archer, Combat.CurrentCombatToken);
        Input.Hold(KeyCode.LeftShift);
        Key(KeyCode.Alpha2);                                    // against the second enemy
        Input.Release(KeyCode.LeftShift);
        Assert.Equal(3, Combat.CurrentEnemyVitality);

        Key(KeyCode.Space);
        Until(() => goblinArcher.isDead);
        Until(() => Combat.waitingForPlayerRoll);
        Assert.True(Logged("Следующий враг: Orc"));
        Assert.Equal(6, Combat.CurrentEnemyVitality);
        var slots = Field<Renderer[]>(GameUI.instance.enemyPanel, "slotRenderers");
        Assert.Equal(orc.GetComponent<Renderer>().sharedMaterial.color, slots[0].material.color);
        Assert.Equal(new Color(0.35f, 0.35f, 0.35f), slots[1].material.color);   // stays grey when the Orc is selected
    }

    [Fact]
    public void TestFight_TStartsAFightWithAGoblin()
    {
        Load("Board");
        Key(KeyCode.T);
        Assert.True(Combat.combatActive);
        Assert.True(Logged("=== БОЙ: Warrior vs Goblin ==="));
        Key(KeyCode.Space);
        Until(() => Logged("--- Новый раунд ---"));

        Until(() => Combat.waitingForPlayerRoll);
        Warrior.vitality = 1;
        Warrior.dice = new[] { Fixed(1) };
        Combat.SelectCombatParticipant(Warrior);
        Combat.enemyDiceRoller.SetDice(new[] { Fixed(6) });
        Key(KeyCode.Space);
        Until(() => Logged("=== ПОРАЖЕНИЕ ==="));
        Assert.True(Warrior.isDead);
        Assert.False(Logged("=== ПОБЕДА! ==="));
    }

    [Fact]
    public void Upgrades_BySpaceAndByButton_SpendBiser_AndAreKeptAfterRestart()
    {
        PlayerPrefs.SetInt("BiserTotal", 10);
        Load("Board");
        Archer.PlaceOnCell(CellAt(4));
        Key(KeyCode.Alpha2);
        Assert.NotNull(Active("UpgradeButton"));
        Key(KeyCode.Space);
        Assert.Equal(DiceType.Shape.D6, Archer.dice[0].shape);
        Assert.Equal(8, BiserManager.instance.GetTotal());
        Assert.True(Logged("[audio] upgrade"));

        Warrior.PlaceOnCell(CellAt(9));
        Key(KeyCode.Alpha1);
        Assert.True(UnityHost.ClickButton("UpgradeButton"));
        Assert.Equal(8, Combat.maxShakePoints);
        Assert.Equal(7, BiserManager.instance.GetTotal());

        Key(KeyCode.R);
        UnityHost.Run(0.1f);                                    // the new scene's first frames
        Assert.Equal(DiceType.Shape.D6, Archer.dice[0].shape);
        Assert.Equal(8, Combat.maxShakePoints);
        Assert.Equal(7, BiserManager.instance.GetTotal());
    }

    [Fact]
    public void GameOver_WhenEveryTokenDies_SpaceSkipsThenRestarts()
    {
        Load("Board");
        Archer.isDead = true;
        Warrior.vitality = 1;
        Warrior.PlaceOnCell(CellAt(2));
        Warrior.dice = new[] { Fixed(1) };
        Key(KeyCode.Alpha1);
        Key(KeyCode.Space);
        Until(() => Warrior.currentCell.index == 3 && !Warrior.isMoving);
        Warrior.currentCell.enemies[0].config.dice = new[] { Fixed(6) };

        Key(KeyCode.Space);
        Key(KeyCode.Space);
        var gameOver = GameUI.instance.gameOverUI;
        Until(() => gameOver.IsShowing);
        Assert.True(Warrior.isDead);
        UnityHost.Run(1f);
        Key(KeyCode.Space);
        Assert.NotNull(Active("RestartBtn"));
        var before = Board;
        Key(KeyCode.Space);
        UnityHost.Frame();
        Assert.True(before == null);
        Assert.False(Board.tokens[0].isDead);
    }

    [Fact]
    public void FinalBoss_ShowsTheVictoryScreen_RestartKeepsProgress()
    {
        Load("Board");
        Warrior.PlaceOnCell(CellAt(14));
        Warrior.dice = new[] { Fixed(1) };
        Key(KeyCode.Alpha1);
        Key(KeyCode.Space);
        Until(() => Warrior.currentCell.index == 15 && !Warrior.isMoving);
        Warrior.currentCell.enemies[0].config.dice = new[] { Fixed(1) };
        Warrior.dice = new[] { Fixed(6) };

        Key(KeyCode.Space);
        Key(KeyCode.Space);
        Until(() => Combat.waitingForPlayerRoll);
        Key(KeyCode.Space);
        var victory = GameUI.instance.victoryUI;
        Until(() => victory.IsShowing);
        Assert.True(Logged("[audio] gameVictory"));
        Until(() => Field<bool>(victory, "animationDone"));

        var before = Board;
        UnityHost.Click(new Vector2(840, 140));                 // "Перезапустить игру"
        UnityHost.Frame();
        UnityHost.Frame();
        Assert.True(before == null);
        Assert.Equal(5, BiserManager.instance.GetTotal());
    }

    [Fact]
    public void R_RestartsTheScene_Escape_Quits()
    {
        Load("Board");
        var before = Board;
        Key(KeyCode.R);
        UnityHost.Frame();
        Assert.True(Logged("Перезагрузка сцены"));
        Assert.True(before == null);
        Assert.NotNull(Board);

        Key(KeyCode.Escape);
        Assert.True(UnityHost.QuitRequested);
    }

    [Fact]
    public void Camera_MovesWithWasdAndArrows_FasterWithShift()
    {
        Load("Board");
        var cam = Camera.main.transform;
        var start = cam.position;
        Input.Hold(KeyCode.W);
        UnityHost.Run(1f);
        Input.Release(KeyCode.W);
        Assert.Equal(start.z + 10f, cam.position.z, 1);

        Input.Hold(KeyCode.LeftShift);
        Input.Hold(KeyCode.LeftArrow);
        UnityHost.Run(1f);
        Input.Release(KeyCode.LeftArrow);
        Input.Release(KeyCode.LeftShift);
        Assert.Equal(start.x - 20f, cam.position.x, 1);
    }

    [Fact]
    public void UIAnchor_PinsPanelsToTheirCornerOfTheUICamera()
    {
        Load("Board");
        var anchor = GameUI.instance.tokenPanel.GetComponent<UIAnchor>();
        var cam = anchor.uiCamera;
        cam.transform.position += new Vector3(3f, 0f, 2f);
        UnityHost.Frame();
        var screen = cam.WorldToScreenPoint(anchor.transform.position);
        Assert.Equal(anchor.viewportX * Screen.width, screen.x, 1);
        Assert.Equal(anchor.viewportY * Screen.height, screen.y, 1);
        Assert.Equal(anchor.depth, screen.z, 3);
    }

    [Fact]
    public void Audio_CuesPlayOnTheirEvents()
    {
        Load("Board");
        Key(KeyCode.Space);
        Assert.True(Logged("[audio] diceRollSingle"));
        Key(KeyCode.T);
        Assert.True(Logged("[audio] combatStart"));
    }
}
