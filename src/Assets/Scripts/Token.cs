/*
 * Represents a board piece that holds vitality, a level and a list of timed status effects, and
 * animates itself between cells. Status effects change incoming damage (Shield absorbs a hit,
 * Weakness doubles it), adjust movement rolls (Slow, Haste) and act once per tick (Poison hurts,
 * Regen heals). Every vitality change through TakeDamage or Heal raises onVitalityChanged for the
 * UI, and damage plays a hurt or death sound when an AudioManager exists. Both movement methods
 * run a coroutine that keeps isMoving true during the flight, sets currentCell only on arrival and
 * then calls the completion callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class Token : MonoBehaviour
{
    public int index;
    public TokenClass tokenClass;
    public Cell currentCell;
    public bool isMoving = false;
    public float moveSpeed = 5f;
    public DiceType[] dice;
    public int level = 1;
    public List<StatusEffect> effects = new List<StatusEffect>();
    public System.Action onVitalityChanged;   // Мидлварь общается с UI через Action

    public int vitality = 3;
    public int maxVitality = 18;
    public bool isDead = false;
    public bool isUnlocked = true;

            // Соседи на сколько клеток вперёд фишка может в бою
    [Tooltip("На сколько клеток вперёд фишка может участвовать в бою")]
    public int combatRadius = 2;

    // Статусы
    public void AddStatus(StatusType type, int duration, int magnitude = 1)
    {
        // Re-adding a status already present only raises its duration to the longer of the two and
        // keeps the old magnitude: Poison with 2 turns left plus AddStatus(Poison, 3) becomes 3
        // turns, while AddStatus(Poison, 1) leaves it at 2.
        foreach (var e in effects)
        {
            if (e.type == type)
            {
                if (duration > e.duration) e.duration = duration;
                return;
            }
        }
        effects.Add(new StatusEffect(type, duration, magnitude));
        Debug.Log(tokenClass + " получил статус: " + type + " x" + duration);
    }

    public bool HasStatus(StatusType type)
    {
        foreach (var e in effects)
            if (e.type == type) return true;
        return false;
    }

    public void RemoveStatus(StatusType type)
    {
        // Removes every entry of this type, not just one.
        effects.RemoveAll(e => e.type == type);
    }

    public void TickStatuses()
    {
        List<StatusEffect> expired = new List<StatusEffect>();
        // Iterates over a copy because TakeDamage can remove Shield from effects mid-loop, which
        // would break enumeration of the live list.
        foreach (var e in new List<StatusEffect>(effects))
        {
            if (e.type == StatusType.Poison)
            {
                TakeDamage(1);     // 1 кубик нового урона
                Debug.Log(tokenClass + " получает урон от яда");
            }
            if (e.type == StatusType.Regen)
            {
                Heal(1);           // 1 кубик исцеления
                Debug.Log(tokenClass + " регенерирует");
            }
            // Every effect loses one turn per tick after acting, so a status added with duration 1
            // acts once and then expires.
            e.duration--;
            if (e.duration <= 0)
            {
                expired.Add(e);
                Debug.Log(tokenClass + ": статус " + e.type + " спал");
            }
        }
        foreach (var e in expired) effects.Remove(e);
    }

    public int ApplyMovementStatuses(int roll)
    {
        int final = roll;
        foreach (var e in effects)
        {
            // Magnitudes of all Slow and Haste entries add up and the result never drops below 1:
            // roll 2 with Slow magnitude 3 gives -1, returned as 1.
            if (e.type == StatusType.Slow) final -= e.magnitude;
            if (e.type == StatusType.Haste) final += e.magnitude;
        }
        return Mathf.Max(1, final);
    }


    // Урон и Хилл — 1 кубик = 6 vitality
    public void TakeDamage(int dots = 1)
    {
        // Shield absorbs the whole hit whatever its size and is consumed, so it blocks exactly one
        // hit.
        if (HasStatus(StatusType.Shield))
        {
            RemoveStatus(StatusType.Shield);
            Debug.Log(tokenClass + " щит поглотил урон");
            return;
        }

        // Weakness doubles the hit (3 dots become 6), and vitality is clamped at 0 rather than
        // going negative.
        int damage = HasStatus(StatusType.Weakness) ? dots * 2 : dots;
        vitality = Mathf.Max(0, vitality - damage);
        Debug.Log(tokenClass + " урон -" + damage + " точек, осталось: " + vitality);

        if (onVitalityChanged != null) onVitalityChanged();

        // Reaching zero only logs and plays a sound here; isDead is set only by Die.
        if (vitality <= 0)
        {
            Debug.Log(tokenClass + " погиб!");
            if (AudioManager.instance != null) AudioManager.instance.PlayPlayerDeath();
        }
        else
        {
            if (AudioManager.instance != null) AudioManager.instance.PlayPlayerDamage();
        }
    }

    public void TakeDamageDice(int dice = 1)
    {
        // One die counts as six dots, so TakeDamageDice(2) passes 12 to TakeDamage and still goes
        // through Shield and Weakness.
        TakeDamage(dice * 6);
    }

    public void Heal(int dots = 1)
    {
        // Healing is capped at maxVitality: 17 + 3 gives 18.
        vitality = Mathf.Min(maxVitality, vitality + dots);
        if (onVitalityChanged != null) onVitalityChanged();
    }



    public void PlaceOnCell(Cell cell)
        {
            currentCell = cell;
            // Places the piece 0.3 units above the cell instantly, with no animation.
            transform.position = cell.transform.position + Vector3.up * 0.3f;
        }

        public void PlaceOnCell(Cell cell, Vector3 offset)
        {
            currentCell = cell;
            transform.position = cell.transform.position + Vector3.up * 0.3f + offset;
        }

        public void MoveToCell(Cell targetCell, Vector3 offset, System.Action onComplete)
        {
            StartCoroutine(MoveStepByStep(targetCell, offset, onComplete));
        }

    /// <summary>
    /// Travels in a single arc straight to targetCell, not through the cells in between.
    /// </summary>
    IEnumerator MoveStepByStep(Cell targetCell, Vector3 offset, System.Action onComplete)
    {
        isMoving = true;

        // Прыжок к целевой клетке
        Vector3 start = transform.position;
        Vector3 end = targetCell.transform.position + Vector3.up * 0.3f + offset;
        // The control point is the midpoint raised 2 units, and the three nested lerps trace a
        // quadratic Bézier curve from start to end.
        Vector3 arc = (start + end) / 2f + Vector3.up * 2f;

        float t = 0f;
        while (t < 1f)
        {
            // The flight lasts about 1/moveSpeed seconds (0.2 s at 5); t can overshoot 1 on the
            // last frame, so the position is snapped to end afterwards.
            t += Time.deltaTime * moveSpeed;
            Vector3 p1 = Vector3.Lerp(start, arc, t);
            Vector3 p2 = Vector3.Lerp(arc, end, t);
            transform.position = Vector3.Lerp(p1, p2, t);
            yield return null;
        }

        transform.position = end;
        // Until arrival currentCell still refers to the starting cell.
        currentCell = targetCell;
        isMoving = false;
        if (onComplete != null) onComplete();
    }

    public void LevelUp()
    {
        // Level is capped at 3, and each level-up refills vitality to maxVitality without changing
        // maxVitality.
        if (level >= 3) { Debug.Log(tokenClass + " уже максимальный уровень"); return; }
        level += 1;
        vitality = maxVitality;
        Debug.Log(tokenClass + " вырос до уровня " + level);
    }

    public void TeleportToCell(Cell cell, Vector3 offset, System.Action onComplete)
    {
        StartCoroutine(TeleportRoutine(cell, offset, onComplete));
    }

    /// <summary>
    /// Uses the same arc and timing as MoveStepByStep.
    /// </summary>
    IEnumerator TeleportRoutine(Cell cell, Vector3 offset, System.Action onComplete)
    {
        isMoving = true;

        // Дуга от текущей позиции прямо к клетке назначения
        Vector3 from = transform.position;
        Vector3 to = cell.transform.position + Vector3.up * 0.3f + offset;
        Vector3 top = (from + to) / 2f + Vector3.up * 2f;

        float progress = 0f;
        while (progress < 1f)
        {
            progress += Time.deltaTime * moveSpeed;
            Vector3 a = Vector3.Lerp(from, top, progress);
            Vector3 b = Vector3.Lerp(top, to, progress);
            transform.position = Vector3.Lerp(a, b, progress);
            yield return null;
        }

        transform.position = to;
        currentCell = cell;
        isMoving = false;
        if (onComplete != null) onComplete();
    }

    public void Die()
    {
        isDead = true;
        // Tips the piece over with a 90° turn about X; each extra call turns it again.
        transform.Rotate(90, 0, 0);
        Debug.Log(tokenClass + " погиб!");
    }

}
