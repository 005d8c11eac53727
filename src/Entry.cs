/*
 * At start, shows the main menu through the assigned scene context.
 */
using UnityEngine;

public sealed class Entry : MonoBehaviour
{

    [SerializeField] private SceneContext _sceneContext;

    private void Start()
    {
        _sceneContext.Show(new MainMenuToken());
    }
}
