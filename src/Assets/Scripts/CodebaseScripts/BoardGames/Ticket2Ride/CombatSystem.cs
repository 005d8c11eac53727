/*
 * Settles fights on a region map in dice rounds. ResolveAll repeatedly collects contested regions
 * and, for each, alternates RollRound and ApplyRound. RollRound only reads the map and describes
 * one round. ApplyRound and the retreat helpers then change map.Armies and region.FactionId, and
 * record retreats on that CombatRound. A region with no armies of its owner's faction is fought
 * against a single garrison die instead of defending armies.
 */
using System.Collections.Generic;

public static class CombatSystem
{
    /// <summary>
    /// A region is contested when it is passable and at least one army in it belongs to a faction
    /// other than the owner's; an empty region, or one held only by the owner's armies, is not.
    /// </summary>
    public static bool HasConflict(RegionModel region, MapModel map)
    {
        if (region.IsImpassable)
            return false;
        List<ArmyModel> armies = map.GetArmiesInRegion(region.Id);
        if (armies.Count == 0)
            return false;
        foreach (ArmyModel army in armies)
            if (army.FactionId != region.FactionId)
                return true;
        return false;
    }

    public static List<RegionModel> GetConflictRegions(MapModel map)
    {
        List<RegionModel> result = new List<RegionModel>();
        foreach (RegionModel region in map.Regions)
            if (HasConflict(region, map))
                result.Add(region);
        return result;
    }

    public static CombatRound RollRound(RegionModel region, System.Random rng, MapModel map)
    {
        // Armies of the owner's faction defend; every other army, whatever its faction, is grouped
        // as attacking.
        List<ArmyModel> armies = map.GetArmiesInRegion(region.Id);
        List<ArmyModel> attackers = new List<ArmyModel>();
        List<ArmyModel> defenders = new List<ArmyModel>();
        foreach (ArmyModel army in armies)
        {
            if (army.FactionId == region.FactionId)
                defenders.Add(army);
            else
                attackers.Add(army);
        }

        // The attacking faction is taken from the first attacker; with no attackers it is -1 and
        // the attacker total is 0. Only each side's best total counts, since RollArmies sorts
        // highest first.
        int attackerFactionId = attackers.Count > 0 ? attackers[0].FactionId : -1;
        ArmyRoll[] attackerRolls = RollArmies(attackers, rng);
        int attackerTotal = attackerRolls.Length > 0 ? attackerRolls[0].Total : 0;

        bool isGarrison = (defenders.Count == 0);
        int garrisonRoll = 0;
        ArmyRoll[] defenderRolls;
        int defenderTotal;

        if (isGarrison)
        {
            // One die stands in for the garrison at minus 2, so its total runs from -1 to 4; a
            // roll of 3 gives 1, and an attacker total of 1 then gives diff 0, a loss.
            garrisonRoll = rng.Next(1, 7);
            defenderTotal = garrisonRoll - 2;
            defenderRolls = System.Array.Empty<ArmyRoll>();
        }
        else
        {
            defenderRolls = RollArmies(defenders, rng);
            defenderTotal = defenderRolls.Length > 0 ? defenderRolls[0].Total : 0;
        }

        int diff = attackerTotal - defenderTotal;
        bool attackerWins = diff > 0;
        ArmyModel casualty = null;
        bool isAttackerCasualty = false;

        if (!isGarrison)
        {
            // A casualty needs a margin of 3 or more and is the loser's lowest roll, at the end of
            // the sorted array; attacker 6 against defender 3 gives diff 3 and removes the
            // defender's lowest army. Garrison fights never produce one.
            if (attackerWins && diff > 2)
                casualty = defenderRolls[defenderRolls.Length - 1].Army;
            else if (!attackerWins && (-diff) > 2)
            {
                casualty = attackerRolls[attackerRolls.Length - 1].Army;
                isAttackerCasualty = true;
            }
        }

        return new CombatRound
        {
            RegionId = region.Id,
            AttackerFactionId = attackerFactionId,
            DefenderFactionId = isGarrison ? -1 : region.FactionId,
            AttackerRolls = attackerRolls,
            DefenderRolls = defenderRolls,
            GarrisonRoll = garrisonRoll,
            IsGarrison = isGarrison,
            AttackerWins = attackerWins,
            Casualty = casualty,
            IsAttackerCasualty = isAttackerCasualty
        };
    }

    public static bool ApplyRound(CombatRound round, MapModel map)
    {
        // Returns true once ResolveAll needs no further round here: a capture, a retreat or one
        // side gone.
        RegionModel region = map.GetRegion(round.RegionId);

        // The casualty is taken off map.Armies before any of the region checks below.
        if (round.Casualty != null)
            map.Armies.Remove(round.Casualty);

        if (round.IsGarrison)
        {
            if (round.AttackerWins)
            {
                List<ArmyModel> newDefenders = map.GetArmiesInRegion(region.Id);
                if (newDefenders.Count > 0)
                    region.FactionId = newDefenders[0].FactionId;
                return true;
            }

            RetreatAttackers(round, region, map);
            return true;
        }

        // Without a casualty the margin was 2 or less, and the whole losing side retreats; a tie
        // counts as an attacker loss.
        if (round.Casualty == null)
        {
            if (!round.AttackerWins)
            {
                RetreatAttackers(round, region, map);
                return true;
            }
            else
            {
                RetreatDefenders(round, region, map);
                return true;
            }
        }

        // casualty removed — check if one side is wiped out
        bool hasAttackers = false, hasDefenders = false;
        foreach (ArmyModel a in map.GetArmiesInRegion(region.Id))
        {
            if (a.FactionId == region.FactionId) hasDefenders = true;
            else hasAttackers = true;
            if (hasAttackers && hasDefenders) break;
        }

        if (!hasDefenders && hasAttackers)
        {
            List<ArmyModel> remaining = map.GetArmiesInRegion(region.Id);
            // Defenders are gone, so the region passes to the faction of the first remaining army.
            region.FactionId = remaining[0].FactionId;
            return true;
        }

        // No attackers left means the defenders hold the region.
        if (!hasAttackers)
            return true;

        return false; // both sides intact, continue next round
    }

    public static void ResolveAll(MapModel map, System.Random rng)
    {
        // At most 20 full scans, since retreats and captures change who stands where; each region
        // gets at most 200 rounds per scan.
        int safetyLimit = 20;
        while (safetyLimit-- > 0)
        {
            List<RegionModel> conflicts = GetConflictRegions(map);
            if (conflicts.Count == 0)
                break;
            foreach (RegionModel region in conflicts)
            {
                int limit = 200;
                // HasConflict is checked again because an earlier region's fight may have moved
                // armies into or out of this one.
                while (HasConflict(region, map) && limit-- > 0)
                {
                    CombatRound round = RollRound(region, rng, map);
                    if (ApplyRound(round, map))
                        break;
                }
            }
        }
    }

    private static void RetreatAttackers(CombatRound round, RegionModel region, MapModel map)
    {
        round.AttackerRetreats = true;
        // Only armies of the recorded attacking faction move, to a neighbor their faction owns, or
        // they are removed from the map when FindRetreatRegion returns -1.
        int retreatId = FindRetreatRegion(round.AttackerFactionId, region, map);
        round.AttackerRetreatedToRegionId = retreatId;
        List<ArmyModel> retreatedArmies = new List<ArmyModel>();
        foreach (ArmyModel a in map.GetArmiesInRegion(region.Id))
            if (a.FactionId == round.AttackerFactionId)
                retreatedArmies.Add(a);
        round.AttackerRetreatedArmies = retreatedArmies;
        if (retreatId >= 0) foreach (ArmyModel a in retreatedArmies) map.MoveArmy(a, retreatId);
        else foreach (ArmyModel a in retreatedArmies) map.Armies.Remove(a);
    }

    private static void RetreatDefenders(CombatRound round, RegionModel region, MapModel map)
    {
        round.DefenderRetreats = true;
        int retreatId = FindRetreatRegion(round.DefenderFactionId, region, map);
        round.DefenderRetreatedToRegionId = retreatId;
        List<ArmyModel> retreatedArmies = new List<ArmyModel>();
        foreach (ArmyModel a in map.GetArmiesInRegion(region.Id))
            if (a.FactionId == round.DefenderFactionId)
                retreatedArmies.Add(a);
        round.DefenderRetreatedArmies = retreatedArmies;
        if (retreatId >= 0) foreach (ArmyModel a in retreatedArmies) map.MoveArmy(a, retreatId);
        else foreach (ArmyModel a in retreatedArmies) map.Armies.Remove(a);
        // Once defenders leave, the region goes to the faction of the first army still in it; if
        // none remain, the owner is unchanged.
        List<ArmyModel> remaining = map.GetArmiesInRegion(region.Id);
        if (remaining.Count > 0)
            region.FactionId = remaining[0].FactionId;
    }

    private static int FindRetreatRegion(int factionId, RegionModel region, MapModel map)
    {
        // Picks the first neighbor, in NeighborIds order, that exists on the map, is passable and
        // is owned by the given faction.
        foreach (int nId in region.NeighborIds)
        {
            RegionModel n = map.GetRegion(nId);
            if (n != null && !n.IsImpassable && n.FactionId == factionId)
                return nId;
        }
        return -1; // no safe neighbor — retreat-to-nothing
    }

    private static ArmyRoll[] RollArmies(List<ArmyModel> armies, System.Random rng)
    {
        if (armies.Count == 0)
            return System.Array.Empty<ArmyRoll>();

        ArmyRoll[] rolls = new ArmyRoll[armies.Count];
        for (int i = 0; i < armies.Count; i++)
            rolls[i] = new ArmyRoll
            {
                Army = armies[i],
                Roll = rng.Next(1, 7), // 1–6
                Modifier = 0
            };

        // Sort descending by Total — highest total at [0], lowest at [Length-1]
        System.Array.Sort(rolls, (a, b) => b.Total.CompareTo(a.Total));
        return rolls;
    }
}
