using System.Collections.Generic;
using Melmevo.Geodetics;

namespace Melmevo.Gnss.SatGen;

public sealed partial class LabSat4RTOutput
{
    /// <summary>
    /// A LabSat 4 RT output on the unit at the address, with the channel plan for the signals and quantization,
    /// a buffer as long as the given length, the start (null: straight away) and the reference clock; the unit's
    /// default data (TCP) and command (UDP) ports, no attenuations.
    /// </summary>
    public LabSat4RTOutput(string rigAddress, IEnumerable<SignalType> signalTypes, Quantization desiredQuantization,
        ref int bufferLength, GnssTime? trueTimeStart, ReferenceClock referenceClock)
        : this(rigAddress, signalTypes, GetChannelPlan(signalTypes, desiredQuantization), in bufferLength, trueTimeStart,
            referenceClock, null, DefaultDataPort, DefaultCommandPort)
    {
    }
}
