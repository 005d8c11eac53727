/*
 * Describes one board cell: its forward links, optional portal target, enemy and upgrade data, and
 * the lists of tokens and enemies currently on it, which other scripts fill and read. On Start it
 * tints its own renderer by its type.
 */
using UnityEngine;
using System.Collections.Generic;

public class Cell : MonoBehaviour
{
    public int       index;
    public CellType  type;
    /// <summary>
    /// Movement follows only the first entry, while the range check in BoardManager searches every
    /// entry.
    /// </summary>
    public Cell[]    nextCells;       // Следующие клетки цепочки

    // Телепорт для Portal клеток
    public Cell      portalDestination;

    // Враги (назначаются в редакторе или через EnemyConfig)
    public EnemyConfig enemy;

    public UpgradeCell upgradeCell; // назначается только на Upgrade клетках

    public List<Token>      occupants = new List<Token>();
    public List<EnemyToken> enemies   = new List<EnemyToken>();

    void Start()
    {
        ApplyColor();
    }

    public void ApplyColor()
    {
        Renderer r = GetComponent<Renderer>();
        if (r == null) return;

        // Reading material gives this renderer its own material copy, so a tint does not spread to
        // other cells sharing the material; types without a case keep their original colour.
        switch (type)
        {
            case CellType.Normal:  r.material.color = new Color(0.6f, 0.8f, 0.6f); break;
            case CellType.Trap:    r.material.color = new Color(0.9f, 0.3f, 0.3f); break;
            case CellType.Chest:   r.material.color = new Color(0.9f, 0.8f, 0.2f); break;
            case CellType.Altar:   r.material.color = new Color(0.6f, 0.4f, 0.9f); break;
            case CellType.Portal:  r.material.color = new Color(0.3f, 0.7f, 0.9f); break;
            case CellType.Duo:     r.material.color = new Color(0.9f, 0.5f, 0.2f); break;
            case CellType.Enemy:   r.material.color = new Color(0.7f, 0.2f, 0.2f); break;
            case CellType.Boss:    r.material.color = new Color(0.4f, 0f,   0.4f); break;
            case CellType.Upgrade: r.material.color = new Color(0.95f, 0.8f, 0.2f); break;
        }
    }
}
