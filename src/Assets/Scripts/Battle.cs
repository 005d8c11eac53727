/*
 * Holds the battle's factions, defaulting to two built from 0 and 1 when none are passed;
 * GetFaction returns one shared fallback faction for any out-of-range id.
 */
using UnityEngine;

public sealed class Battle
{
    public readonly Faction[] Factions;
    
    public Faction GetFaction(int id)
    {
        if (id < 0 || id >= Factions.Length)
        {
            return defaultFaction;
        }

        return Factions[id];
    }
    
    public static readonly Faction defaultFaction = new Faction(-1);

    public Battle(Faction[] factions = null)
    {
        Factions = factions ?? new Faction[] { new Faction(0), new Faction(1) };
    }
}
