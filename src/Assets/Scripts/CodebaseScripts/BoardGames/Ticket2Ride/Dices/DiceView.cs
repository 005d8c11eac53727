/*
 * Shows one die with a chosen face and color, then removes itself. Initialize turns the mesh to
 * the face, tints the renderers, plays the spawn animation and starts a timer that plays the
 * despawn animation and later destroys the object.
 */
using System.Collections;
using UnityEngine;

public sealed class DiceView : MonoBehaviour
{
    [Header("Face rotations — one entry per face value 1–6")]
    [SerializeField]
    private DiceFaceRotation[] faceRotations = new DiceFaceRotation[6];

    [Header("References")]
    [SerializeField]
    private Transform  meshRoot;
    [SerializeField]
    private Renderer[] renderers;

    [Header("Animation (optional)")]
    [SerializeField]
    private Animator animator;

    [Header("Timing")]
    [SerializeField]
    private float  lifetime          = 3f;
    [SerializeField]
    private float  despawnDelay      = 2f;
    [SerializeField]
    private string spawnAnimName     = "Spawn";
    [SerializeField]
    private string despawnAnimName   = "Despawn";

    public void Initialize(int value, Color color)
    {
        ApplyFaceRotation(value);
        ApplyColor(color);

        if (animator != null && !string.IsNullOrEmpty(spawnAnimName))
            animator.Play(spawnAnimName, 0, 0f);

        StartCoroutine(LifetimeRoutine());
    }

    private void ApplyFaceRotation(int value)
    {
        if (meshRoot == null) return;

        // The first entry with a matching Value wins; a value with no entry leaves the rotation as
        // it was.
        foreach (DiceFaceRotation entry in faceRotations)
        {
            if (entry.Value == value)
            {
                meshRoot.localRotation = Quaternion.Euler(entry.EulerAngles);
                return;
            }
        }
    }

    private void ApplyColor(Color color)
    {
        if (renderers == null) return;
        foreach (Renderer r in renderers)
            if (r != null)
                r.material.color = color;
    }

    // The renderers' own material copies go with the die.
    private void OnDestroy()
    {
        if (renderers == null) return;
        foreach (Renderer r in renderers)
            if (r != null)
                Destroy(r.material);
    }

    private IEnumerator LifetimeRoutine()
    {
        yield return new WaitForSeconds(Mathf.Max(0f, despawnDelay));

        if (animator != null && !string.IsNullOrEmpty(despawnAnimName))
            animator.Play(despawnAnimName, 0, 0f);

        // The object is destroyed after lifetime seconds in total, e.g. despawn at 2 s, destroy at
        // 3 s; if lifetime is below despawnDelay this wait is 0.
        yield return new WaitForSeconds(Mathf.Max(0f, lifetime - despawnDelay));
        Destroy(gameObject);
    }
}
