/*
 * Applies the effect of the cell a token stops on. Resolve first heals the token if the cell
 * carries a healing upgrade card, then acts on the cell type. Traps roll against the token's
 * power, altars level it up, portals move it and resolve the destination, duo cells heal those
 * present, and enemy or boss cells with enemies are handed to GameManager as a pending fight.
 * StartCombatSequence fights a cell's enemies one at a time through CombatManager, removing each
 * defeated enemy and calling itself again until none remain or the token's vitality runs out.
 */
using UnityEngine;

// ═══════════════════════════════════════════
// CellEventResolver
// Обрабатывает что происходит когда фишка встаёт на клетку.
// Автоматические типы: Normal, Chest, Altar, Portal, Duo
// Игровые типы: Trap, Enemy, Boss — запускают CombatManager или бросок
// ═══════════════════════════════════════════
public static class CellEventResolver
{
    public static BoardManager board;

    // Вызывается из GameManager и CardManager
    public static void Resolve(Cell cell, Token token)
    {
        // Апгрейд работает на любой клетке где лежит карта HealToken
        if (cell.upgradeCell != null && cell.upgradeCell.upgradeType == UpgradeType.HealToken && cell.upgradeCell.healAmount > 0)
        {
            // This heal runs before the type switch and on any cell type, so a trap cell with a
            // heal card heals first and then springs.
            token.Heal(cell.upgradeCell.healAmount);
        }

        switch (cell.type)
        {
            case CellType.Normal:
                break;

            case CellType.Trap:
                ResolveTrap(token);
                break;

            case CellType.Chest:
                // Игрок тянет карту после остановки — это вызывает CardManager
                Debug.Log("Сундук! Тянешь карту");
                break;

            case CellType.Altar:
                ResolveAltar(token);
                break;

            case CellType.Portal:
                ResolvePortal(token);
                break;

            case CellType.Duo:
                CheckDuo(cell, token);
                break;

            case CellType.Enemy:
            case CellType.Boss:
                // Если враги есть — сохраняем как pending, боем распоряжается AdvancementModal
                if (cell.enemies.Count > 0)
                {
                    // The fight is not started here, and a cell with no enemies left does nothing.
                    GameManager.instance.SetPendingCombat(cell, token);
                }
                break;

            case CellType.Upgrade:
                break;
        }
    }

    // ─────────────────────────────────────────
    // АЛТАРЬ
    // ─────────────────────────────────────────
    static void ResolveAltar(Token token)
    {
        if (token.tokenClass == TokenClass.Mage)
        {
            // Mage специальный бонус — левел + Haste
            token.LevelUp();
            token.AddStatus(StatusType.Haste, 2, 1); // 1 стак = ×2
            Debug.Log("Mage получил бонус алтаря — Haste x2");
        }
        else
        {
            // Остальные получают только левел
            token.LevelUp();
        }
    }

    // ─────────────────────────────────────────
    // ПОРТАЛ
    // ─────────────────────────────────────────
    static void ResolvePortal(Token token)
    {
        if (token.currentCell.portalDestination == null)
        {
            Debug.LogWarning("Portal: не указан portalDestination на клетке " + token.currentCell.index);
            return;
        }

        Cell destination = token.currentCell.portalDestination;

        // The occupancy lists change at once, before the animation, while currentCell is only
        // updated when the teleport finishes.
        token.currentCell.occupants.Remove(token);
        destination.occupants.Add(token);

        // The landing offset comes from GameManager's current token index, not from this token's
        // own slot.
        Vector3 offset = GameManager.instance.GetOffset(GameManager.instance.currentTokenIndex);

        // Телепорт (как карта!) — анимация, потом приземление и встреча
        token.TeleportToCell(destination, offset, delegate {
            Debug.Log(token.tokenClass + " телепортировался на клетку " + destination.index);
            // currentCell is set before resolving because ResolvePortal reads it to find the next
            // destination.
            token.currentCell = destination;
            // Вызываем события для новой клетки
            CellEventResolver.Resolve(destination, token);
            DiceRoller.instance.SetReady(true);
        });
    }

    // ─────────────────────────────────────────
    // ЛОВУШКА
    // ─────────────────────────────────────────
    static void ResolveTrap(Token token)
    {
        // Random.Range with integers excludes the upper bound, so the roll is 1 to 6.
        int rollResult = Random.Range(1, 7);
        int tokenPower = GetTokenPower(token);

        Debug.Log("Ловушка! Бросок: " + rollResult + " сила фишки: " + tokenPower);

        // Example: a Mage with vitality 1 and level 1 has power 4 and is hit only on a 5 or 6; a
        // token with power 6 or more is never hit.
        if (rollResult > tokenPower)
        {
            switch (token.tokenClass)
            {
                case TokenClass.Warrior:
                    token.AddStatus(StatusType.Stun, 2, 1);
                    Debug.Log("Warrior оглушён на 2 хода");
                    break;
                case TokenClass.Archer:
                    token.TakeDamage(1);
                    token.AddStatus(StatusType.Slow, 2, 1);
                    break;
                case TokenClass.Mage:
                    token.TakeDamage(1);
                    token.AddStatus(StatusType.Weakness, 1, 1);
                    break;
                case TokenClass.Support:
                    token.TakeDamage(1);
                    token.AddStatus(StatusType.Poison, 2, 1);
                    break;
            }
        }
        else
        {
            Debug.Log(token.tokenClass + " избежал ловушки");
        }
    }

    static int GetTokenPower(Token token)
    {
        int basePower = 0;
        switch (token.tokenClass)
        {
            case TokenClass.Warrior: basePower = 4; break;
            case TokenClass.Archer:  basePower = 3; break;
            case TokenClass.Mage:    basePower = 2; break;
            case TokenClass.Support: basePower = 2; break;
        }
        return basePower + token.vitality + token.level;
    }

    // ─────────────────────────────────────────
    // ДУО КЛЕТКА
    // ─────────────────────────────────────────
    static void CheckDuo(Cell cell, Token token)
    {
        // Two tokens sharing the cell are enough, and each occupant then heals by 1.
        if (cell.occupants.Count >= 2)
        {
            Debug.Log("Совместная клетка активирована!");
            foreach (Token t in cell.occupants)
                t.Heal(1);
        }
        else
        {
            Debug.Log("Совместная клетка — нужен союзник");
        }
    }

    // ─────────────────────────────────────────
    // БОЕВАЯ КЛЕТКА
    // ─────────────────────────────────────────
    static void StartCombatSequence(Cell cell, Token token)
    {
        if (cell.enemies.Count == 0) return;

        // Первый враг
        EnemyToken first = cell.enemies[0];

        // The callback runs after the fight with the first enemy, which is then killed and removed
        // so that the next call faces the next enemy in list order.
        CombatManager.instance.StartCombat(token, first.config, delegate {
            first.Die();
            cell.enemies.RemoveAt(0);

            if (cell.enemies.Count > 0 && token.vitality > 0)
            {
                // Следующий враг
                StartCombatSequence(cell, token);
            }
            else
            {
                // Все враги побеждены — игрок едет дальше через CardManager
                Debug.Log("Все враги побеждены!");
                DiceRoller.instance.SetReady(true);
            }
        }, -1); // -1 = не авто, ждём бросков игрока
    }
}
