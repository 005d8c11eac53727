/*
 * Executes cards played from a faction's market slots against the map model. PlayCard checks, in
 * order, that the card sits in a market slot, that the faction can pay its cost and has an action
 * left, and that the target fits the card's target type. Only after every check passes does it
 * empty the slot, charge gold and an action, and apply the card's effects in array order. Effects
 * change the faction and the map in place. ValidateTarget is public, so callers can test a target
 * before committing.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pure-logic card execution — no MonoBehaviour, no Unity lifecycle.
/// Called by <see cref="GameFlowController"/> or the AI brain.
/// </summary>
public static class CardSystem
{
    // ─────────────────────────────────────────────────────────────────────
    //  PUBLIC API
    // ─────────────────────────────────────────────────────────────────────

    /// <summary>
    /// Plays a card.  Deducts gold, consumes one action, removes from hand.
    /// Returns false if any precondition fails (insufficient gold / no action /
    /// invalid target).
    /// </summary>
    public static bool PlayCard(CardConfig   card,
                                FactionModel faction,
                                int?         targetRegionId,
                                int?         targetArmyId,
                                MapModel     map)
    {
        // Null inputs are rejected before anything is read.
        if (card == null || faction == null || map == null) return false;

        // Check preconditions
        int slotIndex = -1;
        // The card is matched by reference, so if one config fills two slots, only the first of
        // them is emptied.
        for (int i = 0; i < faction.MarketSlots.Length; i++)
            if (faction.MarketSlots[i] == card) { slotIndex = i; break; }
        if (slotIndex < 0) return false;

        // Cannot afford
        if (faction.Gold < card.Cost) return false;
        // Every check runs before any change, so a false return leaves the faction, its slots and
        // the map untouched.
        if (faction.ActionsRemaining <= 0) return false;
        if (!ValidateTarget(card, faction, targetRegionId, targetArmyId, map)) return false;

        // The slot is set to null rather than removed, so the slot array keeps its length.
        faction.MarketSlots[slotIndex] = null;
        // Charge
        faction.Gold -= card.Cost;
        faction.ActionsRemaining--;

        // Apply all effects
        ApplyEffects(card, faction, targetRegionId, targetArmyId, map);
        return true;
    }

    /// <summary>Returns whether the specified target satisfies this card's needs.</summary>
    public static bool ValidateTarget(CardConfig   card,
                                      FactionModel faction,
                                      int?         targetRegionId,
                                      int?         targetArmyId,
                                      MapModel     map)
    {
        // Region targets must name an existing, passable region; OwnRegion requires the faction's
        // id, EnemyRegion any other FactionId, and EnemyArmy an army of any other faction. Target
        // types without a case here always fail.
        switch (card.TargetType)
        {
            case CardTargetType.None:
                return true;

            case CardTargetType.AnyRegion:
                if (targetRegionId == null) return false;
                var anyR = map.GetRegion(targetRegionId.Value);
                return anyR != null && !anyR.IsImpassable;

            case CardTargetType.OwnRegion:
                if (targetRegionId == null) return false;
                var ownR = map.GetRegion(targetRegionId.Value);
                return ownR != null && !ownR.IsImpassable && ownR.FactionId == faction.Id;

            case CardTargetType.EnemyRegion:
                if (targetRegionId == null) return false;
                var enR = map.GetRegion(targetRegionId.Value);
                return enR != null && !enR.IsImpassable && enR.FactionId != faction.Id;

            case CardTargetType.EnemyArmy:
                if (targetArmyId == null) return false;
                var army = FindArmy(targetArmyId.Value, map);
                return army != null && army.FactionId != faction.Id;

            default:
                return false;
        }
    }

    // ─────────────────────────────────────────────────────────────────────
    //  EFFECT APPLIERS
    // ─────────────────────────────────────────────────────────────────────

    private static void ApplyEffects(CardConfig card,
                                     FactionModel faction,
                                     int?         targetRegionId,
                                     int?         targetArmyId,
                                     MapModel     map)
    {
        // A card with no effects is still paid for and uses an action.
        if (card.Effects == null || card.Effects.Length == 0) return;

        // Effects run in array order, so a later effect sees the results of earlier ones, such as
        // a Terraform before a PlaceBuilding on the same region.
        foreach (var effect in card.Effects)
            ApplyEffect(effect, map, faction, targetRegionId, targetArmyId);
    }

    private static void ApplyEffect(CardEffect   effect,
                                    MapModel     map,
                                    FactionModel faction,
                                    int?         targetRegionId,
                                    int?         targetArmyId)
    {
        switch (effect.EffectType)
        {
            case CardEffectType.GainGold:
                // Gold is simply added, so a negative Value lowers it.
                faction.Gold += effect.Value;
                break;

            case CardEffectType.SpawnArmy:
                // Without a region target, or with no army config, the effect does nothing and no
                // error is raised.
                if (targetRegionId == null || effect.Army == null) break;
                map.Armies.Add(new ArmyModel(faction.Id, effect.Army, targetRegionId.Value));
                // Slots are reassigned after the add, so the new army is included.
                map.AssignSlots(targetRegionId.Value);
                break;

            case CardEffectType.PlaceBuilding:
                if (targetRegionId == null || effect.Building == null) break;
                // The region is used without a null check, so this assumes the id names an
                // existing region, as region target types are checked to do.
                map.GetRegion(targetRegionId.Value).Building = effect.Building;
                break;

            case CardEffectType.Terraform:
                if (targetRegionId == null) break;
                map.GetRegion(targetRegionId.Value).Terrain = effect.Terrain;
                break;

            case CardEffectType.DestroyArmy:
                if (targetArmyId == null) break;
                var target = FindArmy(targetArmyId.Value, map);
                // A missing army id is ignored.
                if (target != null) map.Armies.Remove(target);
                break;

            case CardEffectType.AstralWind:
                Debug.LogError($"[CardSystem] AstralWind — stub");
                break;
            case CardEffectType.ArcaneShock:
                Debug.LogError($"[CardSystem] ArcaneShock — stub");
                break;
        }
    }

    /// <summary>
    /// Linear scan that returns the first army with a matching id, or null if none match.
    /// </summary>
    private static ArmyModel FindArmy(int armyId, MapModel map)
    {
        foreach (var a in map.Armies)
            if (a.Id == armyId) return a;
        return null;
    }
}
