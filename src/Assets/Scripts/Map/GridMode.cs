/// <summary>
/// Map layout choice between square and hex grids; Square is the default value.
/// </summary>
public enum GridMode
{
    Square,
    Hex
}
