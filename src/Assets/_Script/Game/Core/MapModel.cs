using System;
using System.Collections.Generic;
using Configurations.Scriptable;
using Configurations.Unity;
using UnityEngine;

public sealed class MapModel
{
    public List<RegionModel> Regions = new();
    public List<FactionModel> Factions = new();
    public List<ArmyModel> Armies = new();

    public int Round { get; private set; } = 1;
    public int CurrentFactionIndex { get; private set; }
    /// <summary>
    /// Null only when there are no factions.
    /// </summary>
    public FactionModel CurrentFaction =>
        Factions.Count > 0 ? Factions[CurrentFactionIndex] : null;

    public System.Random Rng { get; } = new();

    /// <summary>
    /// Advances to the next faction still holding a passable region, adding a round each time the
    /// index wraps to 0. It tries at most Factions.Count steps, so if all are eliminated it stops
    /// wherever it got to.
    /// </summary>
    public void EndTurn()
    {
        int count = Factions.Count;
        for (int step = 0; step < count; step++)
        {
            CurrentFactionIndex = (CurrentFactionIndex + 1) % count;
            if (CurrentFactionIndex == 0)
                Round++;
            if (!IsEliminated(CurrentFaction))
                break;
        }
        // Runs even if no living faction was found, so the faction landed on still gets income and
        // fresh moves.
        ResetCurrentFactionMoves();
    }

    /// <summary>Apply income for the first turn.</summary>
    public void PrepareFirstTurn()
    {
        // Later turns get income through EndTurn; the opening faction never passes through it, so
        // it is paid here.
        if (CurrentFaction != null)
            ApplyTurnIncome(CurrentFaction);
    }

    private void ResetCurrentFactionMoves()
    {
        var faction = CurrentFaction;
        if (faction == null)
            return;

        int factionId = faction.Id;
        foreach (var army in Armies)
        {
            if (army.FactionId == factionId)
                army.HasMoved = false;
        }

        faction.ActionsRemaining = 2;
        ApplyTurnIncome(faction);
        faction.RefreshMarketCards(Rng);
    }

    /// <summary>Collect region income, pay army upkeep.</summary>
    private void ApplyTurnIncome(FactionModel faction)
    {
        int income = 0;
        foreach (var region in Regions)
        {
            if (!region.IsImpassable && region.FactionId == faction.Id)
                income += GetRegionIncome(region);
        }

        int upkeep = 0;
        int idx = 0;
        foreach (var army in Armies)
        {
            if (army.FactionId != faction.Id) continue;
            // idx counts only this faction's armies, so its Nth army costs GetArmyCost(faction,
            // N); with the fallback, three armies cost 1 + 2 + 3 = 6.
            upkeep += GetArmyCost(faction, idx++);
        }

        // Gold is clamped at zero, so an upkeep shortfall is dropped rather than carried as debt.
        faction.Gold = Math.Max(0, faction.Gold + income - upkeep);
    }

    /// <summary>
    /// Returns the only faction holding a passable region; null while two or more do, and also when
    /// none do.
    /// </summary>
    public FactionModel GetVictor()
    {
        FactionModel alive = null;
        foreach (var f in Factions)
        {
            if (HasRegions(f))
            {
                if (alive != null) return null; // ≥2 alive, game not over
                alive = f;
            }
        }

        return alive; // exactly 1 alive, or null if 0
    }

    /// <summary>
    /// Exact negation of HasRegions; impassable regions never count as held.
    /// </summary>
    public bool IsEliminated(FactionModel faction)
    {
        foreach (var region in Regions)
        {
            if (!region.IsImpassable && region.FactionId == faction.Id)
                return false;
        }

        return true;
    }

    private bool HasRegions(FactionModel faction)
    {
        foreach (var region in Regions)
        {
            if (!region.IsImpassable && region.FactionId == faction.Id)
                return true;
        }

        return false;
    }

    public int GetRegionIncome(RegionModel region)
    {
        // Every region yields 1 base gold plus its building's GoldPerTurn, e.g. a building giving
        // 2 makes 3.
        return 1 + (region.Building?.GoldPerTurn ?? 0);
    }

    /// <summary>
    /// Returns the army recruitment cost for the faction's army at the given index.
    /// Supports rule changes via MarketConfig.
    /// </summary>
    public int GetArmyCost(FactionModel faction, int armyIndex)
    {
        // Without a market config cost rises with index: index 0 costs 1, index 2 costs 3.
        return faction.MarketConfig?.GetArmyCost(armyIndex) ?? armyIndex + 1;
    }

    /// <summary>
    /// Indexes the list directly, so region ids must equal their list positions, as LevelGenerator
    /// assigns them.
    /// </summary>
    public RegionModel GetRegion(int id) => Regions[id];
    public FactionModel GetFaction(int id) =>
        (id >= 0 && id < Factions.Count) ? Factions[id] : null;

    public RegionModel GetRegionAtHex(int col, int row)
    {
        foreach (var r in Regions)
        {
            // Impassable regions are skipped even when they sit on the requested cell.
            if (!r.IsImpassable && r.HexCol == col && r.HexRow == row)
                return r;
        }

        return null;
    }

    // ---------------------------------------------------------------
    //  Slot management (prevents mesh overlap in shared regions)
    // ---------------------------------------------------------------
    public List<ArmyModel> GetArmiesInRegion(int regionId)
    {
        var list = new List<ArmyModel>();
        foreach (var a in Armies)
            if (a.RegionId == regionId) list.Add(a);
        return list;
    }

    /// <summary>
    /// Calculate how many slot positions are in use in a region.
    /// Keeps existing slot assignments intact — no renumbering.
    /// </summary>
    public int GetSlotCapacity(int regionId)
    {
        // Highest slot plus one, so gaps count: slots 0 and 3 give 4; a region with no assigned
        // slots gives 0.
        int maxSlot = -1;
        foreach (var a in Armies)
        {
            if (a.RegionId == regionId && a.SlotIndex > maxSlot)
                maxSlot = a.SlotIndex;
        }

        return maxSlot + 1; // total slots needed
    }

    /// <summary>
    /// Assign free slot indices to any unassigned armies in a region.
    /// Preserves existing assignments so other armies don't jump.
    /// </summary>
    public void AssignSlots(int regionId)
    {
        var armies = GetArmiesInRegion(regionId);
        var usedSlots = new HashSet<int>();
        foreach (var a in armies)
            if (a.SlotIndex >= 0) usedSlots.Add(a.SlotIndex);

        // Fills gaps first: with slots 0 and 2 taken, two new armies get 1 and 3.
        int nextFree = 0;
        foreach (var a in armies)
        {
            if (a.SlotIndex >= 0) continue;
            while (usedSlots.Contains(nextFree)) nextFree++;
            a.SlotIndex = nextFree;
            usedSlots.Add(nextFree);
            nextFree++;
        }
    }

    /// <summary>Move an army to a new region and recalculate slots.</summary>
    public void MoveArmy(ArmyModel army, int targetRegionId)
    {
        // Clearing the slot first lets the army take the lowest free slot in the target; the slot
        // it left behind stays a gap.
        army.SlotIndex = -1;
        army.RegionId = targetRegionId;
        army.HasMoved = true;
        AssignSlots(targetRegionId);
    }

    /// <summary>
    /// BFS from army's current region, stopping at enemy regions.
    /// Same-faction passable regions up to MovementRange are included.
    /// Other-faction regions adjacent to the army's current region become attackable targets.
    /// </summary>
    public List<int> GetReachableRegions(ArmyModel army)
    {
        var reachable = new List<int>();

        // The start region is marked visited so it is never returned.
        var visited = new HashSet<int> { army.RegionId };
        var queue = new Queue<(int id, int remaining)>();
        queue.Enqueue((army.RegionId, army.MovementRange));

        while (queue.Count > 0)
        {
            var (fromId, remaining) = queue.Dequeue();
            // remaining counts steps left; a range of 2 reaches own regions up to two links away.
            if (remaining <= 0) continue;

            foreach (int neighborId in GetRegion(fromId).NeighborIds)
            {
                if (visited.Contains(neighborId)) continue;

                var neighbor = GetRegion(neighborId);
                if (neighbor.IsImpassable) continue;

                // Only own regions are walked through; enemy and unowned regions stop the search.
                if (neighbor.FactionId == army.FactionId)
                {
                    visited.Add(neighborId);
                    reachable.Add(neighborId);
                    queue.Enqueue((neighborId, remaining - 1));
                }
            }
        }

        // Attack targets come only from direct neighbours of the start region, not from regions
        // reached further out. Unowned regions count as targets too.
        foreach (int neighborId in GetRegion(army.RegionId).NeighborIds)
        {
            if (visited.Contains(neighborId)) continue;
            var neighbor = GetRegion(neighborId);
            if (neighbor.IsImpassable) continue;
            if (neighbor.FactionId != army.FactionId)
                reachable.Add(neighborId);
        }

        return reachable;
    }
}
