namespace Melmevo.Gnss.LabSat2RT
{
    /// <summary>
    /// The RF bands a LabSat 2 RT channel can play: channel 1 plays L1 (or E6 when L2 is on channel 2),
    /// channel 2 plays L2 or E6 (LabSat2Controller.SetBands).
    /// </summary>
    public enum ChannelBand
    {
        None,
        L1,
        L2,
        E6,
    }
}
