/*
 * Sets up a board made of linked cells. On Start it walks the chain from start to finish to log
 * whether it connects, then places every active token on the start cell with its own offset and
 * hides the locked ones. UnlockToken later reveals a locked token, places it at the start and
 * appends it to tokens, the array that GetTokensInCombatRange scans. Movement follows only the
 * first link of each cell, while the range check searches all of them.
 */
using UnityEngine;
using System.Collections.Generic;

// ═══════════════════════════════════════════
// BoardManager
// Вешается на пустой объект Board.
// Проверяет цепочку, расставляет фишки, собирает клетки.
// ═══════════════════════════════════════════
public class BoardManager : MonoBehaviour
{
    public Cell startCell;
    public Cell finishCell;

    public Token[] tokens;

    public Token[] lockedTokens; // Mage и Support перетаскиваешь сюда

    void Start()
    {
        ValidateChain();
        PlaceTokensOnStart();
    }

    // ─────────────────────────────────────────
    // Путь один — без разделений (клетка с 2 выходами).
    // Заглядывать вперёд новых клеток больше не нужно:
    // просто идём по nextCells[0].
    // ─────────────────────────────────────────
    public Cell GetCellAfterSteps(Cell from, int steps)
    {
        // Steps past a dead end are dropped: asking for 5 steps with only 3 cells left returns the
        // last cell, and 0 or negative steps return from itself.
        Cell target = from;
        for (int s = 0; s < steps; s++)
        {
            if (target.nextCells == null || target.nextCells.Length == 0)
                break;
            target = target.nextCells[0];
        }
        return target;
    }

    // ─────────────────────────────────────────
    // ПРОВЕРКА ЦЕПОЧКИ
    // ─────────────────────────────────────────
    void ValidateChain()
    {
        Cell cell    = startCell;
        int  counter = 0;

        while (cell != null)
        {
            counter++;
            if (cell == finishCell)
            {
                Debug.Log("Цепочка OK! Клеток: " + counter);
                break;
            }
            if (cell.nextCells == null || cell.nextCells.Length == 0)
            {
                Debug.LogWarning("Цепочка оборвана на клетке: " +
                    cell.index + " (" + cell.name + ")");
                break;
            }
            // The 200 limit stops the walk from looping forever when links form a cycle that never
            // reaches the finish cell.
            if (counter > 200)
            {
                Debug.LogError("Похоже цикл в цепочке — клетка ссылается сама на себя где-то");
                break;
            }
            cell = cell.nextCells[0];
        }
    }

    // ─────────────────────────────────────────
    // РАССТАНОВКА ФИШЕК
    // ЗАКРЫТЫЕ ФИШКИ
    // ─────────────────────────────────────────
    void PlaceTokensOnStart()
    {
        Vector3[] offsets = new Vector3[]
        {
            new Vector3(-0.3f, 0f, -0.3f),
            new Vector3( 0.3f, 0f, -0.3f),
            new Vector3(-0.3f, 0f,  0.3f),
            new Vector3( 0.3f, 0f,  0.3f),
            new Vector3(-0.3f, 0f,  0f),
            new Vector3( 0.3f, 0f,  0f),
        };

        for (int i = 0; i < tokens.Length; i++)
        {
            // The offsets spread up to six tokens around the cell centre; a seventh or later token
            // sits at the centre.
            Vector3 offset = (i < offsets.Length) ? offsets[i] : Vector3.zero;
            tokens[i].PlaceOnCell(startCell, offset);
        }

        // Скрываем закрытые фишки на старте
        if (lockedTokens != null)
            foreach (Token t in lockedTokens)
                if (t != null) t.gameObject.SetActive(false);
    }

    // Открытие закрытой фишки
    public void UnlockToken(int slotIndex)
    {
        if (lockedTokens == null || slotIndex < 0 || slotIndex >= lockedTokens.Length)
            return;

        Token t = lockedTokens[slotIndex];
        if (t == null || t.isUnlocked) return;

        t.isUnlocked = true;
        t.gameObject.SetActive(true);

        // Расставляем открытую фишку на стартовую клетку
        Vector3[] offsets = new Vector3[]
        {
            new Vector3(-0.3f, 0f, -0.3f),
            new Vector3( 0.3f, 0f, -0.3f),
            new Vector3(-0.3f, 0f,  0.3f),
            new Vector3( 0.3f, 0f,  0.3f),
            new Vector3(-0.3f, 0f,  0f),
            new Vector3( 0.3f, 0f,  0f),
        };
        // The token count before appending picks the next free offset slot: with 2 active tokens
        // the new one uses the third offset, (-0.3, 0, 0.3).
        int counter = tokens.Length;
        Vector3 offset = (counter < offsets.Length) ? offsets[counter] : Vector3.zero;
        t.PlaceOnCell(startCell, offset);
        startCell.occupants.Add(t);

        // Добавляем в список активных фишек
        Token[] newTokens = new Token[tokens.Length + 1];
        for (int i = 0; i < tokens.Length; i++) newTokens[i] = tokens[i];
        newTokens[tokens.Length] = t;
        tokens = newTokens;

        // Обновляем UI
        if (GameUI.instance != null)
            GameUI.instance.OnTokenUnlocked(t);
    }

    // ─────────────────────────────────────────
    // СБОР КЛЕТОК ДЛЯ AI ПУТИ
    // ─────────────────────────────────────────
    public Cell[] GetAllCells()
    {
        return FindObjectsOfType<Cell>();
    }

    // Фишки в боевом радиусе от клетки — по цепочке в обе стороны
    public List<Token> GetTokensInCombatRange(Cell battleCell)
    {
        List<Token> result = new List<Token>();
        // A token is counted when it is within its own combatRadius steps either ahead of or
        // behind the battle cell, so the search runs in both directions along the links; dead
        // tokens are skipped.
        foreach (Token t in tokens)
        {
            if (t.isDead) continue;
            // Проверяем что фишка стоит вперёд (или рядом) от клетки боя
            if (IsWithinForwardRange(t.currentCell, battleCell, t.combatRadius) ||
                IsWithinForwardRange(battleCell, t.currentCell, t.combatRadius))
                result.Add(t);
        }
        return result;
    }

    // BFS по nextCells — идём только вперёд, не назад через previousCells
    bool IsWithinForwardRange(Cell from, Cell target, int maxSteps)
    {
        // A radius of 0 therefore matches only the same cell.
        if (from == target) return true;

        Queue<Cell>         queue = new Queue<Cell>();
        Dictionary<Cell,int> steps = new Dictionary<Cell,int>();

        queue.Enqueue(from);
        steps[from] = 0;

        while (queue.Count > 0)
        {
            Cell current = queue.Dequeue();
            int  s       = steps[current];

            // Cells at the radius are not expanded. With maxSteps 2, a target two links ahead is
            // found while exploring the cell one link ahead, and a target three links ahead is
            // never reached.
            if (s >= maxSteps) continue;
            if (current.nextCells == null) continue;

            foreach (Cell next in current.nextCells)
            {
                // Seen cells are skipped, so branches that rejoin, or a link back to the start
                // cell, are searched only once.
                if (steps.ContainsKey(next)) continue;
                if (next == target) return true;

                steps[next] = s + 1;
                queue.Enqueue(next);
            }
        }
        return false;
    }
}
