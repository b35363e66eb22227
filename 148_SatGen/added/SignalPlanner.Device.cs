using System.Collections.Generic;
using System.Linq;
using Melmevo.Gnss;

internal static partial class SignalPlanner
{
    /// <summary>
    /// The signals the device can be given, per constellation, as a dictionary that FilterSignalsForDevice then
    /// narrows: the device's own list where GetDefaultSignals has one, else every signal the program knows.
    /// </summary>
    private static Dictionary<ConstellationType, IReadOnlyList<SignalType>> GetDeviceSignalsSupportedByRAPS(global::Melmevo.SatGen.Core.OutputDevice outputDevice)
    {
        var deviceSignals = GetDefaultSignals(outputDevice);
        var signals = deviceSignals.Count != 0 ? deviceSignals : GetAllSignals();
        return signals.ToDictionary(kvp => kvp.Key, kvp => (IReadOnlyList<SignalType>)kvp.Value.ToArray());
    }
}
