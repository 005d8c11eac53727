using Configurations.Model.Types;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Persistent UI element placed near the faction's profile / top bar.
/// Shows the 4 market slots (always 4, empty if not filled).
/// Clicking a filled slot triggers the buy callback for that slot.
///
/// ── SETUP ────────────────────────────────────────────────────────────────────
/// 1. Create a horizontal-layout panel above/near the top bar.
/// 2. Assign a CardView prefab.
/// 3. Create one child GameObject per market container and assign them.
/// 4. Assign a RerollButton (with a TMP_Text child showing the fee).
/// </summary>
public sealed class CardMarketUI : MonoBehaviour
{
    [Header("Slots (4)")]
    [SerializeField] private CardView[] slotViews = new CardView[4];

    [Header("Controls")]
    [SerializeField] private Button     rerollButton;
    [SerializeField] private TMP_Text    rerollCostText;

    private FactionModel          _faction;
    private System.Action<int>    _onBuySlot;   // callback(slotIndex)
    private System.Action         _onReroll;

    // ─────────────────────────────────────────────────────────────────────

    public void Initialize(FactionModel   faction,
                           System.Action<int> onBuySlot,
                           System.Action     onReroll)
    {
        _faction = faction;
        _onBuySlot = onBuySlot;
        _onReroll = onReroll;

        // Clearing first keeps repeated Initialize calls from stacking reroll handlers.
        rerollButton.OnClickRemoveAllListenersSafe();
        rerollButton.OnClickAddListenerSafe(() => _onReroll?.Invoke());

        Refresh();
    }

    public void Refresh()
    {
        if (_faction == null) return;

        var slots = _faction.MarketSlots;
        for (int i = 0; i < slotViews.Length; i++)
        {
            if (slotViews[i] == null) continue;

            CardConfig card = (slots != null && i < slots.Length) ? slots[i] : null;
            bool canAfford  = card != null && _faction.Gold >= card.Cost;

            // A per-iteration copy, so each callback reports its own slot. The for-loop variable
            // itself would be shared by every lambda.
            int captured = i;
            // The clicked card is ignored. The buy callback receives only the slot index.
            slotViews[i].Initialize(card, _ => _onBuySlot?.Invoke(captured));
            slotViews[i].SetInteractable(card != null && canAfford);
        }

        rerollButton.SetActiveSafe(false);
        rerollCostText.SetTextSafe(string.Empty);
    }
}
