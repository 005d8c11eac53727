/*
 * Drives up to six dice units on screen and turns each throw into one summed result for a caller.
 * SetDice picks how many units are active and which die each one shows, SetReady shows or hides
 * them, and then Roll, ShakeRoll or RollSequential starts a coroutine. That coroutine picks every
 * result before any animation starts, animates each cube onto the matching face and passes the
 * total to the callback. All of these read the shared fields activeDiceCount, activeDiceTypes,
 * isReady and isRolling, and Roll and RollSequential only run after SetReady(true) or
 * ResetToDisplay. Update spins dice that are waiting to be thrown, and LateUpdate keeps the row of
 * units pinned to a point on the screen.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;

/// <summary>
/// Один скрипт управляет до 6 юнитами (вкладывается в каждый префаб юнита).
/// Менеджер вызывает SetDice / SetReady / Roll.
/// Поддерживает последовательный бросок (вне боя): пробел бросает кубы по очереди.
/// </summary>
public class DiceRoller : MonoBehaviour
{
    /// <summary>
    /// When several rollers have registerAsInstance set, the one whose Awake runs last is the
    /// instance; the others leave it alone.
    /// </summary>
    public static DiceRoller instance;

    [Header("Камера")]
    public Camera cameraToFollow;

    [Header("Юниты (до 6 шт., задаются в инспекторе)")]
    public DiceSystemUnit[] units = new DiceSystemUnit[6];

    [Tooltip("Нормализованная позиция на экране (0–1). Пример: (0.05, 0.15) — левый низ, (0.95, 0.15) — правый низ")]
    public Vector2 screenAnchor = new Vector2(0.05f, 0.15f);

    [Tooltip("Расстояние от камеры до плоскости где стоят кубы")]
    public float cameraDepth = 8f;

    [Tooltip("Раскладывать кубы влево от anchor (для правой стороны экрана)")]
    public bool spreadLeft = false;
    /// <summary>
    /// Gap in world units between neighbouring units along the camera's flattened right axis.
    /// </summary>
    public float unitSpacing = 3f;

    [Header("Синглтон")]
    public bool registerAsInstance = true;

    [Header("Анимация")]
    public float spinSpeed = 360f;
    public float fallDuration = 0.4f;
    public float bounceHeight = 0.3f;
    public float bounceDuration = 0.2f;

    [Header("Последовательный бросок (вне боя)")]
    [Tooltip("Пауза после приземления последнего куба перед передачей результата")]
    public float sequentialFinalDelay = 0.5f;

    // --- State ---
    public  bool isReady   { get; private set; }
    /// <summary>
    /// Set by every roll entry point and cleared when its coroutine ends, or by ResetToDisplay or
    /// Hide; while it is true, SetDice and new rolls are ignored.
    /// </summary>
    public  bool isRolling { get; private set; }

    /// <summary>
    /// Bounds every per-unit loop, so nothing is positioned, spun or shown until SetDice has run.
    /// </summary>
    private int    activeDiceCount   = 0;
    private bool   isSequentialRolling = false;
    /// <summary>
    /// Index of the first die not yet thrown in a sequential roll; Update spins only from this
    /// index on.
    /// </summary>
    private int    sequentialNextDie   = 0;
    /// <summary>
    /// Holds the caller's array itself; a null or missing entry falls back to a plain 1..6 roll
    /// with face index result − 1.
    /// </summary>
    private DiceType[] activeDiceTypes = null;

    // --- Face rotations (shared) ---
    private readonly Quaternion[] faceRotations = new Quaternion[]
    {
        Quaternion.Euler(  0,   0,   0),   // 1
        Quaternion.Euler(  0,   0, -90),   // 2
        Quaternion.Euler( 90,   0,   0),   // 3
        Quaternion.Euler(-90,   0,   0),   // 4
        Quaternion.Euler(  0,   0,  90),   // 5
        Quaternion.Euler(  0,   0, 180)    // 6
    };

    // =========================================================
    // Lifecycle
    // =========================================================

    void Awake() { if (registerAsInstance) instance = this; }

    void Start()
    {
        // Скрываем все юниты
        for (int i = 0; i < units.Length; i++)
            if (units[i] != null) UnitHide(units[i]);

        // activeDiceCount is normally still 0 at this point, so this mostly just clears isReady.
        if (registerAsInstance) SetReady(false);
    }

    /// <summary>Вращение ещё не брошенных кубов в режиме ожидания.</summary>
    void Update()
    {
        // In a sequential roll, dice already thrown stop idling; for example, with
        // sequentialNextDie = 2 only units 2 and up spin.
        int from = isSequentialRolling ? sequentialNextDie : 0;
        for (int i = from; i < activeDiceCount && i < units.Length; i++)
        {
            DiceSystemUnit u = units[i];
            if (u == null || u.diceCube == null) continue;
            // A hidden glass ball means the cube was thrown or the unit is hidden, so it is left
            // still; units with no glassball always spin.
            if (u.glassball != null && !u.glassball.activeSelf) continue;
            // Unequal rates per axis give a tumbling look; at spinSpeed 360 they are 180, 252 and
            // 108 degrees per second.
            u.diceCube.Rotate(spinSpeed * 0.5f * Time.deltaTime,
                              spinSpeed * 0.7f * Time.deltaTime,
                              spinSpeed * 0.3f * Time.deltaTime, Space.World);
        }
    }

    /// <summary>Позиционируем активные юниты каждый кадр в LateUpdate —
    /// после движения камеры.</summary>
    void LateUpdate()
    {
        if (cameraToFollow == null) return;
        // Running in LateUpdate lets this read the camera after it has moved this frame, so the
        // dice do not lag one frame behind.
        PositionUnits();
    }

    void PositionUnits()
    {
        if (cameraToFollow == null) return;

        // World point at cameraDepth in front of the camera, under the viewport position
        // screenAnchor.
        Vector3 anchor = cameraToFollow.ViewportToWorldPoint(
            new Vector3(screenAnchor.x, screenAnchor.y, cameraDepth));

        Vector3 camRight = cameraToFollow.transform.right;
        // The row stays level even when the camera is pitched; if the right axis is almost
        // vertical, world right is used instead.
        camRight.y = 0f;
        if (camRight.sqrMagnitude > 0.001f) camRight.Normalize();
        else camRight = Vector3.right;

        if (spreadLeft) camRight = -camRight;

        for (int i = 0; i < activeDiceCount && i < units.Length; i++)
        {
            if (units[i] == null) continue;
            // Example: with unitSpacing 3, unit 2 sits 6 units from the anchor, to the right, or
            // to the left when spreadLeft is set.
            units[i].transform.position = anchor + camRight * (i * unitSpacing);
        }
    }

    // =========================================================
    // API
    // =========================================================

    /// <summary>Устанавливает количество и тип кубов для предстоящего боя.</summary>
    /// <param name="dice">
    ///   null или 0 элементов → 1 D6 (первый юнит).
    ///   Массив из N элементов → N юнитов, каждый по своему типу.
    ///   Передавать всегда массивом для поддержки нескольких кубов.
    /// </param>
    public void SetDice(DiceType[] dice)
    {
        // Changing the count or types during a roll would change what the running coroutine reads.
        if (isRolling) return;

        // Example: 8 types give 6 units; null or an empty array gives 1 unit, which keeps the cube
        // it already had because SetDiceType is not called.
        int count = (dice == null || dice.Length == 0) ? 1 : Mathf.Clamp(dice.Length, 1, 6);
        activeDiceCount  = count;
        activeDiceTypes  = dice;

        // Применяем типы и показываем/скрываем юниты
        for (int i = 0; i < units.Length; i++)
        {
            if (units[i] == null) continue;

            if (i < count)
            {
                DiceType t = (dice != null && i < dice.Length) ? dice[i] : null;
                // A null entry leaves the unit's earlier cube selection as it was.
                if (t != null) units[i].SetDiceType(t);
                // Куб скрыт — показывается в SetReady() когда активируется
            }
            else
            {
                UnitHide(units[i]);
            }
        }

        // Если кубы уже в режиме Ready — обновляем их без полного SetReady(false)→SetReady(true),
        // иначе isReady сначала ложно становится false и кнопка Roll моргает.
        if (isReady)
        {
            for (int i = 0; i < activeDiceCount && i < units.Length; i++)
                UnitSetReady(units[i]);
        }
        else
        {
            // Without a ready state, even the newly active units stay hidden until SetReady(true)
            // shows them.
            for (int i = 0; i < activeDiceCount && i < units.Length; i++)
                UnitHide(units[i]);
        }
    }

    /// <summary>Активирует/деактивирует все активные кубы.</summary>
    public void SetReady(bool ready)
    {
        isReady = ready;
        // Only active units are touched; units beyond activeDiceCount were already hidden by
        // SetDice.
        for (int i = 0; i < activeDiceCount && i < units.Length; i++)
        {
            if (ready) UnitSetReady(units[i]);
            else       UnitHide(units[i]);
        }
    }

    /// <summary>
    /// Бросок ВСЕХ кубов одновременно. Результат суммируется.
    /// </summary>
    public void Roll(Action<int> callback)
    {
        // Clearing isReady at once stops a second press from starting another roll before this one
        // finishes.
        if (!isReady || isRolling) return;
        isReady    = false;
        isRolling  = true;
        StartCoroutine(MultiRollRoutine(false, callback));
    }

    /// <summary>
    /// Последовательный бросок (вне боя). Первый куб сразу, остальные — по пробелу
    /// во время вращения предыдущего. Через sequentialFinalDelay
    /// после приземления последнего — суммирует и вызывает callback.
    /// </summary>
    public void RollSequential(Action<int> callback)
    {
        // Same gate as Roll; after it, isReady stays false until SetReady(true) or ResetToDisplay.
        if (!isReady || isRolling) return;
        isReady   = false;
        isRolling = true;
        StartCoroutine(SequentialRollRoutine(callback));
    }

    IEnumerator SequentialRollRoutine(Action<int> callback)
    {
        int totalDice = Mathf.Min(activeDiceCount, units.Length);
        int total     = 0;
        // Counts thrown dice that have not landed yet; each landing callback adds its result to
        // total and lowers this count.
        int inFlight  = 0;

        isSequentialRolling  = true;
        sequentialNextDie    = 0;

        // Первый куб (пробел был нажат до вызова Roll — сразу бросаем)
        {
            int i = 0;
            // The first die is thrown right away without waiting for a key press, because the
            // press that led to this call already happened.
            DiceType   type   = (activeDiceTypes != null && i < activeDiceTypes.Length) ? activeDiceTypes[i] : null;
            int        result = (type != null) ? type.Roll() : UnityEngine.Random.Range(1, 7);
            // An untyped die uses result − 1 as its face; for example, a 4 shows face index 3.
            int        face   = (type != null) ? type.GetFaceIndex(result) : result - 1;
            inFlight++;
            sequentialNextDie = 1;
            if (AudioManager.instance != null) AudioManager.instance.PlayDiceRollSingle();
            // result is declared inside this block, so the lambda adds the value rolled for this
            // die.
            StartCoroutine(UnitAnimate(units[i], face, false, () => {
                total += result;
                inFlight--;
            }));
        }

        yield return null; // этот пробел уже бросил первый куб — следующий куб только по новому нажатию

        int dieIndex = 1;
        // Example with 3 dice: two later Space presses throw dice 1 and 2, and the loop keeps
        // yielding until all three have landed.
        while (dieIndex < totalDice || inFlight > 0)
        {
            // Пробел — следующий куб во время вращения предыдущего
            if (dieIndex < totalDice && Input.GetKeyDown(KeyCode.Space))
            {
                int i = dieIndex;
                DiceType   type   = (activeDiceTypes != null && i < activeDiceTypes.Length) ? activeDiceTypes[i] : null;
                int        result = (type != null) ? type.Roll() : UnityEngine.Random.Range(1, 7);
                int        face   = (type != null) ? type.GetFaceIndex(result) : result - 1;
                inFlight++;
                dieIndex++;
                // Moving this index stops Update from spinning the cube that was just thrown.
                sequentialNextDie = dieIndex;
                if (AudioManager.instance != null) AudioManager.instance.PlayDiceRollSingle();
                StartCoroutine(UnitAnimate(units[i], face, false, () => {
                    total += result;
                    inFlight--;
                }));
            }
            yield return null;
        }

        // Update now starts from index 0 again, but thrown units have their glass ball hidden and
        // are skipped, unless a unit has no glassball.
        isSequentialRolling = false;
        Debug.Log(gameObject.name + " ход итого: " + total);
        yield return new WaitForSeconds(sequentialFinalDelay);

        // isRolling stays true during the final delay, so no new roll can begin before the
        // callback runs.
        isRolling = false;
        callback?.Invoke(total);
    }

    /// <summary>Shake — бросок с визуальными прыжками на месте, без падения.</summary>
    public void ShakeRoll(Action<int> callback)
    {
        // Unlike Roll, this does not need isReady, and it never turns the cube on: it animates
        // whatever cube each unit already has.
        if (isRolling) return;
        isRolling = true;
        StartCoroutine(MultiRollRoutine(true, callback));
    }

    /// <summary>Возвращает кубы в режим ожидания.</summary>
    public void ResetToDisplay()
    {
        // Any running roll is cut off and its callback never runs.
        StopAllCoroutines();
        isRolling = false;
        isReady   = true;
        // Positions are refreshed first so that UnitSetReady puts each cube at its unit's current
        // displayPos.
        PositionUnits();
        for (int i = 0; i < activeDiceCount && i < units.Length; i++)
            UnitSetReady(units[i]);
    }

    public void Hide()
    {
        // Hides all six slots, not only the active ones.
        StopAllCoroutines();
        isRolling = false;
        isReady   = false;
        for (int i = 0; i < units.Length; i++)
            if (units[i] != null) UnitHide(units[i]);
    }

    // =========================================================
    // Core coroutine
    // =========================================================

    IEnumerator MultiRollRoutine(bool isShake, Action<int> callback)
    {
        // Results and faces are fixed here, before any animation; the animation only shows them.
        int count      = Mathf.Min(activeDiceCount, units.Length);
        int[] results  = new int[count];
        int[] faces    = new int[count];

        for (int i = 0; i < count; i++)
        {
            DiceType type = (activeDiceTypes != null && i < activeDiceTypes.Length)
                            ? activeDiceTypes[i] : null;
            results[i] = (type != null) ? type.Roll() : UnityEngine.Random.Range(1, 7);
            faces[i]   = (type != null) ? type.GetFaceIndex(results[i]) : results[i] - 1;
        }

        // Все юниты запускаем одновременно
        int pending = count;
        for (int i = 0; i < count; i++)
        {
            // All animations start in the same frame; each one lowers pending by one when it
            // finishes.
            StartCoroutine(UnitAnimate(units[i], faces[i], isShake, () => pending--));
        }

        yield return new WaitUntil(() => pending <= 0);

        isRolling = false;
        // Both normal and shake rolls leave the roller not ready, so the caller must get it ready
        // again.
        isReady   = false;

        // Суммируем результаты
        int total = 0;
        StringBuilder sb = new StringBuilder();
        sb.Append(gameObject.name).Append(" бросок: [");
        for (int i = 0; i < results.Length; i++)
        {
            total += results[i];
            if (i > 0) sb.Append(", ");
            sb.Append(results[i]);
        }
        sb.Append("] = ").Append(total);
        Debug.Log(sb.ToString());

        // The callback receives the sum of all dice, for example 2 + 5 = 7.
        if (callback != null) callback(total);
    }

    IEnumerator UnitAnimate(DiceSystemUnit u, int faceIndex, bool isShake, Action onDone)
    {
        // A missing unit or cube still reports done, so pending or inFlight can still reach zero.
        if (u == null || u.diceCube == null) { onDone?.Invoke(); yield break; }

        // The clamp keeps an out-of-range face index inside the six rotations.
        Quaternion targetRot = faceRotations[Mathf.Clamp(faceIndex, 0, 5)];
        Vector3 displayPos = (u.displayPos != null) ? u.displayPos.position : u.transform.position;
        // With no landPos set, the cube lands 2 units below its display position.
        Vector3 landPos    = (u.landPos    != null) ? u.landPos.position    : displayPos + Vector3.down * 2f;
        // A small random offset of ±0.25 on x and z keeps dice from landing in exactly the same
        // spot each time.
        landPos.x += UnityEngine.Random.Range(-0.25f, 0.25f);
        landPos.z += UnityEngine.Random.Range(-0.25f, 0.25f);

        if (!isShake)
        {
            if (u.glassball != null) u.glassball.SetActive(false);
            u.diceCube.gameObject.SetActive(true);
            u.diceCube.position = displayPos;
            u.diceCube.rotation = UnityEngine.Random.rotation;

            // Падение
            float t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / fallDuration;
                // Squaring t makes the fall speed up; at t = 0.5 the cube has covered only 25% of
                // the drop.
                float e = t * t;
                u.diceCube.position = Vector3.Lerp(displayPos, landPos, e);
                if (t < 0.6f)
                    u.diceCube.Rotate(300 * Time.deltaTime, 450 * Time.deltaTime, 200 * Time.deltaTime, Space.World);
                else
                {
                    // In the last 40% of the fall, the cube turns toward its target face; for
                    // example, at t = 0.8 this gives 1 − 0.5² = 0.75, scaled by deltaTime × 8.
                    float slerp = 1f - Mathf.Pow(1f - (t - 0.6f) / 0.4f, 2f);
                    u.diceCube.rotation = Quaternion.Slerp(u.diceCube.rotation, targetRot, slerp * Time.deltaTime * 8f);
                }
                yield return null;
            }
            u.diceCube.position = landPos;

            // Отскок
            Quaternion fromRot = u.diceCube.rotation;
            float bt = 0f;
            while (bt < 1f)
            {
                bt += Time.deltaTime / bounceDuration;
                // One sine arch; with bounceHeight 0.3, the peak is 0.54 at bt = 0.5.
                u.diceCube.position = landPos + Vector3.up * bounceHeight * 1.8f * Mathf.Sin(bt * Mathf.PI);
                // A cubic ease-out turns the cube fast at first and then settles it on the target
                // face.
                u.diceCube.rotation = Quaternion.Slerp(fromRot, targetRot, 1f - Mathf.Pow(1f - bt, 3f));
                yield return null;
            }
            u.diceCube.position = landPos;
            // Snapping to the exact values removes any overshoot from the last frame step.
            u.diceCube.rotation = targetRot;
        }
        else
        {
            // Shake: только визуальные прыжки на месте приземления
            if (u.glassball != null) u.glassball.SetActive(false);
            // A shake jumps four times the bounce height (1.2 at the default) from the landing
            // spot for a fixed 0.35 seconds, then does a smaller bounce onto the face.
            float jumpHeight = bounceHeight * 4f;
            float t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / 0.35f;
                u.diceCube.position = landPos + Vector3.up * jumpHeight * Mathf.Sin(t * Mathf.PI);
                u.diceCube.Rotate(500 * Time.deltaTime, 700 * Time.deltaTime, 350 * Time.deltaTime, Space.World);
                yield return null;
            }

            Quaternion fromRot = u.diceCube.rotation;
            float bt = 0f;
            while (bt < 1f)
            {
                bt += Time.deltaTime / bounceDuration;
                u.diceCube.position = landPos + Vector3.up * bounceHeight * Mathf.Sin(bt * Mathf.PI);
                u.diceCube.rotation = Quaternion.Slerp(fromRot, targetRot, 1f - Mathf.Pow(1f - bt, 3f));
                yield return null;
            }
            u.diceCube.position = landPos;
            u.diceCube.rotation = targetRot;
        }

        // Called on every path that completes, so the caller's counter always goes down.
        onDone?.Invoke();
    }

    // =========================================================
    // Helpers
    // =========================================================

    void UnitSetReady(DiceSystemUnit u)
    {
        if (u == null) return;
        // Shows the glass ball with its active material and puts the cube back at the display
        // point, ready to spin in Update.
        if (u.glassball     != null) u.glassball.SetActive(true);
        if (u.ballRenderer  != null) u.ballRenderer.material = u.ballActiveMat;
        if (u.diceCube      != null)
        {
            u.diceCube.gameObject.SetActive(true);
            u.diceCube.position = (u.displayPos != null)
                ? u.displayPos.position
                : u.transform.position;
        }
    }

    void UnitHide(DiceSystemUnit u)
    {
        if (u == null) return;
        // The cube and the glass ball are hidden, but the unit object itself stays active.
        if (u.diceCube != null) u.diceCube.gameObject.SetActive(false);
        if (u.glassball != null) u.glassball.SetActive(false);
    }
}
