/// <summary>
/// Card categories; Economy, listed first, is the default value.
/// </summary>
public enum CardType
{
    Economy,
    Combat,
    Control,
    Infrastructure,
    Special
}
