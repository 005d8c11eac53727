/*
 * Shows an integer value as a row of 3D dice, where each die holds up to 6 and the last die holds
 * the remainder, so 14 shows as 6, 6, 2. Refresh animates one unit per step: crossing a multiple
 * of 6 grows a new die or shrinks the last one, and any other step spins the last die to its new
 * face. Each Refresh stops the running animation and calls NormalizeState to snap the
 * half-finished dice to the current displayedVitality before starting again. SetInstant rebuilds
 * everything without animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HealthDiceDisplay : MonoBehaviour
{
    public GameObject dicePrefab;
    public float diceSpacing = 0.9f;
    public float diceScale = 0.55f;

    [Tooltip("Длительность одного шага (1 единица HP), секунды")]
    public float stepDuration = 0.15f;
    /// <summary>
    /// Per-step time used by all coroutines; each Refresh overload sets it before starting.
    /// </summary>
    private float activeStepDuration;

    private readonly List<GameObject> activeDice = new List<GameObject>();
    /// <summary>
    /// Updated at the start of each step, before that step's animation, so an interrupted animation
    /// always has a consistent value to normalise to.
    /// </summary>
    private int displayedVitality = 0;

    // Кубик, который уменьшается до нуля (превращается в "ничто")
    private GameObject shrinkingDie = null;

    public void Refresh(int targetVitality)
    {
        activeStepDuration = stepDuration;
        // A new target cancels any running animation, which may leave a die partly scaled or
        // rotated; NormalizeState repairs it.
        StopAllCoroutines();
        NormalizeState();
        StartCoroutine(AnimateTo(Mathf.Max(0, targetVitality)));
    }

    public void Refresh(int targetVitality, float totalDuration)
    {
        // Spreads totalDuration over the unit steps, and the minimum of 1 avoids division by zero:
        // going from 10 to 5 in 0.5 s gives 0.1 s per step.
        int diff = Mathf.Max(1, Mathf.Abs(targetVitality - displayedVitality));
        activeStepDuration = totalDuration / diff;
        StopAllCoroutines();
        NormalizeState();
        StartCoroutine(AnimateTo(Mathf.Max(0, targetVitality)));
    }

    public void SetInstant(int vitality)
    {
        StopAllCoroutines();
        ClearAll();
        // A non-positive value builds no dice, but displayedVitality still takes the raw value.
        BuildDice(vitality);
        displayedVitality = vitality;
    }

    // Применить текущее целевое состояние кубиков: довести уже созданные кубики до их финального поворота и размера,
    // удалить лишние (например, shrinkingDie, если он остался)
    private void NormalizeState()
    {
        // Если остался кубик от предыдущей анимации уменьшения - удаляем его
        if (shrinkingDie != null)
        {
            Destroy(shrinkingDie);
            shrinkingDie = null;
        }

        // Рассчитываем сколько кубиков должно быть у displayedVitality
        int correctCount = displayedVitality <= 0 ? 0 : Mathf.CeilToInt(displayedVitality / 6f);

        // Удаляем лишние
        while (activeDice.Count > correctCount)
        {
            int last = activeDice.Count - 1;
            if (activeDice[last] != null) Destroy(activeDice[last]);
            activeDice.RemoveAt(last);
        }

        // Нормализуем масштаб и поворот оставшихся кубиков
        for (int i = 0; i < activeDice.Count; i++)
        {
            if (activeDice[i] == null) continue;
            activeDice[i].transform.localScale = Vector3.one * diceScale;
            // Only the last die shows the remainder; with 14, die 2 shows 14 − 12 = 2.
            int faceVal = (i >= activeDice.Count - 1)
                ? displayedVitality - i * 6
                : 6;
            activeDice[i].transform.localRotation = faceUp[Mathf.Clamp(faceVal, 1, 6) - 1];
        }
    }

    // Пошагово доводит отображаемое значение до целевого
    IEnumerator AnimateTo(int target)
    {
        while (target != displayedVitality)
        {
            int step = target > displayedVitality ? 1 : -1;

            // _____ Математика формирования кубиков: _____ 
            // displayedVitality - старое значение. Нужно от него отталкиваться каждый следующий шаг
            int intActualCountDices = displayedVitality <= 0 ? 0 : Mathf.CeilToInt(displayedVitality / 6f);  // Фактическое количество кубиков на поле
            int vitalityAfterStep = displayedVitality + step;  // Значение, которое будет после шага
            int intFutureCountDices = vitalityAfterStep <= 0 ? 0 : Mathf.CeilToInt(vitalityAfterStep / 6f);    // количество кубиков после шага
            displayedVitality = vitalityAfterStep;  // Актуализируем целевое значение

            // _____ Если кубов должно стать больше, то нужно родить _____ 
            if (intFutureCountDices > intActualCountDices)
            {
                // Кубов должно стать больше, нужно родить кубик и дальше продожить цикл
                yield return StartCoroutine(SpawnLastDie(vitalityAfterStep));
            }
            // _____ Умираение кубика _____ 
            else if (intFutureCountDices < intActualCountDices)
            {
                yield return StartCoroutine(ShrinkLastDie());
            }
            // _____ Просто поворот кубика _____ 
            else
            {
                // With equal counts, the last die shows the value minus 6 per earlier die: 11
                // gives 11 − 6 = 5.
                int intLastDiceMod = vitalityAfterStep - Mathf.Max(0, intFutureCountDices - 1) * 6; // 1..6
                // Обновляем послелний кубик, если он есть
                if (activeDice.Count > 0)
                {
                    yield return StartCoroutine(SpinToFace(activeDice[activeDice.Count - 1], intLastDiceMod));
                }
            }
        }
    }

    // Плавно поворачивает кубик на нужную грань
    IEnumerator SpinToFace(GameObject die, int face)
    {
        if (die == null) yield break;

        face = Mathf.Clamp(face, 1, 6);
        Quaternion from = die.transform.localRotation;
        Quaternion to = faceUp[face - 1];

        float elapsed = 0f;
        while (elapsed < 1f)
        {
            // Progress goes from 0 to 1 over activeStepDuration seconds, and SmoothStep eases both
            // ends.
            elapsed += Time.deltaTime / activeStepDuration;
            float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed));
            die.transform.localRotation = Quaternion.Slerp(from, to, t);
            yield return null;
        }

        // Snaps exactly to the target, since the last frame can stop short of t = 1.
        die.transform.localRotation = to;
    }

    // Создаёт новый кубик (масштаб 0), увеличивает до нормы с анимацией
    IEnumerator SpawnLastDie(int vitality)
    {
        int index = activeDice.Count;
        // The new die goes at the next index, and its face is the remainder for that slot:
        // vitality 7 at index 1 gives 1.
        int face = Mathf.Clamp(vitality - index * 6, 1, 6);
        int uiLayer = LayerMask.NameToLayer("UI3D");

        GameObject die = Instantiate(dicePrefab, transform);
        // Dice sit in a row along local x; index 2 with spacing 0.9 is at 1.8.
        die.transform.localPosition = Vector3.right * index * diceSpacing;
        die.transform.localRotation = faceUp[face - 1];
        die.transform.localScale = Vector3.zero;
        SetLayerRecursive(die, uiLayer);
        activeDice.Add(die);

        float elapsed = 0f;
        while (elapsed < 1f)
        {
            elapsed += Time.deltaTime / activeStepDuration;
            float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed));
            if (die != null)
                die.transform.localScale = Vector3.one * diceScale * t;
            yield return null;
        }

        if (die != null)
            die.transform.localScale = Vector3.one * diceScale;
    }

    // Уменьшает крайний кубик до нуля и удаляет
    IEnumerator ShrinkLastDie()
    {
        if (activeDice.Count == 0) yield break;

        int last = activeDice.Count - 1;
        shrinkingDie = activeDice[last];
        // The die leaves the list at once so the list matches displayedVitality, while
        // shrinkingDie keeps it reachable for NormalizeState or ClearAll if the animation is cut
        // short.
        activeDice.RemoveAt(last);

        float elapsed = 0f;
        while (elapsed < 1f)
        {
            elapsed += Time.deltaTime / activeStepDuration;
            float t = 1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed));
            if (shrinkingDie != null)
                shrinkingDie.transform.localScale = Vector3.one * diceScale * t;
            yield return null;
        }

        if (shrinkingDie != null)
            Destroy(shrinkingDie);
        shrinkingDie = null;
    }

    void BuildDice(int vitality)
    {
        if (vitality <= 0) return;

        int count = Mathf.CeilToInt(vitality / 6f);
        int uiLayer = LayerMask.NameToLayer("UI3D");

        for (int i = 0; i < count; i++)
        {
            // The same rule as NormalizeState: full dice are 6, and the last takes the remainder.
            int value = i >= count - 1 ? vitality - (count - 1) * 6 : 6;
            value = Mathf.Clamp(value, 1, 6);

            GameObject die = Instantiate(dicePrefab, transform);
            die.transform.localPosition = Vector3.right * i * diceSpacing;
            die.transform.localRotation = faceUp[value - 1];
            die.transform.localScale = Vector3.one * diceScale;
            SetLayerRecursive(die, uiLayer);
            activeDice.Add(die);
        }
    }

    void ClearAll()
    {
        if (shrinkingDie != null)
        {
            Destroy(shrinkingDie);
            shrinkingDie = null;
        }

        foreach (GameObject die in activeDice)
            if (die != null) Destroy(die);
        activeDice.Clear();
    }

    static void SetLayerRecursive(GameObject go, int layer)
    {
        go.layer = layer;
        foreach (Transform child in go.transform)
            SetLayerRecursive(child.gameObject, layer);
    }

    /// <summary>
    /// Rotations that bring face n up, indexed by n − 1; every lookup clamps the face to 1..6
    /// first.
    /// </summary>
    static readonly Quaternion[] faceUp = {
        Quaternion.Euler(0f,    0f,   0f),
        Quaternion.Euler(0f,    0f, -90f),
        Quaternion.Euler(90f,   0f,   0f),
        Quaternion.Euler(-90f,  0f,   0f),
        Quaternion.Euler(0f,    0f,  90f),
        Quaternion.Euler(0f,    0f, 180f)
    };
}
