namespace Melmevo.LabSat.Plugins.Model
{
    /// <summary>Byte order of a signal in the CAN data field.</summary>
    public enum CanFormat
    {
        Intel
    }
}
