/*
 * Asset that creates floating 3D text from a prefab at a world position and starts its animation.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Tyrants/Floating Text 3D Spawner", fileName = "FloatingText3DSpawner")]
public sealed class FloatingText3DSpawner : ScriptableObject
{
    [SerializeField] private FloatingText3DEffect prefab;

    /// <param name="startDelay">Seconds to wait before playing the animation.</param>
    public FloatingText3DEffect Spawn(string text, Vector3 worldPos, Color color,
        float startDelay = 0f, Transform parent = null)
    {
        // With no prefab assigned it logs a warning and returns null, so callers must allow for
        // null.
        if (prefab == null)
        {
            Debug.LogWarning("[FloatingText3DSpawner] prefab is not assigned.");
            return null;
        }

        // Spawned with identity rotation; the effect turns itself toward the camera once running.
        FloatingText3DEffect effect = Instantiate(prefab, worldPos, Quaternion.identity, parent);
        effect.Initialize(text, worldPos, color, startDelay);
        return effect;
    }

    /// <summary>Convenience overload — white color, no delay, world root parent.</summary>
    public FloatingText3DEffect Spawn(string text, Vector3 worldPos)
        => Spawn(text, worldPos, Color.white, 0f, null);
}
