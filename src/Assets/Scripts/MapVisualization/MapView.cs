/*
 * Builds scene objects for a MapModel: one GameObject with a RegionView per region, and one prefab
 * instance per army placed at its region slot. Views are kept in dictionaries keyed by region id
 * and army id so later calls can find them. Move, refresh and remove calls, together with
 * SyncWithModel, reposition or rebuild visuals after the model changes. Initialize must run first,
 * because every other method reads _map and _views.
 */
using System.Collections.Generic;
using Configurations.Model;
using Configurations.Unity;
using UnityEngine;

public class MapView : MonoBehaviour
{
    /// <summary>
    /// Handed unchanged to every RegionView in Initialize.
    /// </summary>
    [SerializeField] private MapViewConfig   config;
    [SerializeField] private HexLandscape    hexLandscape;

    [Tooltip("Prefab with RegionView component. Slot layout is configured there. Falls back to an empty GameObject if not assigned.")]
    [SerializeField] private GameObject      regionPrefab;

    /// <summary>
    /// Keyed by region id; _armyViews, by contrast, holds only armies whose prefab carries an
    /// ArmyView.
    /// </summary>
    private readonly Dictionary<int, RegionView>  _views      = new();
    private readonly Dictionary<int, ArmyView>    _armyViews  = new();
    private AssetRegistry                         _assets;
    private MapModel                              _map;

    public IReadOnlyDictionary<int, RegionView> Views => _views;

    public void Initialize(MapModel map, HexLandscape landscape = null, AssetRegistry assets = null)
    {
        _map    = map;
        _assets = assets;
        // A landscape passed in overrides the serialized hexLandscape.
        var terrain = landscape != null ? landscape : hexLandscape;

        foreach (var region in map.Regions)
        {
            GameObject go;
            if (regionPrefab != null)
                go = Instantiate(regionPrefab, transform);
            else
            {
                go = new GameObject();
                go.transform.SetParent(transform, false);
            }

            go.name              = $"Region_{region.Id}";
            // Regions sit on y = 0 at the model's X and Z.
            go.transform.position = new Vector3(region.X, 0f, region.Z);

            // The prefab's own RegionView is reused when present; otherwise one is added.
            if (!go.TryGetComponent<RegionView>(out var rv)) rv = go.AddComponent<RegionView>();
            rv.Initialize(region, config, map, terrain, assets);
            // A repeated region Id overwrites the earlier entry.
            _views[region.Id] = rv;
        }

        // Armies are spawned only after all regions exist, so the slot lookup below can find their
        // region views.
        foreach (var army in map.Armies)
            SpawnArmy(army);
    }

    private void SpawnArmy(ArmyModel army)
    {
        // An army with no prefab gets no visual and no _armyViews entry.
        var prefab = army.Config?.Prefab?.Get<GameObject>(_assets);
        if (prefab == null) return;

        var go = Instantiate(prefab, transform);

        // If the region has no view, the army keeps the position it was instantiated with.
        if (_views.TryGetValue(army.RegionId, out var rv))
        {
            // A slot position depends on the region's slot capacity as well as the slot index.
            int total = _map.GetSlotCapacity(army.RegionId);
            go.transform.position = rv.GetSlotWorldPosition(army.SlotIndex, total);
        }

        // An army whose faction is unknown is drawn white.
        var color = _map.GetFaction(army.FactionId)?.Color ?? Color.white;

        if (go.TryGetComponent<ArmyView>(out var armyView))
        {
            armyView.Initialize(army, color);
            _armyViews[army.Id] = armyView;
        }
        else
        {
            // Fallback: colour mesh renderers directly if ArmyView isn't on the prefab
            foreach (var r in go.GetComponentsInChildren<Renderer>())
                r.material.color = color;
        }
    }

    public ArmyView GetArmyView(int armyId)
        => _armyViews.TryGetValue(armyId, out var v) ? v : null;

    // Moves an army from one region's slots to another's. Re-positions the source region's armies, then places the army at the target.
    public void MoveArmyVisual(ArmyModel army, int sourceRegionId, int targetRegionId)
    {
        // Both steps read the model, so the army's new region and slot must already be set there;
        // the source region's remaining armies slide into their updated slots first.
        RefreshRegionSlots(sourceRegionId, animated: true);
        MoveArmyToSlot(army, targetRegionId);
    }

    // Animate an army to its current slot in a region. Does not touch other armies.
    public void MoveArmyToSlot(ArmyModel army, int regionId, bool animated = true)
    {
        if (!_views.TryGetValue(regionId, out var region)) return;
        if (!_armyViews.TryGetValue(army.Id, out var view)) return;
        // A negative slot index means the army has no slot, and its view is left where it is.
        if (army.SlotIndex < 0) return;

        int total = _map.GetSlotCapacity(regionId);
        Vector3 pos = region.GetSlotWorldPosition(army.SlotIndex, total);

        if (animated)
            view.AnimateToPosition(pos);
        else
            view.transform.position = pos;
    }

    // Re-position all army visuals in a region after slot indices change.
    public void RefreshRegionSlots(int regionId, bool animated = false)
    {
        if (!_views.TryGetValue(regionId, out var region)) return;

        // Only armies that have a view are moved; the others are skipped.
        var regionArmies = _map.GetArmiesInRegion(regionId);
        int total = _map.GetSlotCapacity(regionId);

        foreach (var army in regionArmies)
        {
            var target = region.GetSlotWorldPosition(army.SlotIndex, total);
            if (_armyViews.TryGetValue(army.Id, out var view))
            {
                if (animated) view.AnimateToPosition(target);
                else          view.transform.position = target;
            }
        }
    }

    public void RefreshArmyMovedStates()
    {
        // An army view with no Army is marked as not moved.
        foreach (var (_, view) in _armyViews)
            view?.SetMoved(view.Army?.HasMoved ?? false);
    }

    public void RemoveArmy(int armyId)
    {
        if (!_armyViews.TryGetValue(armyId, out var view)) return;
        // The entry is removed before the object is destroyed, so ids without a view are ignored
        // with no side effects.
        _armyViews.Remove(armyId);
        if (view != null) Destroy(view.gameObject);
    }

    // Call after model changes (combat, movement) to bring visuals back in sync.
    public void SyncWithModel()
    {
        // Runs four passes: remove views whose army is gone, spawn armies without a view, snap
        // slots in every region that holds an army, then refresh every region's building.
        var aliveIds = new HashSet<int>();
        foreach (var a in _map.Armies) aliveIds.Add(a.Id);

        // Ids are collected first because removing from _armyViews while enumerating its Keys
        // would throw.
        var toRemove = new List<int>();
        foreach (var id in _armyViews.Keys)
            if (!aliveIds.Contains(id)) toRemove.Add(id);
        foreach (var id in toRemove) RemoveArmy(id);

        foreach (var army in _map.Armies)
            if (!_armyViews.ContainsKey(army.Id)) SpawnArmy(army);

        // Only regions that still hold an army are re-slotted; a region emptied by combat has
        // nothing to move.
        var dirtyRegions = new HashSet<int>();
        foreach (var army in _map.Armies) dirtyRegions.Add(army.RegionId);
        foreach (var regionId in dirtyRegions)
            RefreshRegionSlots(regionId);

        foreach (var (regionId, rv) in _views)
            rv.RefreshBuilding(_map, _assets);
    }

    public RegionView GetView(int regionId)
        => _views.TryGetValue(regionId, out var v) ? v : null;

    private void OnDrawGizmos()
    {
        // Draws green links between neighbouring regions, but only after Initialize has filled
        // _views.
        if (_views.Count == 0) return;
        Gizmos.color = Color.green;
        var drawn = new HashSet<(int, int)>();
        foreach (var (id, rv) in _views)
        {
            if (rv?.Model == null) continue;
            foreach (int nId in rv.Model.NeighborIds)
            {
                // Each pair is stored in ascending id order, so the link between regions 7 and 3
                // becomes (3, 7) and is drawn once.
                var key = id < nId ? (id, nId) : (nId, id);
                if (!drawn.Add(key)) continue;
                // A neighbour id without a view draws no line.
                if (_views.TryGetValue(nId, out var nRv) && nRv != null)
                    Gizmos.DrawLine(rv.transform.position, nRv.transform.position);
            }
        }
    }
}
