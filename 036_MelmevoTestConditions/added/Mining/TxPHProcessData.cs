using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.FileRoutines;

namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// <see cref="ITestSetup"/>'s sample step, for callers that do not ask whether earlier samples were updated.
    /// </summary>
    public partial class MovingAverageTxPH
    {
        public void ProcessData(VBoxType vboxType, double gpsLatency, Collection<Sample> data, double sampleRateHz, int index)
        {
            ProcessData(vboxType, gpsLatency, data, sampleRateHz, index, out _);
        }
    }

    /// <inheritdoc cref="MovingAverageTxPH"/>
    public partial class TxPHGetCycles
    {
        public void ProcessData(VBoxType vboxType, double gpsLatency, Collection<Sample> data, double sampleRateHz, int index)
        {
            ProcessData(vboxType, gpsLatency, data, sampleRateHz, index, out _);
        }
    }
}
