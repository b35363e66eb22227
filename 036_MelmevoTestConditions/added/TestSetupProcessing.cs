using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.FileRoutines;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// The fuller form of ITestSetup.ProcessData that the test suite calls: it also tells whether
    /// samples before the index were rebuilt by the setup (their values changed), so that values
    /// computed from them can be taken again. The setups here process the samples as they are,
    /// so nothing is rebuilt.
    /// </summary>
    public static class TestSetupProcessing
    {
        public static void ProcessData(this ITestSetup setup, VBoxType vboxType, double gpsLatency, Collection<Sample> data, double sampleRateHz, int index, out bool wasReconstructed)
        {
            setup.ProcessData(vboxType, gpsLatency, data, sampleRateHz, index);
            wasReconstructed = false;
        }
    }
}
