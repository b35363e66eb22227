using System.Collections.Generic;

namespace Melmevo.Gnss.SatGen;

public partial class LabSat4Output
{
    /// <summary>A LabSat 4 file output with the channel plan for the signals and quantization.</summary>
    public LabSat4Output(string filePath, IEnumerable<SignalType> signalTypes, Quantization desiredQuantization)
        : this(filePath, signalTypes, GetChannelPlan(signalTypes, desiredQuantization))
    {
    }
}
