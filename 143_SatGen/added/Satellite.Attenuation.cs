namespace Melmevo.Gnss.SatGen;

public abstract partial class Satellite
{
    /// <summary>
    /// The attenuation [dB] of the satellite's signals below the nominal level, as the scenario's timeline sets it.
    /// </summary>
    public double Attenuation { get; set; }
}
