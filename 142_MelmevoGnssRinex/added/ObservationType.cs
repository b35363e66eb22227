namespace Melmevo.Gnss.Rinex;

/// <summary>
/// RINEX 2 observation type letters (the first letter of C1, L1, D1, S1 ...).
/// </summary>
public enum ObservationType : byte
{
    Pseudorange = (byte)'C',
    PseudorangeP = (byte)'P',
    Phase = (byte)'L',
    Doppler = (byte)'D',
    SignalStrength = (byte)'S',
}
