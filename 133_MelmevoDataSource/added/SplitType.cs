namespace Melmevo.DataSource
{
    /// <summary>
    /// The role of a gate (split line) on a track.
    /// </summary>
    public enum SplitType
    {
        None,
        StartFinish,
        Start,
        Finish,
        Split,
        Gate,
        Intermediate,
        SplitStart,
        SplitFinish,
        SplitEnd,
        SplitNormal,
        Invalid,

        // the GalviVan module's names (117): a start gate, an end gate, a single split, and a
        // centre line split of its splits files
        CenterLine,
        StartGate = Start,
        EndGate = Finish,
        Single = Split
    }
}
