/*
 * Keeps a rolling list of readable event lines and shows them in a collapsible text panel. Each
 * add appends to _lines, drops the oldest entries beyond maxLines, and rewrites the whole text
 * from the list. The typed helpers turn combat rounds, turn starts and card purchases or plays
 * into lines and route them through AddLine or AddLines. Start applies the serialized isVisible
 * state and hooks the toggle button, which flips that state; OnDestroy removes the button's
 * listeners.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// A small collapsible panel that records game events as readable lines.
// Attach to a UI GameObject in the scene. The panel collapses/expands on
// the small button so it never permanently obscures the map.
public sealed class CombatLogUI : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private int     maxLines = 14;

    [Header("References")]
    [SerializeField] private TMP_Text     logText;
    [SerializeField] private GameObject   contentPanel;
    [SerializeField] private Button       toggleButton;
    [SerializeField] private TMP_Text     toggleLabel;
    /// <summary>
    /// Serialized starting state, so the default of false opens the panel collapsed.
    /// </summary>
    [SerializeField] private bool         isVisible = false;

    /// <summary>
    /// Oldest line sits at index 0, so trimming always removes from the front.
    /// </summary>
    private readonly List<string> _lines = new();

    private void Start()
    {
        // The collapse state is applied before the listener is hooked, so the panel matches
        // isVisible from the first frame.
        ApplyCollapseState();
        toggleButton.OnClickAddListenerSafe(OnToggleClicked);
    }

    private void OnDestroy() => toggleButton.OnClickRemoveAllListenersSafe();

    // ── Public API ────────────────────────────────────────────────

    public void AddLine(string line)
    {
        _lines.Add(line);
        while (_lines.Count > maxLines) _lines.RemoveAt(0);
        RebuildText();
    }

    /// <summary>
    /// Trimming runs once after the whole batch is added, so a batch longer than maxLines keeps
    /// only its last maxLines lines, and the text is rebuilt once per batch.
    /// </summary>
    public void AddLines(IEnumerable<string> lines)
    {
        foreach (var l in lines) _lines.Add(l);
        while (_lines.Count > maxLines) _lines.RemoveAt(0);
        RebuildText();
    }

    /// <summary>
    /// The separator is an empty line and counts toward maxLines like any other line.
    /// </summary>
    public void AddSeparator() => AddLine(string.Empty);

    public void Clear()
    {
        // The text is blanked directly instead of through RebuildText; the result is the same
        // empty display.
        _lines.Clear();
        if (logText != null) logText.text = string.Empty;
    }

    // ── Typed log helpers ─────────────────────────────────────────

    public void LogCombatRound(CombatRound round, RegionModel region, MapModel map)
    {
        // A faction id with no match in the map shows as "?".
        string attacker = map.GetFaction(round.AttackerFactionId)?.Name ?? "?";
        // A garrison defender is always labelled "Garrison" and DefenderFactionId is not looked
        // up.
        string defender = round.IsGarrison
            ? "Garrison"
            : map.GetFaction(round.DefenderFactionId)?.Name ?? "?";
        string regionName = region?.Name ?? $"Region {round.RegionId}";

        var lines = new List<string>();
        string vs = $"attacks {defender}";
        lines.Add($"⚔  {regionName}  —  {attacker} {vs}");

        foreach (var roll in round.AttackerRolls)
            lines.Add(FormatRollLine(roll));
        // The first roll's Total is labelled as best, and the line is skipped when there are no
        // rolls.
        if (round.AttackerRolls.Length > 0)
            lines.Add($"  → best: {round.AttackerRolls[0].Total}");

        if (round.IsGarrison)
        {
            // The garrison's −2 is applied only in this text, e.g. GarrisonRoll 5 prints "5 (−2) =
            // 3".
            lines.Add($"  Garrison: {round.GarrisonRoll} (−2) = {round.GarrisonRoll - 2}");
        }
        else
        {
            foreach (var roll in round.DefenderRolls)
                lines.Add(FormatRollLine(roll));
            if (round.DefenderRolls.Length > 0)
                lines.Add($"  → best: {round.DefenderRolls[0].Total}");
        }

        // Retreat is checked before AttackerWins, so a round with both flags set is reported as a
        // retreat.
        if (round.AttackerRetreats)
        {
            lines.Add($"  {defender} holds — attackers retreat!");
            // A negative retreat region id is the no-retreat case, and every attacking army is
            // then reported eliminated.
            if (round.AttackerRetreatedToRegionId >= 0)
            {
                string retreatRegion = map.GetRegion(round.AttackerRetreatedToRegionId)?.Name
                    ?? $"Region {round.AttackerRetreatedToRegionId}";
                // One line is written per attacker roll, that is, per attacking army.
                foreach (var roll in round.AttackerRolls)
                    lines.Add($"  {roll.Army.Config?.Name ?? "Army"} ({attacker}) retreats to {retreatRegion}.");
            }
            else
            {
                foreach (var roll in round.AttackerRolls)
                    lines.Add($"  {roll.Army.Config?.Name ?? "Army"} ({attacker}) eliminated — no retreat path.");
            }
        }
        else if (round.AttackerWins)
        {
            // A garrison capture prints no casualty line, even if Casualty is set.
            if (round.IsGarrison)
            {
                lines.Add($"  Garrison broken — region captured!");
                lines.Add($"  {attacker} captures {regionName}!");
            }
            else
            {
                lines.Add($"  {attacker} wins the round!");
                if (round.Casualty != null)
                    lines.Add($"  {round.Casualty.Config?.Name ?? "Army"} ({defender}) eliminated.");
            }
        }
        else
        {
            // When the defender holds, the casualty is named with the attacker's faction.
            lines.Add($"  {defender} holds!");
            if (round.Casualty != null)
                lines.Add($"  {round.Casualty.Config?.Name ?? "Army"} ({attacker}) eliminated.");
        }

        // The whole round is added as one batch, so a long round can push several earlier lines
        // out at once.
        AddLines(lines);
    }

    public void LogTurnStart(FactionModel faction, int round)
    {
        // A blank line precedes each turn header to separate turns visually.
        AddSeparator();
        AddLine($"— Round {round} — {faction?.Name ?? "?"}'s turn —");
    }

    public void LogCardBought(FactionModel faction, CardConfig card, int cost)
    {
        string name = faction?.Name ?? "?";
        string cardName = card?.Name ?? "?";
        AddLine($"{name} buys {cardName} (−{cost} gold)");
    }

    public void LogCardPlayed(FactionModel faction, CardConfig card, string targetName = null)
    {
        string name  = faction?.Name ?? "?";
        string cardName = card?.Name ?? "?";
        // A null target leaves out the "on …" part of the message.
        string msg   = targetName != null
            ? $"{name} plays {cardName} on {targetName}"
            : $"{name} plays {cardName}";
        AddLine(msg);
    }

    // ── Panel toggle ──────────────────────────────────────────────

    private void OnToggleClicked()
    {
        isVisible = !isVisible;
        ApplyCollapseState();
    }

    private void ApplyCollapseState()
    {
        contentPanel.SetActiveSafe(isVisible);
        toggleLabel.SetTextSafe(isVisible ? "▲" : "▼");
    }

    // ── Internal ──────────────────────────────────────────────────

    private void RebuildText()
    {
        // Without a text reference nothing is drawn, but _lines has already been updated by the
        // caller.
        if (logText == null) return;
        var sb = new StringBuilder();
        for (int i = 0; i < _lines.Count; i++)
        {
            // A newline goes between lines only, so the text has no trailing newline.
            if (i > 0) sb.Append('\n');
            sb.Append(_lines[i]);
        }
        logText.text = sb.ToString();
    }

    private static string FormatRollLine(ArmyRoll r)
    {
        string name = r.Army.Config?.Name ?? "Army";
        // A positive modifier gets an explicit "+", a negative one keeps its own minus sign, and
        // zero is left out; Roll 4, Modifier 2, Total 6 and no config name give "  Army: 4 (+2) =
        // 6".
        string mod  = r.Modifier != 0 ? $" ({(r.Modifier > 0 ? "+" : "")}{r.Modifier})" : string.Empty;
        return $"  {name}: {r.Roll}{mod} = {r.Total}";
    }
}
