/*
 * Designer-made asset, created from the Tyrants asset menu, that stores an army type, a display
 * name, a prefab and three integer combat modifiers edited in the Inspector.
 */
using UnityEngine;

// ============================================================
//  ARMY CONFIG — Army type and combat properties
// ============================================================
[CreateAssetMenu(fileName = "ArmyConfig", menuName = "Tyrants/Army Config")]
public class ArmyOldConfig : ScriptableObject
{
    [Header("Identity")]
    public ArmyType Type;
    public string DisplayName = "Infantry";

    [Header("Prefab")]
    public GameObject Prefab;

    [Header("Combat modifiers")]
    [Tooltip("+X attack on plains (Cavalry)")]
    public int AttackPlainBonus;
    
    [Tooltip("+X defense bonus (Guard)")]
    public int DefenseBonus;
    
    [Tooltip("Generic attack modifier")]
    public int AttackModifier;
}
