namespace Melmevo.LabSat.Plugins.Model
{
    /// <summary>How a signal's value is coded in its bytes.</summary>
    public enum NumberFormat
    {
        UnsignedInteger
    }
}
