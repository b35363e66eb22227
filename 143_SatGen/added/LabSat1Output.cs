using System.Collections.Generic;

namespace Melmevo.Gnss.SatGen;

/// <summary>
/// The LabSat 1 file output. LabSat 1 records the GPS L1 band alone at one bit, so the caller gives only the file
/// path. Its own file layout is not in the tree: the samples are written in the LabSat 2 form (LabSat2Output) for
/// that one band.
/// </summary>
public sealed class LabSat1Output : LabSat2Output
{
    /// <summary>The signals a LabSat 1 carries.</summary>
    internal static readonly IReadOnlyList<SignalType> LabSat1Signals = new[] { SignalType.GpsL1CA };

    public LabSat1Output(string filePath)
        : base(filePath, LabSat1Signals, Quantization.OneBit)
    {
    }
}
