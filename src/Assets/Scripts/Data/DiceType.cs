using UnityEngine;

[CreateAssetMenu(fileName = "DiceType", menuName = "PureTokens/DiceType")]
public class DiceType : ScriptableObject
{
    public enum Shape { D6, D3 }

    public Shape shape = Shape.D6;

    /// <summary>Минимальный результат. D3 → 1..3, D6 → 1..6.</summary>
    public int min = 1;

    /// <summary>Максимальный результат. D3 → 1..3, D6 → 1..6.</summary>
    public int max = 6;

    /// <summary>Случайный результат в диапазоне [min, max].</summary>
    public int Roll()
    {
        // The int overload excludes its upper bound, hence +1: min=1, max=6 yields 1..6.
        return Random.Range(min, max + 1);
    }

    /// <summary>
    /// Индекс грани (0–5) для куба с данным результатом.
    /// D3 зеркален: result=1 → грань 0 или 5 (рандом), result=3 → грань 2 или 3.
    /// </summary>
    public int GetFaceIndex(int result)
    {
        int idx = result - min; // 0-based
        // For a D3 with min=1, result 2 gives idx 1, shown as face 1 or face 4.
        if (shape == Shape.D3)
        {
            // Каждое значение D3 показывается одной из двух противоположных граней.
            return Random.Range(0, 2) != 0 ? (5 - idx) : idx;
        }
        return idx;
    }
}
