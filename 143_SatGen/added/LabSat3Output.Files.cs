using System.Collections.Generic;
using System.IO;

namespace Melmevo.Gnss.SatGen;

/// <summary>
/// The LabSat 3 writer's start: the recording is split into files of at most MaxLabSat3FileSizeInBytes, each
/// named after the given path and its block number (WriteIdTag), and each starts with the file header. The
/// header's layout is not in the tree beyond the three bytes the class defines; they are written in the order
/// it declares them (sync, command, status).
/// </summary>
public partial class LabSat3Output
{
    public LabSat3Output(string filePath, IEnumerable<SignalType> signalTypes, Quantization desiredQuantization)
        : base(filePath, GetChannelPlan(signalTypes, desiredQuantization))
    {
        channel0 = Path.Combine(Path.GetDirectoryName(filePath) ?? string.Empty, Path.GetFileNameWithoutExtension(filePath));
        fileHeader = new[] { QuantizationOffset, SubframeLength, BytesPerSample };
    }
}
