namespace Melmevo.LabSat.Plugins.Model
{
    /// <summary>The GPS quantity that a CAN signal carries.</summary>
    public enum SignalName
    {
        Speed
    }
}
