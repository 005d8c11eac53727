/*
 * Represents a one-time upgrade pickup whose use is recorded under a string id in UpgradeManager.
 * At Start the cell hides itself if there is no manager or its id is already used; otherwise it
 * spawns its particle effect. Consume records the id together with a token index, removes the
 * particles and deactivates the cell. A static list tracks every cell that has woken and not yet
 * been destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpgradeCell : MonoBehaviour
{
    public string upgradeId;

    [Header("Тип и цена")]
    public UpgradeType upgradeType;
    public int cost;

    [Header("UpgradeDiceD3toD6 — замена кубика")]
    public DiceType diceSource;   // старый кубик (например D3)
    public DiceType diceResult;   // новый кубик (например D6)

    [Header("AddNewDice — новый кубик")]
    public DiceType diceToAdd;    // какой кубик добавить

    [Header("UnlockToken — новая фишка")]
    [Tooltip("Индекс в boardManager.lockedTokens")]
    public int tokenSlotIndex;

    [Header("HealToken — лечение")]
    public int healAmount;        // сколько HP восстановить фишке

    [Header("IncreaseMaxVitality — макс. здоровье")]
    public int maxVitalityIncrease;  // сколько прибавить к MaxVitality

    [Header("IncreaseMaxShakes — макс. тряски")]
    public int maxShakesIncrease;    // сколько прибавить к MaxRolls

    [Header("Визуальные эффекты")]
    public GameObject particlesPrefab;

    /// <summary>
    /// Cells are removed only in OnDestroy, so deactivated or consumed cells stay in this list.
    /// </summary>
    public static List<UpgradeCell> allCells = new List<UpgradeCell>();

    private GameObject particlesInstance;
    private bool available;

    void Reset()
    {
        // Each newly added component gets a fresh GUID, which is the key its used state is saved
        // under.
        upgradeId = System.Guid.NewGuid().ToString();
    }

    void OnValidate()
    {
        // Refills the id if it was cleared in the Inspector, so IsUsed and MarkUsed never receive
        // an empty id from this cell.
        if (string.IsNullOrEmpty(upgradeId))
            upgradeId = System.Guid.NewGuid().ToString();
    }

    void Awake()
    {
        allCells.Add(this);
    }

    void OnDestroy()
    {
        allCells.Remove(this);
    }

    void Start()
    {
        // With no manager the cell counts as unavailable and hides; Start runs after the Awake of
        // objects loaded with the scene, so a manager in the same scene has set instance by then.
        available = UpgradeManager.instance != null &&
                    !UpgradeManager.instance.IsUsed(upgradeId);

        if (!available)
        {
            gameObject.SetActive(false);
            return;
        }

        if (particlesPrefab != null)
        {
            // The particles are created beside the cell, not under it, so deactivating the cell
            // would not hide them; this is why Consume destroys them explicitly.
            Transform parent = (transform.parent != null) ? transform.parent : transform;
            particlesInstance = Instantiate(particlesPrefab, parent);
            particlesInstance.transform.position = transform.position;
        }
    }

    public bool IsAvailable() => available;

    /// <summary>Вызывается с индексом фишки, на которую упал луч</summary>
    public void Consume(int tokenIndex)
    {
        // Repeat calls are no-ops, so the id is recorded only once per cell.
        if (!available) return;

        available = false;

        if (UpgradeManager.instance != null)
            UpgradeManager.instance.MarkUsed(upgradeId, tokenIndex);

        if (particlesInstance != null)
        {
            Destroy(particlesInstance);
            particlesInstance = null;
        }

        gameObject.SetActive(false);
    }
}
