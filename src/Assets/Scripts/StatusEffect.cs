/// <summary>
/// Plain data holder for a status: its type, a duration and a magnitude that defaults to 1.
/// </summary>
public class StatusEffect
{
    public StatusType type;
    public int duration;
    public int magnitude;

    public StatusEffect(StatusType type, int duration, int magnitude = 1)
    {
        this.type = type;
        this.duration = duration;
        this.magnitude = magnitude;
    }
}
