/*
 * Holds one faction's turn state: gold, AI flag, display config, remaining actions and three
 * market card slots. InitMarket fills the market, and RefreshMarketCards redraws it; MapModel
 * calls RefreshMarketCards whenever this faction's turn starts.
 */
using Configurations.Model;
using Configurations.Scriptable;
using UnityEngine;

public class FactionModel
{
    public int Id;

    public int Gold;

    public string Name;

    public bool IsAI;

    public FactionConfig Visual;

    public Color Color => Visual?.Color ?? Color.white;

    public MarketConfig MarketConfig;

    public int ActionsRemaining = 2;

    public CardConfig[] MarketSlots = new CardConfig[3];

    public FactionModel(int id, FactionConfig visual = null, bool isAI = false, int startGold = 1)
    {
        Id = id;
        Visual = visual;
        // Without a visual config the name falls back to "Faction 0", "Faction 1" and so on.
        Name = visual?.NameKey ?? $"Faction {id}";
        Gold = startGold;
        IsAI = isAI;
    }

    public void InitMarket(MarketConfig config, System.Random rng)
    {
        MarketConfig = config;
        MarketSlots = new CardConfig[3];
        RefreshMarketCards(rng);
    }

    public void RefreshMarketCards(System.Random rng)
    {
        // With no market config the current slots are left unchanged.
        if (MarketConfig == null)
            return;

        for (int i = 0; i < MarketSlots.Length; i++)
        {
            var pool = MarketConfig.GetPool(i);
            // Slot i draws uniformly from pool i; a null or empty pool leaves that slot null.
            MarketSlots[i] = pool != null && pool.Length > 0
                ? pool[rng.Next(pool.Length)]
                : null;
        }
    }
}
