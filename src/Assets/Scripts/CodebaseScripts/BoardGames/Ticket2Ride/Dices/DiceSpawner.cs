using UnityEngine;

/// <summary>
/// This is a shared asset, so every user spawns the same prefab with the same offset.
/// </summary>
[CreateAssetMenu(menuName = "Tyrants/Dice Spawner", fileName = "DiceSpawner")]
public sealed class DiceSpawner : ScriptableObject
{
    [SerializeField]
    private DiceView dicePrefab;

    [Tooltip("Global offset added on top of every spawn position.")]
    [SerializeField]
    private Vector3 offset = Vector3.zero;

    /// <summary>Spawns a dice display with a specific value and color.</summary>
    public DiceView Spawn(int value, Vector3 worldPos, Color color, Transform parent = null)
    {
        // Returns null when no prefab is assigned, so callers must handle a null view.
        if (dicePrefab == null)
        {
            Debug.LogWarning("[DiceSpawner] dicePrefab is not assigned.");
            return null;
        }

        DiceView view = Instantiate(dicePrefab, worldPos + offset,
            Quaternion.identity, parent);
        view.Initialize(value, color);
        return view;
    }

    /// <summary>Convenience overload — spawns with white color, world root parent.</summary>
    public DiceView Spawn(int value, Vector3 worldPos)
        => Spawn(value, worldPos, Color.white, null);

    /// <summary>
    /// Spawns a dice at a slot position on a RegionView, arranged in a circle.
    /// Use when geometry should be owned by the region component.
    /// </summary>
    public DiceView SpawnAtRegionSlot(int value, RegionView region, int slotIndex,
        Color color, Transform parent = null)
    {
        if (region == null)
        {
            Debug.LogWarning("[DiceSpawner] region is null.");
            return null;
        }

        int count   = region.DiceSlotCount;
        // The slot index wraps around. For example, slot 7 with 6 slots uses slot 1. A region with
        // no slots always gets slot 0.
        int wrapped = count > 0 ? slotIndex % count : 0;
        Vector3 pos = region.GetDiceSlotWorldPosition(wrapped);
        return Spawn(value, pos, color, parent);
    }

    /// <summary>Slot overload with white color, world root parent.</summary>
    public DiceView SpawnAtRegionSlot(int value, RegionView region, int slotIndex)
        => SpawnAtRegionSlot(value, region, slotIndex, Color.white, null);
}
