using UnityEngine;

[CreateAssetMenu(fileName = "Enemy", menuName = "PureTokens/Enemy")]
public class EnemyConfig : ScriptableObject
{
    public string enemyName;

    /// <summary>Жизни врага.</summary>
    public int vitality;

    /// <summary>Набор кубов врага (D6, D3 или смешанный боевой бросок).</summary>
    public DiceType[] dice;
    
    public bool isFinalBoss;
     
    public int biserReward; 
    public GameObject biserIndicatorPrefab;

    /// <summary>
    /// Выполняет бросок всех кубов врага и возвращает итоговую сумму.
    /// Если кубы не заданы — кидает 1D6 по умолчанию.
    /// </summary>
    public int RollDice()
    {
        // No dice configured means one plain roll; the int overload of Random.Range excludes its
        // upper bound, so this gives 1..6.
        if (dice == null || dice.Length == 0)
            return Random.Range(1, 7);

        int total = 0;
        foreach (DiceType d in dice)
            total += d != null ? d.Roll() : Random.Range(1, 7);
        return total;
    }
}
