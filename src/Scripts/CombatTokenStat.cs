/*
 * Holds one token's fight results for the combat result screens.
 */
using UnityEngine;

public class CombatTokenStat
{
    public string name;
    public int    damageDealt;
    public int    biserEarned;
    public bool   survived;
    public Color  tokenColor;
}
