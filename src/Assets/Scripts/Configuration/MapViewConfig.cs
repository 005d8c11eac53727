/*
 * Asset holding the layout values that MapView passes to each RegionView: the army circle radius
 * and the heights of buildings and armies above the hex surface.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Tyrants/Map View Config", fileName = "MapViewConfig")]
public class MapViewConfig : ScriptableObject
{
    [Header("Layout")]
    [Tooltip("World-space radius of the circle armies are arranged in")]
    public float ArmyCircleRadius = 0.9f;

    [Tooltip("Y offset for building prefab above hex surface")]
    public float BuildingYOffset = 0.5f;

    [Tooltip("Y offset for army prefabs above hex surface")]
    public float ArmyYOffset = 0.3f;
}
