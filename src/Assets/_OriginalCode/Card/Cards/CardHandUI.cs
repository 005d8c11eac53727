using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI panel that displays the faction's current market hand
/// and allows the player to select one card to play.
///
/// ── SETUP ────────────────────────────────────────────────────────────────────
/// 1. Create a horizontal-layout panel in your UI Canvas.
/// 2. Add this component to it.
/// 3. Assign a CardView prefab.
/// 4. Call Initialize() once the faction is known.
/// </summary>
public sealed class CardHandUI : MonoBehaviour
{
    [SerializeField] private CardView       cardViewPrefab;
    [SerializeField] private RectTransform  container;

    /// <summary>
    /// Views are reused across refreshes. The list grows with the slot count and never shrinks.
    /// </summary>
    [SerializeField] private List<CardView> cards;

    private FactionModel _faction;
    private System.Action<CardConfig> _onCardSelected;
    private CardConfig _selected;

    // ─────────────────────────────────────────────────────────────────────

    public void Initialize(FactionModel faction, System.Action<CardConfig> onCardSelected)
    {
        _faction          = faction;
        _onCardSelected   = onCardSelected;
        Refresh();
    }

    /// <summary>
    /// Called externally when the player
    /// clicks a market slot to prepare it for use as a targeted card.
    /// </summary>
    public void SetSelected(CardConfig card)
    {
        _selected = card;
        RefreshHighlight();
    }

    /// <summary>Call whenever the hand changes (card played or refilled).</summary>
    public void Refresh()
    {
        // Does nothing until Initialize has supplied a faction.
        if (_faction == null) return;

        var slots = _faction.MarketSlots;
        int count = slots?.Length ?? 0;

        // Grow list if slot count increased
        while (cards.Count < count)
        {
            var view = Instantiate(cardViewPrefab, container);
            cards.Add(view);
        }

        for (int i = 0; i < count; i++)
        {
            var card = slots[i];
            cards[i].Initialize(card, OnCardClicked);
            bool canAfford = card != null && _faction.Gold >= card.Cost;
            // Empty slots and cards the faction cannot afford are shown but not clickable.
            cards[i].SetInteractable(card != null && canAfford);
        }

        // Views beyond the current slot count are reset to empty rather than destroyed.
        for (int i = count; i < cards.Count; i++)
            cards[i].Initialize(null, null);

        RefreshHighlight();
    }

    // ─────────────────────────────────────────────────────────────────────

    private void OnCardClicked(CardConfig card)
    {
        // Clicking the selected card again deselects it and reports null to the callback.
        if (_selected == card)
        {
            _selected = null;
            _onCardSelected?.Invoke(null);
        }
        else
        {
            _selected = card;
            _onCardSelected?.Invoke(card);
        }
        RefreshHighlight();
    }

    private void RefreshHighlight()
    {
        var slots = _faction?.MarketSlots;
        if (slots == null) return;
        // Bounded by both lengths. An empty slot is never highlighted, even while nothing is
        // selected.
        for (int i = 0; i < slots.Length && i < cards.Count; i++)
            cards[i].SetSelected(slots[i] != null && slots[i] == _selected);
    }
}
