/*
 * Displays one building in a region: it remembers the building's config and region id and tints
 * every child renderer with the given colour.
 */
using Configurations.Scriptable;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class BuildingView : MonoBehaviour
{
    public BuildingConfig Config { get; private set; }
    public int RegionId { get; private set; }

    public void Initialize(BuildingConfig config, int regionId, Color color)
    {
        Config = config;
        RegionId = regionId;
        ApplyColor(color);
    }

    public void ApplyColor(Color color)
    {
        var rend = GetComponentsInChildren<Renderer>();
        foreach (var r in rend)
            r.material.color = color;
    }
}
