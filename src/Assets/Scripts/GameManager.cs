/*
 * Runs the turn loop of a board game: it picks the active token, handles keyboard input, moves
 * tokens after dice rolls, and hands fights and upgrades off to other managers. Awake publishes
 * the singleton. Start links CellEventResolver to the board, then waits one frame before
 * reapplying stored upgrades and selecting token 0. Update sends number keys to token selection
 * outside combat, or to participant or enemy selection during combat. Space starts a pending
 * fight, applies an upgrade or rolls dice, in that order of priority. The dice are switched off
 * while the active token waits on a battle or upgrade cell, and switched back on once that choice
 * resolves.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and read through this static by the rest of the game, so only one GameManager
    /// is expected in the scene.
    /// </summary>
    public static GameManager instance;
    public BoardManager boardManager;

    private Cell pendingCombatCell;          // Клетка, где был застрявший в бою
    /// <summary>
    /// Rebuilt by RefreshPendingCombat from the pending cell's combat range. It is null until a
    /// fight is pending and is cleared again when StartPendingCombat launches the fight.
    /// </summary>
    private System.Collections.Generic.List<Token> pendingParticipants;
    private Token pendingTriggeringToken;    // фишка, из-за которой бой начался

    /// <summary>
    /// Index into boardManager.tokens. It is changed only by SelectToken, which rejects indices at
    /// or past the array length and also rejects dead or stunned tokens. Many methods index the
    /// array with it directly.
    /// </summary>
    public int currentTokenIndex = 0;
    /// <summary>
    /// Limit checked only when buying AddNewDice. With the value 6, a token holding 5 dice can gain
    /// one more and a token holding 6 cannot.
    /// </summary>
    public int maxDicePerToken = 6;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // The static board reference is assigned before the coroutine starts, so it is in place
        // before the first move resolves a cell.
        CellEventResolver.board = boardManager;
        StartCoroutine(InitRoutine());
    }

    System.Collections.IEnumerator InitRoutine()
    {
        // Ждём один кадр, чтобы все синглтоны, каждый в своём Start(), успели инициализироваться
        yield return null;

        // Upgrades are reapplied before SelectToken(0), so the dice handed to DiceRoller.SetDice
        // already include any stored dice upgrades.
        ReapplyStoredUpgrades();
        SelectToken(0);
    }

    /// <summary>
    /// Walks UpgradeCell.allCells and reapplies each upgrade that UpgradeManager marks as used. It
    /// skips null cells and cells with empty ids. No biser is charged and Consume is not called, so
    /// only the effect is restored. Token-bound types need a valid index from GetAppliedTokenIndex
    /// and are skipped when it is negative or out of range; UnlockToken and IncreaseMaxShakes
    /// ignore the index.
    /// </summary>
    void ReapplyStoredUpgrades()
    {
        if (UpgradeManager.instance == null) return;

        foreach (UpgradeCell uc in UpgradeCell.allCells)
        {
            if (uc == null || string.IsNullOrEmpty(uc.upgradeId)) continue;
            if (!UpgradeManager.instance.IsUsed(uc.upgradeId)) continue;

            int tokenIndex = UpgradeManager.instance.GetAppliedTokenIndex(uc.upgradeId);

            switch (uc.upgradeType)
            {
                case UpgradeType.UpgradeDiceD3toD6:
                    if (tokenIndex < 0 || tokenIndex >= boardManager.tokens.Length) break;
                    Token tok1 = boardManager.tokens[tokenIndex];
                    // Only the first die equal to diceSource is replaced, the same as in
                    // ApplyUpgrade. For example, dice {D3, D3} become {D6, D3}.
                    for (int i = 0; i < tok1.dice.Length; i++)
                    {
                        if (tok1.dice[i] == uc.diceSource)
                        {
                            tok1.dice[i] = uc.diceResult;
                            break;
                        }
                    }
                    break;

                case UpgradeType.AddNewDice:
                    if (tokenIndex < 0 || tokenIndex >= boardManager.tokens.Length) break;
                    Token tok2 = boardManager.tokens[tokenIndex];
                    // Array.Resize builds a longer array and writes it back through ref. For
                    // example, 3 dice become 4, and the new die lands at index 3. maxDicePerToken
                    // is not checked on this path.
                    System.Array.Resize(ref tok2.dice, tok2.dice.Length + 1);
                    tok2.dice[tok2.dice.Length - 1] = uc.diceToAdd;
                    break;

                case UpgradeType.UnlockToken:
                    // Визуально включаем заблокированную фишку
                    boardManager.UnlockToken(uc.tokenSlotIndex);
                    break;

                case UpgradeType.IncreaseMaxVitality:
                    if (tokenIndex < 0 || tokenIndex >= boardManager.tokens.Length) break;
                    // Only the maximum is raised here; the Heal call made when the upgrade was
                    // bought is not repeated.
                    boardManager.tokens[tokenIndex].maxVitality += uc.maxVitalityIncrease;
                    break;

                case UpgradeType.IncreaseMaxShakes:
                    // This is a global combat limit, so the stored token index plays no part.
                    CombatManager.instance.maxShakePoints += uc.maxShakesIncrease;
                    break;
            }
        }
    }

    /// <summary>
    /// Returns true while the combat result, game over or victory overlay is visible. Update
    /// returns early in that case, so no key input is handled behind those screens.
    /// </summary>
    bool ResultShowing()
    {
        if (GameUI.instance == null) return false;
        if (GameUI.instance.combatResultUI != null && GameUI.instance.combatResultUI.IsShowing) return true;
        if (GameUI.instance.gameOverUI != null && GameUI.instance.gameOverUI.IsShowing) return true;
        if (GameUI.instance.victoryUI != null && GameUI.instance.victoryUI.IsShowing) return true;
        return false;
    }

    void Update()
    {
        if (ResultShowing()) return;

        if (CombatManager.instance.combatActive)
        {
            // Combat keys are read only while CombatManager waits for the player's roll. At any
            // other moment in combat, number keys do nothing.
            if (CombatManager.instance.waitingForPlayerRoll && GameUI.instance != null)
            {
                // Holding either Shift key changes what keys 1–6 target for this frame only;
                // releasing Shift returns them to participant selection.
                bool enemyMode = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

                if (enemyMode)
                {
                    // SHIFT — клавиши 1–6 переключают врагов-целей
                    EnemyPanelUI panel = GameUI.instance.enemyPanel;

                    if (Input.GetKeyDown(KeyCode.Alpha1)) TrySelectEnemy(panel, 0);
                    if (Input.GetKeyDown(KeyCode.Alpha2)) TrySelectEnemy(panel, 1);
                    if (Input.GetKeyDown(KeyCode.Alpha3)) TrySelectEnemy(panel, 2);
                    if (Input.GetKeyDown(KeyCode.Alpha4)) TrySelectEnemy(panel, 3);
                    if (Input.GetKeyDown(KeyCode.Alpha5)) TrySelectEnemy(panel, 4);
                    if (Input.GetKeyDown(KeyCode.Alpha6)) TrySelectEnemy(panel, 5);
                }
                else
                {
                    TokenPanelUI panel = GameUI.instance.tokenPanel;

                    if (Input.GetKeyDown(KeyCode.Alpha1)) TrySelectCombatParticipant(panel, 0);
                    if (Input.GetKeyDown(KeyCode.Alpha2)) TrySelectCombatParticipant(panel, 1);
                    if (Input.GetKeyDown(KeyCode.Alpha3)) TrySelectCombatParticipant(panel, 2);
                    if (Input.GetKeyDown(KeyCode.Alpha4)) TrySelectCombatParticipant(panel, 3);
                    if (Input.GetKeyDown(KeyCode.Alpha5)) TrySelectCombatParticipant(panel, 4);
                    if (Input.GetKeyDown(KeyCode.Alpha6)) TrySelectCombatParticipant(panel, 5);
                }
            }
        }
        else
        {
            // Switching tokens is blocked while any token moves or the dice roll. As a result,
            // currentTokenIndex cannot change between a roll and its callback, which reads it for
            // GetOffset.
            bool anyMoving = false;
            foreach (Token t in boardManager.tokens)
                if (t.isMoving) { anyMoving = true; break; }

            if (!anyMoving && !DiceRoller.instance.isRolling)
            {
                if (Input.GetKeyDown(KeyCode.Alpha1)) SelectToken(0);
                if (Input.GetKeyDown(KeyCode.Alpha2)) SelectToken(1);
                if (Input.GetKeyDown(KeyCode.Alpha3)) SelectToken(2);
                if (Input.GetKeyDown(KeyCode.Alpha4)) SelectToken(3);
                if (Input.GetKeyDown(KeyCode.Alpha5)) SelectToken(4);
                if (Input.GetKeyDown(KeyCode.Alpha6)) SelectToken(5);
            }

            // Space is checked for the active token only, so it works even while the number keys
            // are locked by another token's movement.
            if (Input.GetKeyDown(KeyCode.Space))
            {
                Token token = boardManager.tokens[currentTokenIndex];

                if (token.isDead) return;
                if (token.isMoving) return;

                if (TokenOnBattleCell(token))
                {
                    // A token standing on a battle cell other than the recorded one becomes the
                    // triggering token for a fresh pending fight. The pending fight is then
                    // started straight away.
                    if (pendingCombatCell != token.currentCell)
                        SetPendingCombat(token.currentCell, token);
                    StartPendingCombat();
                    return;
                }
                if (TokenOnUpgradeCell(token))
                {
                    ApplyUpgrade(token.currentCell.upgradeCell, token);
                    return;
                }

                // SelectToken leaves the dice not ready when the token waits on a battle or
                // upgrade cell, so in that state this branch cannot roll.
                if (DiceRoller.instance.isReady && !DiceRoller.instance.isRolling)
                {
                    DiceRoller.instance.RollSequential(roll =>
                    {
                        // Statuses tick inside the roll callback, after the dice have been thrown.
                        // A stunned token therefore spends its roll without moving.
                        token.TickStatuses();
                        if (token.HasStatus(StatusType.Stun))
                        {
                            Debug.Log(token.tokenClass + " пропускает ход");
                            return;
                        }

                        int steps = token.ApplyMovementStatuses(roll);
                        Cell targetCell = boardManager.GetCellAfterSteps(token.currentCell, steps);

                        // Occupant lists are updated before the animation starts, so the token
                        // belongs to its target cell for the whole move.
                        token.currentCell.occupants.Remove(token);
                        targetCell.occupants.Add(token);

                        // The move callback runs Resolve first. The battle and upgrade checks
                        // after it read the cell's state once its event has been handled, and the
                        // dice come back only when neither check holds the token.
                        token.MoveToCell(targetCell, GetOffset(currentTokenIndex), () =>
                        {
                            CellEventResolver.Resolve(targetCell, token);
                            if (!TokenOnBattleCell(token) && !TokenOnUpgradeCell(token))
                                DiceRoller.instance.SetReady(true);
                            RefreshPendingCombat();
                            RefreshUpgradeButton();
                        });
                    });
                }
            }

            if (Input.GetKeyDown(KeyCode.T))
            {
                StartTestCombat();
            }
        } // ← закрывает else (не в бою)
    } // ← закрывает Update

    /// <summary>
    /// Debug fight started with the T key. It builds an EnemyConfig at runtime with 6 vitality and
    /// no dice and pits it against the active token. The end callback makes the dice ready again.
    /// </summary>
    void StartTestCombat()
    {
        Debug.Log("CombatManager: " + CombatManager.instance);
        Debug.Log("Token: " + boardManager.tokens[currentTokenIndex]);

        Token testToken = boardManager.tokens[currentTokenIndex];

        EnemyConfig testConfig = ScriptableObject.CreateInstance<EnemyConfig>();
        testConfig.enemyName = "Goblin";
        testConfig.vitality = 6;
        testConfig.dice = new DiceType[0];

        CombatManager.instance.StartCombat(testToken, testConfig, () =>
        {
            Debug.Log("Бой закончен");
            DiceRoller.instance.SetReady(true);
        }, -1);
    }

    // ======= Кнопка апгрейда =======

    bool UpgradeIsApplicable(UpgradeCell uc, Token token)
    {
        // The checks run in order: the cell exists and is available, then the player can pay, then
        // the per-type rules. The biser total counts as 0 without a BiserManager, so any positive
        // cost fails then; for example, cost 5 with 3 biser returns false.
        if (uc == null || !uc.IsAvailable()) return false;

        int biser = BiserManager.instance != null ? BiserManager.instance.GetTotal() : 0;
        if (biser < uc.cost) return false;

        switch (uc.upgradeType)
        {
            case UpgradeType.UpgradeDiceD3toD6:
                if (uc.diceSource == null) return false;
                // Applicable only while the token owns at least one die equal to diceSource.
                foreach (DiceType d in token.dice)
                    if (d == uc.diceSource) return true;
                return false;

            case UpgradeType.AddNewDice:
                return token.dice.Length < maxDicePerToken && uc.diceToAdd != null;

            // Unlocking needs a valid slot in lockedTokens that holds a token which is not yet
            // unlocked. Each failed step logs why.
            case UpgradeType.UnlockToken:
                {
                    Debug.Log("=== UnlockToken check ===");

                    // 1. Проверяем сам массив заблокированных фишек
                    if (boardManager.lockedTokens == null)
                    {
                        Debug.Log("lockedTokens = NULL");
                        return false;
                    }

                    Debug.Log("lockedTokens length: " + boardManager.lockedTokens.Length);
                    Debug.Log("tokenSlotIndex: " + uc.tokenSlotIndex);

                    // 2. Проверяем границы индекса
                    if (uc.tokenSlotIndex < 0 || uc.tokenSlotIndex >= boardManager.lockedTokens.Length)
                    {
                        Debug.Log("index OUT OF RANGE");
                        return false;
                    }

                    Token locked = boardManager.lockedTokens[uc.tokenSlotIndex];

                    // 3. Проверяем сам объект
                    if (locked == null)
                    {
                        Debug.Log("Token at index is NULL");
                        return false;
                    }

                    Debug.Log("isUnlocked: " + locked.isUnlocked);

                    // 4. Финальная проверка
                    return !locked.isUnlocked;
                }

            // Stat upgrades count as applicable only with a positive increase; a zero or negative
            // value disables them.
            case UpgradeType.IncreaseMaxVitality:
                    return uc.maxVitalityIncrease > 0;

            case UpgradeType.IncreaseMaxShakes:
                return uc.maxShakesIncrease > 0;

            // Any other upgrade type is never applicable.
            default:
                return false;
        }
    }

    /// <summary>
    /// A token counts as being on an upgrade cell only if that upgrade can be applied right now. An
    /// upgrade the player cannot afford does not hold the token, so its dice become ready.
    /// </summary>
    bool TokenOnUpgradeCell(Token token)
    {
        if (token == null || token.currentCell == null) return false;
        return UpgradeIsApplicable(token.currentCell.upgradeCell, token);
    }

    /// <summary>
    /// Controls the upgrade button for the active token. The button is hidden on cells without an
    /// upgrade and when the upgrade is already used. A free upgrade gets no button, and among free
    /// upgrades only IncreaseMaxVitality is applied automatically. Otherwise the button shows
    /// without an affordability check; ApplyUpgrade performs that check when the button is pressed.
    /// </summary>
    void RefreshUpgradeButton()
    {
        if (GameUI.instance == null) return;

        Token token = boardManager.tokens[currentTokenIndex];
        Cell cell = token.currentCell;

        if (cell == null || cell.upgradeCell == null)
        {
            GameUI.instance.ShowUpgradeButton(false, null);
            return;
        }

        UpgradeCell uc = cell.upgradeCell;

        // Уже использован — скрываем кнопку
        if (!string.IsNullOrEmpty(uc.upgradeId) &&
            UpgradeManager.instance != null &&
            UpgradeManager.instance.IsUsed(uc.upgradeId))
        {
            GameUI.instance.ShowUpgradeButton(false, null);
            return;
        }

        // Нет цены → применить автоматически
        if (uc.cost <= 0)
        {
            GameUI.instance.ShowUpgradeButton(false, null);
            if (uc.upgradeType == UpgradeType.IncreaseMaxVitality)
                ApplyUpgrade(uc, token);
            return;
        }

        GameUI.instance.ShowUpgradeButton(true, uc);
    }

    // Вызывается кнопкой UpgradeButton в Inspector
    public void StartPendingUpgrade()
    {
        Token token = boardManager.tokens[currentTokenIndex];
        if (token == null || token.currentCell == null) return;
        ApplyUpgrade(token.currentCell.upgradeCell, token);
    }

    /// <summary>
    /// Hides the button, then checks applicability again, including cost. Each type then applies
    /// its effect, spends biser, refreshes the biser display and calls Consume. Token-bound types
    /// pass the token's index and global ones pass -1. Every exit, whether applied or rejected,
    /// makes the dice ready so play can go on.
    /// </summary>
    void ApplyUpgrade(UpgradeCell uc, Token token)
    {
        // Скрываем кнопку сразу при активации
        if (GameUI.instance != null) GameUI.instance.ShowUpgradeButton(false, null);

        if (!UpgradeIsApplicable(uc, token))
        {
            DiceRoller.instance.SetReady(true);
            return;
        }

        int biser = BiserManager.instance != null ? BiserManager.instance.GetTotal() : 0;
        if (biser < uc.cost)
        {
            Debug.Log("Не хватает бисера: нужно " + uc.cost + ", есть " + biser);
            DiceRoller.instance.SetReady(true);
            return;
        }

        // IndexOf gives -1 if the token is not in boardManager.tokens, and that value is then
        // passed to Consume.
        int tokenIndex = System.Array.IndexOf(boardManager.tokens, token);

        switch (uc.upgradeType)
        {
            case UpgradeType.UpgradeDiceD3toD6:
                for (int i = 0; i < token.dice.Length; i++)
                {
                    if (token.dice[i] == uc.diceSource)
                    {
                        token.dice[i] = uc.diceResult;
                        break;
                    }
                }
                BiserManager.instance.SpendBiser(uc.cost);
                if (GameUI.instance != null) GameUI.instance.RefreshBiser(BiserManager.instance.GetTotal());
                // The roller gets the changed dice array, so the next roll uses the upgraded set.
                DiceRoller.instance.SetDice(token.dice);
                uc.Consume(tokenIndex);
                break;

            case UpgradeType.AddNewDice:
                System.Array.Resize(ref token.dice, token.dice.Length + 1);
                token.dice[token.dice.Length - 1] = uc.diceToAdd;
                BiserManager.instance.SpendBiser(uc.cost);
                if (GameUI.instance != null) GameUI.instance.RefreshBiser(BiserManager.instance.GetTotal());
                DiceRoller.instance.SetDice(token.dice);
                uc.Consume(tokenIndex);
                break;

            case UpgradeType.UnlockToken:
                boardManager.UnlockToken(uc.tokenSlotIndex);
                BiserManager.instance.SpendBiser(uc.cost);
                if (GameUI.instance != null) GameUI.instance.RefreshBiser(BiserManager.instance.GetTotal());
                uc.Consume(-1);
                break;

            case UpgradeType.IncreaseMaxVitality:
                token.maxVitality += uc.maxVitalityIncrease;
                // The maximum and the current vitality are both raised by the same amount.
                token.Heal(uc.maxVitalityIncrease);
                BiserManager.instance.SpendBiser(uc.cost);
                if (GameUI.instance != null) GameUI.instance.RefreshBiser(BiserManager.instance.GetTotal());
                uc.Consume(tokenIndex);
                break;

            case UpgradeType.IncreaseMaxShakes:
                CombatManager.instance.maxShakePoints += uc.maxShakesIncrease;
                BiserManager.instance.SpendBiser(uc.cost);
                if (GameUI.instance != null) GameUI.instance.RefreshBiser(BiserManager.instance.GetTotal());
                uc.Consume(-1);
                break;
        }

        if (AudioManager.instance != null) AudioManager.instance.PlayUpgrade();
        DiceRoller.instance.SetReady(true);
        Debug.Log("Апгрейд применён: " + uc.upgradeType);
    }


    // Методы
    public void SelectToken(int i)
    {
        if (i >= boardManager.tokens.Length) return;

        Token token = boardManager.tokens[i];
        if (token.isDead)
        {
            Debug.Log(token.tokenClass + " мёртв");
            return;
        }
        if (token.HasStatus(StatusType.Stun))
        {
            Debug.Log(token.tokenClass + " оглушён");
            return;
        }

        DiceRoller.instance.SetReady(false);
        DiceRoller.instance.SetDice(token.dice);
        currentTokenIndex = i;
        Debug.Log("Выбрана фишка: " + token.tokenClass);

        if (GameUI.instance != null) GameUI.instance.OnTokenSelected(i);
        RefreshPendingCombat();  // пересчитать участников под НОВУЮ выбранную фишку

        // Если фишка стоит на боевой клетке — ждём решения игрока, кубы не трогаем
        bool onBattle = TokenOnBattleCell(token);
        bool onUpgrade = TokenOnUpgradeCell(token);
        if (!onBattle && !onUpgrade)
            DiceRoller.instance.SetReady(true);

        RefreshUpgradeButton();
    }


/// <summary>
/// Simpler roll-and-move path. Statuses tick before the roll, the dice are made ready just before
/// rolling, and after the move only the cell event is resolved, with no battle, upgrade or
/// readiness handling.
/// </summary>
void RollAndMove()
    {
        Token token = boardManager.tokens[currentTokenIndex];
        if (token.isMoving) return;

        token.TickStatuses();

        if (token.HasStatus(StatusType.Stun))
        {
            Debug.Log(token.tokenClass + " пропускает ход (Stun)");
            return;
        }

        DiceRoller.instance.SetReady(true);
        DiceRoller.instance.Roll(roll =>
        {
            // Модификация хода статусами
            int steps = token.ApplyMovementStatuses(roll);
            Debug.Log("Выпало: " + roll + " -> идёт на: " + steps);

            Cell targetCell = boardManager.GetCellAfterSteps(token.currentCell, steps);

            token.currentCell.occupants.Remove(token);
            targetCell.occupants.Add(token);

            token.MoveToCell(targetCell, GetOffset(currentTokenIndex), () =>
            {
                CellEventResolver.Resolve(targetCell, token);
                Debug.Log("Фишка " + token.tokenClass + " -> клетка " + targetCell.index);
            });
        });
    }

    /// <summary>
    /// Gives each token slot a fixed offset within a cell so tokens sharing a cell do not overlap.
    /// Slots 0–5 get corner or side positions and any higher index gets the centre. For example,
    /// slot 2 gives (-0.3, 0, 0.3) and slot 7 gives Vector3.zero.
    /// </summary>
    public Vector3 GetOffset(int i)
    {
        Vector3[] offsets = new Vector3[]{
            new Vector3(-0.3f, 0f, -0.3f),
            new Vector3( 0.3f, 0f, -0.3f),
            new Vector3(-0.3f, 0f,  0.3f),
            new Vector3( 0.3f, 0f,  0.3f),
            new Vector3(-0.3f, 0f,  0.0f),
            new Vector3( 0.3f, 0f,  0.0f)
        };
        return i < offsets.Length ? offsets[i] : Vector3.zero;
    }

    // Запоминает боевую клетку и фишку, из-за которой начался бой.
    public void SetPendingCombat(Cell cell, Token triggeringToken)
    {
        // Any earlier pending fight is replaced, not merged.
        pendingCombatCell = cell;
        pendingTriggeringToken = triggeringToken;
        RefreshPendingCombat();
    }

    /// <summary>
    /// Does nothing while no fight is pending. The participants are rebuilt from the pending cell's
    /// combat range, and the triggering token is put first if it is alive and missing. All
    /// participants are highlighted, but the fight button appears only while the active token
    /// stands on a battle cell.
    /// </summary>
    void RefreshPendingCombat()
    {
        if (pendingCombatCell == null) return;

        pendingParticipants = boardManager.GetTokensInCombatRange(pendingCombatCell);

        // triggeringToken — фишка, из-за которой бой начался. Она может уже уйти
        // на соседнюю клетку, но всё ещё считается участником этого боя.
        if (pendingTriggeringToken != null && !pendingTriggeringToken.isDead
            && !pendingParticipants.Contains(pendingTriggeringToken))
            pendingParticipants.Insert(0, pendingTriggeringToken);

        if (GameUI.instance == null) return;

        Token activeToken = boardManager.tokens[currentTokenIndex];
        bool showButton = TokenOnBattleCell(activeToken);
        // Если фишка всё ещё на боевой клетке — обновляем pendingCombatCell
        if (showButton) pendingCombatCell = activeToken.currentCell;

        GameUI.instance.tokenPanel.HighlightCombatParticipants(pendingParticipants);
        GameUI.instance.ShowFightButton(showButton, showButton ? pendingParticipants : null);
    }

    // Кнопка FightButton в Inspector → FightButtonUI.OnClick → GameManager.StartPendingCombat()
    public void StartPendingCombat()
    {
        // Takes a snapshot of the cell and participants, then clears all pending fields before the
        // fight starts. With them cleared, any RefreshPendingCombat called during the fight
        // returns at once.
        if (pendingCombatCell == null) return;

        // Обновляем участников на момент клика (между кликом и боем могли набежать новые)
        RefreshPendingCombat();

        Cell cellToFight = pendingCombatCell;
        System.Collections.Generic.List<Token> participants = pendingParticipants;

        pendingCombatCell = null;
        pendingParticipants = null;
        pendingTriggeringToken = null;

        if (GameUI.instance != null)
        {
            GameUI.instance.ShowFightButton(false, null);
            GameUI.instance.tokenPanel.SetupForCombat(participants);
        }

        CombatManager.instance.StartGroupCombat(participants, cellToFight, () =>
        {
            Debug.Log("Групповой бой завершён");

            if (GameUI.instance != null)
                GameUI.instance.tokenPanel.RestoreFromCombat();

            // SetReady(true) runs after this, so the dice become ready even if the chosen token
            // stands on a battle or upgrade cell.
            AutoSelectLivingToken();
            DiceRoller.instance.SetReady(true);
        });
    }

    /// <summary>
    /// Selects the first token in array order that is alive and not stunned. If there is none, the
    /// selection stays as it was.
    /// </summary>
    void AutoSelectLivingToken()
    {
        for (int i = 0; i < boardManager.tokens.Length; i++)
        {
            Token t = boardManager.tokens[i];
            if (!t.isDead && !t.HasStatus(StatusType.Stun))
            {
                SelectToken(i);
                break;
            }
        }
    }

    // Логическая проверка — все мертвы (визуал — в GameUI.GameOverRoutine)
    public void CheckGameOver()
    {
        foreach (Token t in boardManager.tokens)
            if (!t.isDead) return;

        Debug.Log("=== GAME OVER — все фишки погибли ===");
    }

    // Фишка на боевой клетке, если на её клетке есть живой враг.
    bool TokenOnBattleCell(Token token)
    {
        if (token == null || token.currentCell == null) return false;
        foreach (EnemyToken e in token.currentCell.enemies)
            if (!e.isDead) return true;
        return false;
    }

    // Хелперы выделения боевых участников/врагов. Клавиши 1-6 в режиме боя:
    // удерживать Shift — выбор цели-врага, иначе — выбор участника боя (фишки).

    void TrySelectCombatParticipant(TokenPanelUI panel, int index)
    {
        if (panel == null) return;
        panel.SelectCombatParticipant(index);
    }

    /// <summary>
    /// Ignores a null panel, a negative index, an empty slot or a dead enemy. CombatManager
    /// switches the target before the panel moves its highlight.
    /// </summary>
    void TrySelectEnemy(EnemyPanelUI panel, int index)
    {
        if (panel == null) return;
        if (index < 0) return;
        EnemyToken e = panel.GetEnemyAt(index);
        if (e == null || e.isDead) return;
        CombatManager.instance.SelectEnemy(e);
        panel.UpdateSelection(index);
    }
}

/// <summary>
/// Plain data holder that pairs a name, a kill count and a colour, with no behaviour of its own.
/// </summary>
public class GameOverStat
{
    public string name;
    public int enemiesKilled;
    public Color tokenColor;
}
