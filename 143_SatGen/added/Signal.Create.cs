namespace Melmevo.Gnss.SatGen;

public sealed partial class Signal
{
    /// <summary>
    /// The individual signal types of a scenario's signal selection (one combined type per constellation),
    /// in the order given: the signal types a simulation generates.
    /// </summary>
    public static IEnumerable<SignalType> Create(IEnumerable<SignalType> signalTypes)
    {
        return signalTypes.SelectMany(GetIndividualSignalTypes).Distinct();
    }
}
