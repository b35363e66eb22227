namespace Melmevo.LabSat.Plugins
{
    /// <summary>The mode of the LabSat program's window, sent to plug-ins in ModeChanged.</summary>
    public enum UiMode
    {
        Idle,
        Configure
    }
}
