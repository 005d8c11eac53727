using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays one AI faction's turn as a coroutine: armies move first, then market cards are played.
/// Every UI reference may be left unassigned.
/// </summary>
public sealed class AiController : MonoBehaviour
{
    // ── UI (all optional) ─────────────────────────────────────────────────
    [Header("UI — all optional")]
    [Tooltip("Root panel shown while the AI is taking its turn.")]
    [SerializeField] private GameObject aiPanel;
    [Tooltip("Text that displays the AI's current 'thought'.")]
    [SerializeField] private TMP_Text   thoughtText;
    [Tooltip("Button the player can press to skip AI animation.")]
    [SerializeField] private Button     skipButton;

    // ── Timing ────────────────────────────────────────────────────────────
    [Header("Timing")]
    [Tooltip("Delay between each AI action (move / card play).")]
    [SerializeField] private float actionDelay = 0.7f;
    [Tooltip("Delay after camera animation before the action executes.")]
    [SerializeField] private float cameraDelay = 0.4f;

    // ── AI behaviour tuning ───────────────────────────────────────────────
    [Header("Probabilities")]
    [Tooltip("Chance (0–1) that each army will move this turn.")]
    [Range(0f, 1f)] [SerializeField] private float moveChance     = 0.9f;
    [Tooltip("Chance (0–1) that each market card will be played this turn.")]
    [Range(0f, 1f)] [SerializeField] private float playCardChance = 0.5f;

    /// <summary>
    /// Reset at the start of each turn. While it is set, delays and camera moves are skipped, but
    /// every action still runs.
    /// </summary>
    private bool _skip;

    // ─────────────────────────────────────────────────────────────────────

    /// <summary>Called by the Skip button or externally.</summary>
    public void Skip() { _skip = true; }

    /// <summary>
    /// Coroutine that drives the AI faction's full turn.
    /// </summary>
    public IEnumerator RunTurn(FactionModel  faction,
                               MapModel      map,
                               MapView       mapView,
                               LandscapeRegionView landscapeView,
                               CameraController   camera,
                               float             cameraDistance,
                               System.Random     rng)
    {
        _skip = false;
        aiPanel.SetActiveSafe(true);
        // The listener added here is removed at the end of the turn, so listeners do not pile up
        // across turns.
        skipButton.OnClickAddListenerSafe(Skip);

        Think($"{faction.Name} is planning...");
        yield return Delay(actionDelay * 0.5f);

        // ── Phase 1: Move armies ──────────────────────────────────────────
        yield return MoveArmies(faction, map, mapView, camera, cameraDistance, rng);

        // ── Phase 2: Play market cards ────────────────────────────────────
        yield return PlayCards(faction, map, mapView, landscapeView, camera, cameraDistance, rng);

        Think(string.Empty);
        aiPanel.SetActiveSafe(false);
        // This removes every listener on the button, not only the one added in RunTurn.
        skipButton.OnClickRemoveAllListenersSafe();
    }

    // ─────────────────────────────────────────────────────────────────────
    //  MOVE
    // ─────────────────────────────────────────────────────────────────────

    private IEnumerator MoveArmies(FactionModel  faction,
                                   MapModel      map,
                                   MapView       mapView,
                                   CameraController camera,
                                   float         cameraDist,
                                   System.Random rng)
    {
        // Snapshot — armies may be removed during iteration
        var armies = new List<ArmyModel>();
        // Only this faction's armies that have not moved yet are collected. The copy lets the
        // map's list change while moves run.
        foreach (var a in map.Armies)
            if (a.FactionId == faction.Id && !a.HasMoved)
                armies.Add(a);

        foreach (var army in armies)
        {
            // NextDouble is in [0, 1), so a moveChance of 1 means every army moves.
            if (rng.NextDouble() > moveChance) continue;

            var reachable = map.GetReachableRegions(army);
            if (reachable.Count == 0) continue;

            // Priority: enemy regions first, then own
            var enemy    = new List<int>();
            var own      = new List<int>();

            foreach (int id in reachable)
            {
                var r = map.GetRegion(id);
                if (r.FactionId != faction.Id) enemy.Add(id);
                else                           own.Add(id);
            }

            // Enemy regions always take priority. Own regions are used only when no enemy region
            // is reachable. The pool is never empty because reachable has at least one entry here.
            var pool = enemy.Count > 0 ? enemy : own;
            int targetId = pool[rng.Next(pool.Count)];
            var target   = map.GetRegion(targetId);

            Think($"{faction.Name}: advancing to {target.Name}");

            // Camera animation
            if (!_skip)
            {
                camera.MoveAnimated(
                    to:             new Vector3(target.X, 0f, target.Z),
                    toRotation:     new Vector3(0f, 0f, -cameraDist),
                    moveDuration:   0.6f,
                    rotateDuration: 0f);
                yield return Delay(cameraDelay);
            }

            // The origin is read before MoveArmy so the visual move gets the region the army left.
            int fromId = army.RegionId;
            map.MoveArmy(army, targetId);
            mapView?.MoveArmyVisual(army, fromId, targetId);

            yield return Delay(actionDelay);
        }
    }

    // ─────────────────────────────────────────────────────────────────────
    //  PLAY CARDS
    // ─────────────────────────────────────────────────────────────────────

    private IEnumerator PlayCards(FactionModel  faction,
                                  MapModel      map,
                                  MapView       mapView,
                                  LandscapeRegionView landscapeView,
                                  CameraController    camera,
                                  float          cameraDist,
                                  System.Random  rng)
    {
        if (faction.MarketSlots == null) yield break;

        // Iterates a copy of the hand, because PlayCard clears the played card's slot in
        // MarketSlots.
        var slots = new List<CardConfig>(faction.MarketSlots);
        foreach (var card in slots)
        {
            // Checked before the dice roll, so the loop stops as soon as actions run out.
            if (faction.ActionsRemaining <= 0) break;
            if (rng.NextDouble() > playCardChance) continue;

            // ── Determine target ──────────────────────────────────────────
            int?  targetRegionId = PickTargetRegion(card, faction, map, rng);
            // Each picker returns null for target types it does not handle, so at most one of the
            // two targets is set.
            int?  targetArmyId   = PickTargetArmy(card,   faction, map, rng);

            // No valid target → skip
            if (card.TargetType != CardTargetType.None
                && targetRegionId == null && targetArmyId == null)
                continue;

            RegionModel targetRegion = targetRegionId.HasValue
                ? map.GetRegion(targetRegionId.Value) : null;

            Think($"{faction.Name}: casting {card.name}");

            // Camera
            if (!_skip && targetRegion != null)
            {
                camera.MoveAnimated(
                    to:             new Vector3(targetRegion.X, 0f, targetRegion.Z),
                    toRotation:     new Vector3(0f, 0f, -cameraDist),
                    moveDuration:   0.6f,
                    rotateDuration: 0f);
                yield return Delay(cameraDelay);
            }

            // PlayCard re-checks gold, actions and target. A failed play still waits actionDelay,
            // and the views are refreshed only after a success.
            bool success = CardSystem.PlayCard(card, faction, targetRegionId, targetArmyId, map);
            if (success)
            {
                mapView?.SyncWithModel();
                landscapeView?.Repaint(map);
            }

            yield return Delay(actionDelay);
        }
    }

    // ─────────────────────────────────────────────────────────────────────
    //  TARGET PICKERS
    // ─────────────────────────────────────────────────────────────────────

    private static int? PickTargetRegion(CardConfig  card,
                                         FactionModel faction,
                                         MapModel     map,
                                         System.Random rng)
    {
        var candidates = new List<int>();
        switch (card.TargetType)
        {
            case CardTargetType.OwnRegion:
                foreach (var r in map.Regions)
                    if (!r.IsImpassable && r.FactionId == faction.Id) candidates.Add(r.Id);
                break;
            case CardTargetType.EnemyRegion:
                foreach (var r in map.Regions)
                    if (!r.IsImpassable && r.FactionId != faction.Id) candidates.Add(r.Id);
                break;
            case CardTargetType.AnyRegion:
                foreach (var r in map.Regions)
                    if (!r.IsImpassable) candidates.Add(r.Id);
                break;
            default: return null;
        }
        // Picks uniformly among passable candidates, or returns null when there are none.
        return candidates.Count > 0 ? candidates[rng.Next(candidates.Count)] : (int?)null;
    }

    private static int? PickTargetArmy(CardConfig  card,
                                       FactionModel faction,
                                       MapModel     map,
                                       System.Random rng)
    {
        // Only EnemyArmy cards target an army. Any army not owned by this faction qualifies.
        if (card.TargetType != CardTargetType.EnemyArmy) return null;
        var enemies = new List<ArmyModel>();
        foreach (var a in map.Armies)
            if (a.FactionId != faction.Id) enemies.Add(a);
        return enemies.Count > 0 ? enemies[rng.Next(enemies.Count)].Id : (int?)null;
    }

    // ─────────────────────────────────────────────────────────────────────
    //  HELPERS
    // ─────────────────────────────────────────────────────────────────────

    private void Think(string text)
    {
        // Clearing the text with an empty string is not logged.
        thoughtText.SetTextSafe(text);
        if (!string.IsNullOrEmpty(text))
            Debug.Log($"[AI] {text}");
    }

    private IEnumerator Delay(float seconds)
    {
        // When skipping, or when seconds is zero or less, no WaitForSeconds is issued.
        if (!_skip && seconds > 0f)
            yield return new WaitForSeconds(seconds);
    }
}
