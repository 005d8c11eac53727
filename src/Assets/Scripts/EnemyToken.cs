using UnityEngine;

/// <summary>
/// Enemy piece on a board cell. Registers itself with that cell and carries the ID used for the
/// bead reward.
/// </summary>
public class EnemyToken : MonoBehaviour
{
    public EnemyConfig config;
    public Cell        homeCell;               // Клетка приписки (спавна)
    public int         currentVitality;

    public string      persistentId;           // Уникальный ID врага (для бисера — не собирать повторно)

    public bool isDead = false;

    private GameObject biserIndicator;         // визуальный маркер бисера

    void Start()
    {
        if (config != null)
            currentVitality = config.vitality;

        // With no assigned cell, the nearest one is taken and marked as an Enemy cell. On ties the
        // first found wins, and with no cells homeCell stays null.
        if (homeCell == null && GameManager.instance != null)
        {
            Cell[] allCells = GameManager.instance.boardManager.GetAllCells();
            float minDist = float.MaxValue;
            foreach (var cell in allCells)
            {
                float dist = Vector3.Distance(transform.position, cell.transform.position);
                if (dist < minDist) { minDist = dist; homeCell = cell; }
            }

            if (homeCell != null)
            {
                homeCell.type = CellType.Enemy;
                homeCell.ApplyColor();
            }
        }

        // Регистрируем себя в списке врагов клетки
        if (homeCell != null)
        {
            homeCell.enemies.Add(this);

            // Уникальный ID на основе клетки и позиции в списке (для бисера)
            int enemyIndex = homeCell.enemies.IndexOf(this);
            persistentId = $"e_{homeCell.index}_{enemyIndex}";

            // Смещаем фишку к углу клетки по её позиции в списке.
            // enemyIndex=0 → верх-лево, 1 → верх-право, 2 → низ-лево, 3 → низ-право,
            // 4 → верх, 5 → низ, 6+ → центр
            Vector3[] edgeOffsets = new Vector3[]
            {
                new Vector3(-0.3f,  0f,  0.3f),  // верх-лево
                new Vector3( 0.3f,  0f,  0.3f),  // верх-право
                new Vector3(-0.3f,  0f, -0.3f),  // низ-лево
                new Vector3( 0.3f,  0f, -0.3f),  // низ-право
                new Vector3( 0f,    0f,  0.5f),  // fallback верх
                new Vector3( 0f,    0f, -0.5f),  // fallback низ
            };
            // Indices 6 and above share the centre and overlap.
            Vector3 edgeOffset = enemyIndex < edgeOffsets.Length ? edgeOffsets[enemyIndex] : Vector3.zero;
            transform.position = homeCell.transform.position + Vector3.up * 0.3f + edgeOffset;
        }

        // Визуальный индикатор бисера (если бисер не получен)
        if (config != null && config.biserReward > 0 && config.biserIndicatorPrefab != null)
        {
            // With no BiserManager, the marker is always shown.
            bool alreadyCollected = BiserManager.instance != null
                                 && BiserManager.instance.HasCollected(persistentId);
            if (!alreadyCollected)
            {
                biserIndicator = Instantiate(config.biserIndicatorPrefab, transform);
                biserIndicator.transform.localPosition = Vector3.zero;
                biserIndicator.transform.localRotation = Quaternion.identity;
            }
        }
    }

    public void Die()
    {
        isDead = true;
        if (biserIndicator != null)
        {
            Destroy(biserIndicator);
            biserIndicator = null;
        }
        // Each call tips the piece another 90°, so Die should run once per enemy.
        transform.Rotate(90f, 0f, 0f);
        Debug.Log("Враг " + config.enemyName + " повержен!");
        if (AudioManager.instance != null) AudioManager.instance.PlayEnemyDeath();
    }
}
