using UnityEngine;

public class DiceSystemUnit : MonoBehaviour
{
    public Transform displayPos;
    public Transform landPos;

    public GameObject glassball;
    public Renderer   ballRenderer;
    public Material   ballActiveMat;
    public Material   ballInactiveMat;

    public Transform d6Cube;
    public Transform d3Cube;

    // Текущий выбранный куб (устанавливается в SetDiceType)
    [HideInInspector] public Transform diceCube;

    /// <summary>
    /// Both cubes start hidden and diceCube stays null until SetDiceType runs, so an unset unit
    /// skips its animation.
    /// </summary>
    void Awake()
    {
        if (d6Cube != null) d6Cube.gameObject.SetActive(false);
        if (d3Cube != null) d3Cube.gameObject.SetActive(false);
        diceCube = null;
    }

    /// <summary>
    /// Активирует нужный куб и делает его diceCube.
    /// Все прочие кубы прячутся. null — все кубы скрыты.
    /// </summary>
    public void SetDiceType(DiceType type)
    {
        // Both cubes are hidden first so that switching between D6 and D3 never leaves two cubes
        // visible.
        if (d6Cube != null) d6Cube.gameObject.SetActive(false);
        if (d3Cube != null) d3Cube.gameObject.SetActive(false);
        diceCube = null;

        if (type == null) return;

        // Any shape other than D3 uses d6Cube. If that cube is not assigned, diceCube stays null.
        Transform chosen = (type.shape == DiceType.Shape.D3) ? d3Cube : d6Cube;
        if (chosen != null)
        {
            chosen.gameObject.SetActive(true);
            diceCube = chosen;
        }
    }
}
