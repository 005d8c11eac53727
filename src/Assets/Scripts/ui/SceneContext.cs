using System;
using Tyrants.SceneManagement;
using UnityEngine;

/// <summary>
/// Shows one scene at a time under itself: the scene prefab whose token type is the token's type.
/// The previous scene is exited and destroyed first.
/// </summary>
public sealed class SceneContext : MonoBehaviour
{
    [SerializeField] private BaseScene[] scenes = new BaseScene[0];

    private BaseScene _current;

    public void Show(SceneToken token)
    {
        var prefab = Array.Find(scenes, s => s != null && s.TokenType == token.GetType());
        if (prefab == null)
        {
            Debug.LogError($"SceneContext: no scene for {token.GetType().Name}");
            return;
        }

        if (_current != null)
        {
            _current.Exit();
            Destroy(_current.gameObject);
        }

        _current = Instantiate(prefab, transform);
        _current.Enter(token);
    }
}
