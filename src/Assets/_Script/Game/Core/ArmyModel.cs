using Configurations.Scriptable;
using Configurations.Unity;

public sealed class ArmyModel
{
    /// <summary>
    /// Static, so ids keep rising across every map built in this process; they are unique but not
    /// reset per map.
    /// </summary>
    private static int _nextId;
    
    public int Id;
    public int FactionId;
    public ArmyConfig Config;
    /// <summary>
    /// Falls back to 2 steps when no config is set.
    /// </summary>
    public int MovementRange => Config?.MovementRange ?? 2;
    public int RegionId;

    /// <summary>
    /// Slot index within the region for non-overlapping display.
    /// -1 = not yet assigned (will be packed on next layout pass).
    /// </summary>
    public int SlotIndex = -1;

    /// <summary>True once this army has moved during the current turn.</summary>
    public bool HasMoved;

    public ArmyModel(int factionId, ArmyConfig config, int regionId)
    {
        Id = _nextId++;
        FactionId = factionId;
        Config = config;
        RegionId = regionId;
        HasMoved = false;
    }
}
