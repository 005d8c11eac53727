/*
 * Holds one faction's resource counts in a Container and raises OnResourceUpdate when they change
 * through the indexer or Pay.
 */
using System.Linq;
using System;
using UnityEngine;
using Configurations.Model.Types;

public sealed class Faction
{
    public event Action OnResourceUpdate;

    public readonly int Id;
    public readonly string Name;
    public Container Container => container;

    /// <summary>
    /// Reads and writes go through Container, so a missing resource reads as 0 and every set raises
    /// OnResourceUpdate.
    /// </summary>
    public int this[Configurations.Model.Id.ConfigurationId id]
    {
        get => GetResource(id);
        set => SetResource(id, value);
    }

    private readonly Container container = new();

    public Faction(int id = -1, string name = null)
    {
        Id = id;
        Name = name ?? string.Empty;
    }

    public bool HasResources(ResourceRequierement[] cost)
    {
        // True only when each requirement's amount is covered; an empty cost gives true.
        return cost.All(item => this[item.resource.id] >= item.amount);
    }

    private void UpdateResources()
    {
        OnResourceUpdate?.Invoke();
    }

    public bool CanPay(ResourceRequierement[] cost)
    {
        if (cost == null) return true;

        return cost.All(item =>
            container[item.resource.id] >= item.amount);
    }

    /// <summary>
    /// Pay subtracts without checking the balance, so callers use CanPay first; it raises
    /// OnResourceUpdate once after all items.
    /// </summary>
    public void Pay(ResourceRequierement[] cost)
    {
        if (cost == null) return;

        foreach (var item in cost)
        {
            container[item.resource.id] -= item.amount;
        }
        UpdateResources();
    }

    private int GetResource(Configurations.Model.Id.ConfigurationId id)
    {
        return container.Get(id);
    }

    private void SetResource(Configurations.Model.Id.ConfigurationId id, int value)
    {
        container.Set(id, value);
        UpdateResources();
    }
}
