/// <summary>
/// Which end of a section is held when a speed change is fitted into it: forward (positive) keeps the entry
/// speed, the other way keeps the exit speed.
/// </summary>
public enum TravelDirection
{
    Forward,
    Negative,

    Positive = Forward,
    MaxEntrySpeed = Forward,
    MaxExitSpeed = Negative,
}
