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

        // a centre line split of the GalviVan module's splits files (117)
        CenterLine
    }
}
