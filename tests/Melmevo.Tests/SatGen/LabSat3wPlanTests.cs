using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;
using Xunit;

namespace Melmevo.Tests.SatGen
{
    /// <summary>
    /// Which signals may go out together on a LabSat 3 Wideband (LabSat3wOutput.VerifySignals, which the
    /// SatGen API answers with).
    /// </summary>
    public class LabSat3wPlanTests
    {
        [Fact]
        public void FourBandsFitAndAFifthIsRefused()
        {
            ulong four = (ulong)(SignalType.GpsL5 | SignalType.GpsL2C | SignalType.GalE6BC | SignalType.GpsL1CA);
            ulong five = four | (ulong)SignalType.G1_CA;

            Assert.Equal(3, LabSat3wOutput.VerifySignals(ref four));
            Assert.Equal(0, LabSat3wOutput.VerifySignals(ref five));
        }

        [Fact]
        public void AcceptedSignalsAreSetToTheOnesThePlanCarries()
        {
            // GpsL5 stands for its two components; bit 63 is no signal and is dropped.
            ulong signals = (ulong)SignalType.GpsL5 | (1UL << 63);

            LabSat3wOutput.VerifySignals(ref signals);

            Assert.Equal((ulong)(SignalType.GpsL5I | SignalType.GpsL5Q), signals);
        }
    }
}
