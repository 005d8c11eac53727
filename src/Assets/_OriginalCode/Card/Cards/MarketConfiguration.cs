using Configurations.Model;
using Newtonsoft.Json;
using TMPro;  

public sealed class MarketConfig : GameConfiguration
{
    [JsonProperty("pool0")]         public readonly CardConfig[] Pool0;
    [JsonProperty("pool1")]         public readonly CardConfig[] Pool1;
    [JsonProperty("pool2")]         public readonly CardConfig[] Pool2;

    /// <summary>
    /// Scaling applied to army base cost per unit in the faction's army list.
    /// index 0 = 1st army = cost 1, index 1 = 2nd = cost 2, etc.
    /// </summary>
    [JsonProperty("army_cost_scale")]
    public readonly int[] ArmyCostScale;

    public CardConfig[] GetPool(int index)
    {
        // Only indices 0 to 2 map to pools. Any other index returns null.
        switch (index)
        {
            case 0: return Pool0;
            case  1: return Pool1;
            case  2: return Pool2;
            default: return null;
        }
    }

    public int GetArmyCost(int armyIndex)
    {
        // With no table, or past its end, the cost is index + 1. For example, index 3 with a
        // 3-entry table costs 4.
        if (ArmyCostScale != null && armyIndex < ArmyCostScale.Length)
            return ArmyCostScale[armyIndex];
        return armyIndex + 1; // Fallback: 1 gold per level
    }
}
