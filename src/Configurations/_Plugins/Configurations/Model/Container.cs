/*
 * Counts per ConfigurationId, where an absent key reads as 0.
 */
using System.Collections.Generic;
using Configurations.Model.Id;

public sealed class Container
{
    public readonly Dictionary<ConfigurationId, int> Items;

    public Container(Dictionary<ConfigurationId, int> startItems = null)
    {
        // A passed dictionary is used as is, not copied, so changes show in both.
        Items = startItems ?? new Dictionary<ConfigurationId, int>();
    }

    public int this[ConfigurationId id]
    {
        get => Get(id);
        set => Set(id, value);
    }

    public void SetItems(Container items)
    {
        SetItems(items != null ? items.Items : null);
    }

    /// <summary>
    /// Overwrites counts key by key and leaves other keys alone; null is ignored.
    /// </summary>
    public void SetItems(Dictionary<ConfigurationId, int> items)
    {
        if (items == null) return;

        foreach (var item in items)
        {
            Set(item.Key, item.Value);
        }
    }

    public int Get(ConfigurationId id)
    {
        // Invalid ids and missing keys both read as 0.
        if (id == ConfigurationId.Invalid)
            return 0;

        if (Items.ContainsKey(id))
            return Items[id];

        return 0;
    }

    public void Set(ConfigurationId id, int count = 0)
    {
        // Setting 0 removes the key, so Set never stores a zero; negative counts are kept.
        if (count == 0)
        {
            if (Items.ContainsKey(id))
                Items.Remove(id);
            return;
        }

        if (Items.ContainsKey(id))
        {
            Items[id] = count;
            return;
        }

        Items.Add(id, count);
    }

    public void Add(ConfigurationId id, int amount)
    {
        // For example 5 plus -5 gives 0, which removes the entry.
        Set(id, Get(id) + amount);
    }

    public void Clear()
    {
        Items.Clear();
    }
}
