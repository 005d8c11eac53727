/*
 * Unity component that creates its serialized faction settings on Awake, updates them every frame,
 * and loads build-index scene 0 when Escape is pressed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public sealed class BattleController : MonoBehaviour
{
    [SerializeField] private FactionSettings factions;

    private void Awake()
    {
        factions.Create();
    }

    void Start()
    {

    }

    void Update()
    {
        factions.Update();
        
        if (Input.GetKeyDown(KeyCode.Escape)) 
            SceneManager.LoadScene(0);
    }
}
