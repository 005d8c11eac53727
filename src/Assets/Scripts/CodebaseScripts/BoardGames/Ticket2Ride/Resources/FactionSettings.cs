/*
 * Asset holding two factions with ids 0 and 1; Create rebuilds them and gives each the configured
 * starting resources.
 */
using Configurations;
using System;
using UnityEngine;
using Configurations.Model.Id;

[CreateAssetMenu(fileName = "factions_provider", menuName = "Factions Provider")]
public sealed class FactionSettings : ScriptableObject
{
    [SerializeField]
    private float goldAddDelay = 1f;

    [SerializeField]
    private float startDelay = 3f;

    public Faction[] Factions => factions;

    /// <summary>
    /// Not serialized, so the array is not stored in the asset and Create replaces it.
    /// </summary>
    [NonSerialized]
    private Faction[] factions = new Faction[]
    {
        new Faction(0),
        new Faction(1),
    };

    public static readonly Faction DefaultFaction = new(-1);
    
    [SerializeField]
    private ResourceAmount[] startResources;
    
    public Faction this[int factionId] => GetFaction(factionId);
    
    private float timer;
    
    public Faction GetFaction(int id)
    {
        // Out-of-range ids, such as -1, return the shared DefaultFaction.
        if (id < 0 || id >= factions.Length)
            return DefaultFaction;

        return factions[id];
    }

    public void Create()
    {
        factions = new Faction[]
        {
            new Faction(0),
            new Faction(1),
        };

        foreach (var faction in factions)
        {
            foreach (var startResource in startResources)
            {
                // Entries whose field does not resolve to a GameResource are logged and skipped.
                var res = startResource.resource.Get<GameResource>();

                if (res == null)
                {
                    Debug.LogError($"Resource value is null or not Game Res {startResource.resource.GetValue()}");
                    continue;
                }

                faction.Container.Add(res.id, startResource.amount);
            }
        }

        // Update counts this timer down; the first period lasts startDelay seconds.
        timer = startDelay;
    }

    public void Update()
    {
        timer -= Time.deltaTime;
        if (timer > 0) return;

        // Adding the period keeps any overshoot, e.g. -0.1 plus 1 gives 0.9.
        timer += goldAddDelay;
    }
    
    [Serializable]
    private sealed class ResourceAmount
    {
        [ConfigurationType(typeof(GameResource))]
        public ConfigurationField resource;
        public int amount;
    }
}
