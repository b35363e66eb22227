namespace Melmevo.Gnss
{
    /// <summary>
    /// The clock a live LabSat plays against: its own oscillator or an external reference (the LabSat 2 RT
    /// falls back to Internal when the device reports no external clock).
    /// </summary>
    public enum ReferenceClock
    {
        Internal,
        External,
    }
}
