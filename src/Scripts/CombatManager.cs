/*
 * Runs dice combat between player tokens and enemies, either against one enemy through StartCombat
 * or against every enemy in a cell through StartGroupCombat. In each round a coroutine waits for
 * Space (which Update turns into clearing waitingForSpace), then CombatRound rolls both
 * DiceRollers and opens a short shake window in which Shake can reroll the player die. The loser
 * of the roll takes the difference as damage. Fields shared across the coroutines hold the current
 * token, the enemy, its vitality and the round flags, plus per-token damage and kill tallies that
 * BuildStats and BuildGameOverStats turn into result screens.
 */
using UnityEngine;
using System.Collections;

public class CombatManager : MonoBehaviour
{
    /// <summary>
    /// Awake assigns this, so it points at the most recently awakened manager.
    /// </summary>
    public static CombatManager instance;

    [Header("Кубики")]
    public DiceRoller playerDiceRoller;
    public DiceRoller enemyDiceRoller;

    Token currentToken;
    EnemyConfig currentEnemy;
    EnemyToken currentEnemyToken;
    /// <summary>
    /// Working copy of the current enemy's health. When an EnemyToken is the target, each hit is
    /// also written back to that token's currentVitality.
    /// </summary>
    int enemyVitality;

    /// <summary>
    /// Set by the player roll callback. Shake clears it and overwrites playerRoundRoll, which makes
    /// CombatRound's do-while wait for the reroll.
    /// </summary>
    bool playerRoundDone;
    int playerRoundRoll;

    /// <summary>
    /// Invoked only at the end of CombatRoutine, after the result screen is dismissed; it is not
    /// invoked when every token is dead.
    /// </summary>
    System.Action onCombatEnd;

    /// <summary>
    /// In group combat this is the enemy being fought; it becomes null once the cell has no enemies
    /// left.
    /// </summary>
    EnemyToken selectedEnemyToken; // выбранный враг

    [Header("Тряска стола")]
    public int shakePoints = 3;           // очков тряски на бой (дефолт)
    public int maxShakePoints = 6;        // максимум тряски
    public float shakeWindowDuration = 0.5f; // окно для тряски после броска
    /// <summary>
    /// True only while CombatRound's shake window is open.
    /// </summary>
    bool playerCanShake = false;          // можно ли трясти прямо сейчас

    public int CurrentEnemyVitality => enemyVitality;
    /// <summary>
    /// True while a combat routine is waiting for Space before the next roll; the selection methods
    /// only act during this wait.
    /// </summary>
    public bool waitingForPlayerRoll => waitingForSpace;

    void Awake()
    {
        instance = this;
    }

    public Token CurrentCombatToken => currentToken;

    // Выбор участника во время боя.
    public void SelectCombatParticipant(Token t)
    {
        // Switching is refused once the round is rolling, so a round always finishes with the
        // token that started it.
        if (!waitingForSpace) return;
        if (t == null || t.isDead) return;
        currentToken = t;
        playerDiceRoller.SetDice(t.dice);
        if (GameUI.instance != null)
            GameUI.instance.healthDisplay.Refresh(t.vitality, 0.3f);
    }
    public bool combatActive = false;
    bool waitingForSpace = false;

    void Update()
    {
        if (!combatActive) return;
        // Space either releases the round wait or, during an open shake window with points left,
        // shakes; at any other time it does nothing.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            if (waitingForSpace)
                waitingForSpace = false;
            else if (playerCanShake && shakePoints > 0)
                Shake();
        }
    }

    /// <summary>
    /// A startVitality of zero or less means full health: the default -1 gives enemy.vitality,
    /// while 4 resumes a wounded enemy at 4.
    /// </summary>
    public void StartCombat(Token token, EnemyConfig enemy, System.Action onEnd, int startVitality = -1)
    {
        currentToken = token;
        currentEnemy = enemy;
        // Single combat has no EnemyToken, so damage stays in enemyVitality and is not written
        // back to any token.
        currentEnemyToken = null;
        enemyVitality = startVitality <= 0 ? enemy.vitality : startVitality;
        onCombatEnd = onEnd;
        combatActive = true;
        shakePoints = maxShakePoints;
        // Damage tallies restart with each fight, but enemyKills is never cleared, so kill counts
        // keep adding up across fights for BuildGameOverStats.
        damageDealt.Clear();

        playerDiceRoller.SetDice(token.dice);
        enemyDiceRoller.SetDice(enemy.dice);
        playerDiceRoller.ResetToDisplay();
        enemyDiceRoller.ResetToDisplay();

        Debug.Log($"=== БОЙ: {token.tokenClass} vs {enemy.enemyName} ===");
        if (AudioManager.instance != null) AudioManager.instance.PlayCombatStart();

        if (GameUI.instance != null)
        {
            GameUI.instance.RefreshShakePoints(shakePoints);
            GameUI.instance.enemyHealthDisplay.SetInstant(enemyVitality);
        }

        StartCoroutine(CombatRoutine());
    }

    IEnumerator CombatRoutine()
    {
        // currentToken can change inside CombatRound when the fighting token dies, so the
        // condition is checked against the replacement token.
        while (currentToken.vitality > 0 && enemyVitality > 0)
        {
            Debug.Log("Нажми пробел чтобы бросить кубики");

            // Выделяем активного участника (панель показывает номер 1 / 2)
            if (GameUI.instance != null)
            {
                TokenPanelUI panel = GameUI.instance.tokenPanel;
                if (panel != null)
                {
                    // A negative index means the token has no panel slot, and the highlight is
                    // left unchanged.
                    int idx = panel.GetPanelIndex(currentToken);
                    if (idx >= 0) panel.UpdateSelection(idx);
                }
                GameUI.instance.healthDisplay.Refresh(currentToken.vitality);
            }

            waitingForSpace = true;
            // Resumes after Update clears waitingForSpace on Space.
            yield return new WaitUntil(() => !waitingForSpace);

            yield return StartCoroutine(CombatRound());
            yield return new WaitForSeconds(0.5f);
        }

        // The outcome is captured before EndCombat runs.
        bool win = enemyVitality <= 0;
        EndCombat();

        // When every board token is dead, only the game-over screen is shown and onCombatEnd is
        // skipped.
        if (AreAllTokensDead())
        {
            if (GameUI.instance != null && GameUI.instance.gameOverUI != null)
                GameUI.instance.gameOverUI.Show(BuildGameOverStats());
            yield break;
        }

        if (GameUI.instance != null && GameUI.instance.combatResultUI != null)
        {
            bool dismissed = false;
            // Stats cover only currentToken, which may be the replacement chosen after the
            // original fighter died.
            GameUI.instance.combatResultUI.Show(win, BuildStats(new System.Collections.Generic.List<Token> { currentToken }),
                () => dismissed = true);
            yield return new WaitUntil(() => dismissed);
        }

        if (onCombatEnd != null) onCombatEnd();
    }

    /// <summary>
    /// Used by both combat routines: rolls, shake window, then damage from the difference of the
    /// two results.
    /// </summary>
    IEnumerator CombatRound()
    {
        Debug.Log("--- Новый раунд ---");

        playerRoundDone = false;
        playerRoundRoll = -1;

        bool     enemyDone = false;
        int      enemyRoll = -1;

        if (AudioManager.instance != null) AudioManager.instance.PlayDiceRollCombat();
        // Both dice start at once, and each callback records its result and raises its done flag.
        playerDiceRoller.Roll(result => { playerRoundRoll = result; playerRoundDone = true; });
        enemyDiceRoller.Roll(result => { enemyRoll = result; enemyDone = true; });

        // Ждём пока оба бросили (тряска сбрасывает playerRoundDone → нужен повторный бросок)
        do
        {
            // After a shake only the player flag is false again, because enemyDone stays true.
            yield return new WaitUntil(() => playerRoundDone && enemyDone);

            // Окно для тряски после броска (кнопка — только если есть очки)
            playerCanShake = true;
            if (GameUI.instance != null && shakePoints > 0) GameUI.instance.ShowShakeButton(true);
            // If a shake's reroll is still running when the window closes, playerRoundDone is
            // false, so the loop waits for the new result and opens another window. If the reroll
            // already finished, the round goes on with it.
            yield return new WaitForSeconds(shakeWindowDuration);
            playerCanShake = false;
            if (GameUI.instance != null) GameUI.instance.ShowShakeButton(false);
        }
        while (!playerRoundDone);

        yield return new WaitForSeconds(1f);

        playerDiceRoller.ResetToDisplay();
        enemyDiceRoller.ResetToDisplay();

        // Example: player 5, enemy 2 gives diff 3 and the enemy loses 3. Player 2, enemy 6 gives
        // diff -4 and the token takes 4. Equal rolls are a draw with no damage.
        int diff = playerRoundRoll - enemyRoll;
        Debug.Log($"Игрок: {playerRoundRoll} Враг: {enemyRoll} Разница: {diff}");

        // diff > 0 = победа игрока, diff < 0 = победа врага
        if (diff > 0)
        {
            enemyVitality = enemyVitality - diff;
            // Writing back lets SelectEnemy and the group routine reload this enemy's health
            // later.
            if (currentEnemyToken != null) currentEnemyToken.currentVitality = enemyVitality;
            Debug.Log($"{currentEnemy.enemyName} получил {diff} урона, HP: {enemyVitality}");
            if (GameUI.instance != null) GameUI.instance.RefreshEnemyHealth(enemyVitality);
            if (AudioManager.instance != null) AudioManager.instance.PlayEnemyDamage();
            int prev;
            // TryGetValue leaves prev at 0 for a token's first hit, so the entry starts at diff.
            damageDealt.TryGetValue(currentToken, out prev);
            damageDealt[currentToken] = prev + diff;
            // The kill is credited to the token that dealt the final blow.
            if (enemyVitality <= 0)
            {
                int kills;
                enemyKills.TryGetValue(currentToken, out kills);
                enemyKills[currentToken] = kills + 1;
            }
        }
        else if (diff < 0)
        {
            currentToken.TakeDamage(Mathf.Abs(diff));
            Debug.Log($"{currentToken.tokenClass} получил {Mathf.Abs(diff)} урона");

            // The dead token is replaced with the first alive one in the panel, so the same fight
            // can continue with another token.
            if (currentToken.vitality <= 0)
            {
                currentToken.Die();
                GameManager.instance.CheckGameOver();
                // Переключаемся на следующего живого токена
                SelectNextAliveToken();
            }
        }
        else
        {
            Debug.Log("Ничья");
            if (AudioManager.instance != null) AudioManager.instance.PlayCombatDraw();
        }
    }

    /// <summary>
    /// Cleanup for single combat only. The group routine repeats these steps inline.
    /// </summary>
    void EndCombat()
    {
        combatActive = false;
        playerDiceRoller.Hide();
        enemyDiceRoller.Hide();
        // Any Stun on the token that finished the fight is removed.
        if (currentToken != null) currentToken.RemoveStatus(StatusType.Stun);

        if (currentToken.vitality <= 0)
        {
            // CombatRound may already have called Die on this token, so Die is only called if
            // isDead is still false.
            if (!currentToken.isDead) currentToken.Die();
            Debug.Log("=== ПОРАЖЕНИЕ ===");
            GameManager.instance.CheckGameOver();
        }
        else
        {
            Debug.Log("=== ПОБЕДА! ===");
        }
    }

    // Переключается на первого живого токена в панели.
    // Вызывается когда текущий токен погиб в бою.
    void SelectNextAliveToken()
    {
        // When there is no panel or no alive token, currentToken stays the dead one, and the
        // combat loops end on its zero vitality.
        if (GameUI.instance == null) return;
        TokenPanelUI panel = GameUI.instance.tokenPanel;
        if (panel == null) return;

        Token alive = panel.GetFirstAlive();
        if (alive == null) return;

        currentToken = alive;
        playerDiceRoller.SetDice(alive.dice);

        int idx = panel.GetPanelIndex(alive);
        if (idx >= 0) panel.UpdateSelection(idx);

        GameUI.instance.healthDisplay.Refresh(alive.vitality, 0.3f);
    }

    // -------------------------------------------------------
    // Выбор врага (в групповом бою)
    // -------------------------------------------------------
    public void SelectEnemy(EnemyToken e)
    {
        if (!waitingForSpace) return;
        if (e == null || e.isDead) return;

        selectedEnemyToken = e;
        currentEnemyToken  = e;
        currentEnemy       = e.config;
        // Health is loaded from the token, so each enemy keeps its own damage while the player
        // switches targets.
        enemyVitality      = e.currentVitality;
        enemyDiceRoller.SetDice(e.config.dice);

        if (GameUI.instance != null)
            GameUI.instance.enemyHealthDisplay.SetInstant(enemyVitality);
    }

    // -------------------------------------------------------
    // Групповой бой — несколько участников сражаются с несколькими врагами.
    // Пробел → раунд с текущим выбранным врагом.
    // -------------------------------------------------------
    public void StartGroupCombat(System.Collections.Generic.List<Token> participants,
                                  Cell battleCell,
                                  System.Action onComplete)
    {
        // Returns at once; the end of the fight is signalled through onComplete, which the routine
        // does not call when the final boss dies or every token is dead.
        StartCoroutine(GroupCombatRoutine(participants, battleCell, onComplete));
    }

    IEnumerator GroupCombatRoutine(System.Collections.Generic.List<Token> participants,
                                    Cell battleCell,
                                    System.Action onComplete)
    {
        // Берём первого живого участника как атакующего
        currentToken = null;
        foreach (Token t in participants)
        {
            // The attacker is the first participant that is not dead and has vitality above zero.
            if (!t.isDead && t.vitality > 0) { currentToken = t; break; }
        }
        // With no living participant or no enemies, onComplete is invoked right away and no fight
        // starts.
        if (currentToken == null || battleCell.enemies.Count == 0)
        {
            if (onComplete != null) onComplete();
            yield break;
        }

        // Есть ли в клетке финальный босс.
        bool isBoss = false;
        // isBoss only decides whether the combat result screen appears before game over.
        foreach (EnemyToken e in battleCell.enemies)
        {
            if (e.config != null && e.config.isFinalBoss) { isBoss = true; break; }
        }
        bool finalBossKilled = false;

        // Первый враг — выбранный
        selectedEnemyToken = battleCell.enemies[0];
        currentEnemyToken  = selectedEnemyToken;
        currentEnemy       = selectedEnemyToken.config;
        enemyVitality      = selectedEnemyToken.currentVitality;

        combatActive = true;
        shakePoints  = maxShakePoints;
        damageDealt.Clear();
        // Clears BiserManager's combat log at fight start; BuildStats later reads per-token biser
        // from BiserManager.
        if (BiserManager.instance != null) BiserManager.instance.ClearCombatLog();

        playerDiceRoller.SetDice(currentToken.dice);
        enemyDiceRoller.SetDice(selectedEnemyToken.config.dice);
        playerDiceRoller.ResetToDisplay();
        enemyDiceRoller.ResetToDisplay();

        if (GameUI.instance != null)
        {
            GameUI.instance.RefreshShakePoints(shakePoints);
            GameUI.instance.enemyHealthDisplay.SetInstant(enemyVitality);
            if (GameUI.instance.enemyPanel != null)
            {
                GameUI.instance.enemyPanel.Setup(battleCell.enemies);
                GameUI.instance.enemyPanel.UpdateSelection(0);
            }
        }

        Debug.Log("=== ГРУППОВОЙ БОЙ начат ===");
        if (AudioManager.instance != null) AudioManager.instance.PlayCombatStart();

        // The loop ends when the current token is dead with no replacement or when the cell's
        // enemy list is empty.
        while (currentToken != null && currentToken.vitality > 0 && battleCell.enemies.Count > 0)
        {
            // Новый раунд — обновляем куб на актуальный (токен мог поменяться, враг — умереть)
            playerDiceRoller.SetDice(currentToken.dice);
            if (selectedEnemyToken != null)
                enemyDiceRoller.SetDice(selectedEnemyToken.config.dice);

            if (GameUI.instance != null)
            {
                TokenPanelUI panel = GameUI.instance.tokenPanel;
                if (panel != null)
                {
                    int idx = panel.GetPanelIndex(currentToken);
                    if (idx >= 0) panel.UpdateSelection(idx);
                }
                GameUI.instance.healthDisplay.Refresh(currentToken.vitality);
                GameUI.instance.enemyHealthDisplay.Refresh(enemyVitality);
            }

            waitingForSpace = true;
            yield return new WaitUntil(() => !waitingForSpace);

            yield return StartCoroutine(CombatRound());

            // When the last enemy dies or all tokens are dead, the dice are hidden at once instead
            // of pausing 0.5 seconds.
            bool enemyKilled = enemyVitality <= 0 && battleCell.enemies.Count == 1;
            bool playersDead = AreAllTokensDead();
            if (enemyKilled || playersDead)
            {
                playerDiceRoller.Hide();
                enemyDiceRoller.Hide();
            }
            else
            {
                yield return new WaitForSeconds(0.5f);
            }

            // Враг побеждён — убираем и переключаемся на следующего (если есть)
            if (enemyVitality <= 0)
            {
                // The removed enemy is always the selected one, since that is the enemy
                // CombatRound damaged.
                EnemyToken killed = selectedEnemyToken;

                // Гарантируем смерть.
                if (killed != null && !killed.isDead) killed.Die();
                if (killed != null && killed.config != null && killed.config.isFinalBoss) finalBossKilled = true;

                // Авто-сбор бисера с убитого врага.
                if (killed != null && killed.config != null && killed.config.biserReward > 0 && BiserManager.instance != null)
                {
                    // Reward collection is keyed by the enemy's persistentId and credited to the
                    // token that made the kill; the biser UI is refreshed only when something was
                    // collected.
                    int collected = BiserManager.instance.TryCollect(killed.persistentId,
                                                                     killed.config.biserReward,
                                                                     currentToken);
                    if (collected > 0 && GameUI.instance != null)
                        GameUI.instance.RefreshBiser(BiserManager.instance.GetTotal());
                }

                // Removing the enemy shrinks battleCell.enemies, which drives both the loop
                // condition and the victory check.
                battleCell.enemies.Remove(killed);

                if (GameUI.instance != null && GameUI.instance.enemyPanel != null)
                {
                    int ki = GameUI.instance.enemyPanel.GetPanelIndex(killed);
                    if (ki >= 0) GameUI.instance.enemyPanel.MarkDead(ki);
                }

                if (battleCell.enemies.Count > 0)
                {
                    // The next target is whatever is now first in the cell's list.
                    selectedEnemyToken = battleCell.enemies[0];
                    currentEnemyToken  = selectedEnemyToken;
                    currentEnemy       = selectedEnemyToken.config;
                    enemyVitality      = selectedEnemyToken.currentVitality;
                    enemyDiceRoller.SetDice(selectedEnemyToken.config.dice);
                    if (GameUI.instance != null)
                    {
                        // SetInstant — переключение врага должно быть мгновенным,
                        // без длинного «отказа» полоски от старого значения.
                        GameUI.instance.enemyHealthDisplay.SetInstant(enemyVitality);
                        if (GameUI.instance.enemyPanel != null)
                        {
                            int ni = GameUI.instance.enemyPanel.GetPanelIndex(selectedEnemyToken);
                            if (ni >= 0) GameUI.instance.enemyPanel.UpdateSelection(ni);
                        }
                    }
                    Debug.Log($"Следующий враг: {selectedEnemyToken.config.enemyName}");
                }
                else
                {
                    selectedEnemyToken = null;
                    Debug.Log("Все враги побеждены!");
                }
            }
        }

        combatActive = false;
        playerDiceRoller.Hide();
        enemyDiceRoller.Hide();
        // Any Stun on the last fighting token is removed, as in EndCombat.
        if (currentToken != null) currentToken.RemoveStatus(StatusType.Stun);

        // Victory means the cell's enemy list was emptied; any remaining enemy counts as defeat.
        if (battleCell.enemies.Count == 0)
        {
            Debug.Log("=== ПОБЕДА! ===");
            // После победы над финальным боссом обычный звук победы не играет
            if (!finalBossKilled && AudioManager.instance != null)
                AudioManager.instance.PlayCombatVictory();
        }
        else
        {
            Debug.Log("=== ПОРАЖЕНИЕ ===");
            if (AudioManager.instance != null) AudioManager.instance.PlayCombatDefeat();
            // Participants left at zero vitality but not yet marked dead are killed here; those
            // already handled in CombatRound are skipped.
            foreach (Token t in participants)
            {
                if (t.vitality <= 0 && !t.isDead)
                {
                    t.Die();
                    GameManager.instance.CheckGameOver();
                }
            }
        }

        if (GameUI.instance != null && GameUI.instance.enemyPanel != null)
            GameUI.instance.enemyPanel.Clear();

        bool allEnemiesDead = battleCell.enemies.Count == 0;

        // The final boss path shows the victory screen and returns without calling onComplete.
        if (finalBossKilled && allEnemiesDead)
        {
            // Final boss defeated: skip the combat result UI and show the victory screen.
            if (GameUI.instance != null && GameUI.instance.victoryUI != null)
                GameUI.instance.victoryUI.Show(BuildStats(participants));
            yield break;
        }
        else if (AreAllTokensDead())
        {
            // In a boss fight show CombatResultUI (per-token battle stats) first, then GameOver
            if (isBoss && GameUI.instance != null && GameUI.instance.combatResultUI != null)
            {
                // In a boss fight the result screen must be dismissed before game over is shown.
                bool dismissed = false;
                GameUI.instance.combatResultUI.Show(false, BuildStats(participants), () => dismissed = true);
                yield return new WaitUntil(() => dismissed);
            }
            if (GameUI.instance != null && GameUI.instance.gameOverUI != null)
                GameUI.instance.gameOverUI.Show(BuildGameOverStats());
            yield break;
        }
        else
        {
            if (GameUI.instance != null && GameUI.instance.combatResultUI != null)
            {
                // allEnemiesDead decides whether the result screen shows a win or a loss.
                bool dismissed = false;
                GameUI.instance.combatResultUI.Show(allEnemiesDead, BuildStats(participants),
                    () => dismissed = true);
                yield return new WaitUntil(() => dismissed);
            }
        }

        // Only reached when the fight ended without the final boss dying and with at least one
        // token alive.
        if (onComplete != null) onComplete();
    }

    // Accumulators filled during combat rounds.
    System.Collections.Generic.Dictionary<Token, int> damageDealt  = new System.Collections.Generic.Dictionary<Token, int>();
    /// <summary>
    /// Filled in CombatRound when a hit drops an enemy to zero, and read by BuildGameOverStats.
    /// </summary>
    System.Collections.Generic.Dictionary<Token, int> enemyKills   = new System.Collections.Generic.Dictionary<Token, int>();

    /// <summary>
    /// Builds one entry for each token passed in. Damage defaults to 0 for tokens that never hit.
    /// </summary>
    System.Collections.Generic.List<CombatTokenStat> BuildStats(System.Collections.Generic.List<Token> tokens)
    {
        var result = new System.Collections.Generic.List<CombatTokenStat>();
        foreach (Token t in tokens)
        {
            int dmg;
            damageDealt.TryGetValue(t, out dmg);
            int biser = BiserManager.instance != null ? BiserManager.instance.GetCombatBiser(t) : 0;
            Renderer rend = t.GetComponentInChildren<Renderer>();
            // The colour comes from the first child Renderer's shared material, or white when
            // there is none.
            Color col = rend != null ? rend.sharedMaterial.color : Color.white;
            result.Add(new CombatTokenStat
            {
                name         = t.tokenClass.ToString(),
                damageDealt  = dmg,
                biserEarned  = biser,
                survived     = !t.isDead && t.vitality > 0,
                tokenColor   = col
            });
        }
        return result;
    }

    /// <summary>
    /// Checks every token on the board, not only combat participants. It returns false without a
    /// GameManager and true for an empty token list.
    /// </summary>
    bool AreAllTokensDead()
    {
        if (GameManager.instance == null) return false;
        foreach (Token t in GameManager.instance.boardManager.tokens)
            if (!t.isDead) return false;
        return true;
    }

    /// <summary>
    /// Lists every board token with its kill count, which defaults to 0.
    /// </summary>
    System.Collections.Generic.List<GameOverStat> BuildGameOverStats()
    {
        var result = new System.Collections.Generic.List<GameOverStat>();
        foreach (Token t in GameManager.instance.boardManager.tokens)
        {
            int kills;
            enemyKills.TryGetValue(t, out kills);
            Renderer rend = t.GetComponentInChildren<Renderer>();
            Color col = rend != null ? rend.sharedMaterial.color : Color.white;
            result.Add(new GameOverStat
            {
                name           = t.tokenClass.ToString(),
                enemiesKilled  = kills,
                tokenColor     = col
            });
        }
        return result;
    }

    // -------------------------------------------------------
    // Тряска стола
    // -------------------------------------------------------
    public void TriggerShake()
    {
        // Entry point for the shake button, with the same checks as the Space key.
        Shake();
    }

    void Shake()
    {
        // Shaking needs an open window and points left, and is refused while the player die is
        // still rolling, so rerolls cannot stack.
        if (!playerCanShake || shakePoints <= 0) return;
        if (playerDiceRoller.isRolling) return;

        // Clearing the flag before ShakeRoll makes CombatRound wait for the reroll's result.
        playerRoundDone = false;
        shakePoints--;
        Debug.Log($"Тряска! Осталось трясок: {shakePoints}");
        if (GameUI.instance != null)
        {
            GameUI.instance.RefreshShakePoints(shakePoints);
            // The button is hidden as soon as the last point is spent.
            GameUI.instance.ShowShakeButton(shakePoints > 0);
        }
        if (AudioManager.instance != null) AudioManager.instance.PlayShakeRoll();

        playerDiceRoller.ShakeRoll(result =>
        {
            playerRoundRoll = result;
            playerRoundDone = true;
        });
    }
}
