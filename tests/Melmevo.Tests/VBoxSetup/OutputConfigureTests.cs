extern alias GpsEngine;

using System.Runtime.Serialization;
using Melmevo.DataSource;
using Melmevo.VBox.Setup;
using Xunit;
using Module = GpsEngine::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.VBoxSetup
{
    /// <summary>
    /// The unit's output configuration (053's OutputConfigure and its settings): values shown in
    /// the user's units go to the unit in its own units, and settings just read from the unit
    /// count as unchanged.
    /// </summary>
    public class OutputConfigureTests
    {
        [Fact]
        public void DistanceInKilometres_IsSentToTheUnitInMetres()
        {
            var units = FormatOptions.Instance.Distance.Units;
            try
            {
                FormatOptions.Instance.Distance.Units = DistanceUnit.Kilometres;

                // A trigger of 2 km on the distance channel is 2000 m to the unit.
                Assert.Equal(2000, 2 * OutputConfigure.GetMetresMultiplier(), 6);
            }
            finally
            {
                FormatOptions.Instance.Distance.Units = units;
            }
        }

        [Fact]
        public void DigitalOutputReadFromTheUnit_IsNotModified()
        {
            // The settings only read the module's unit type; a GPS module cannot be made under
            // Mono (its engine raises busy through the WPF Application's dispatcher).
            var vbox = (MelmevoGpsModule)FormatterServices.GetUninitializedObject(typeof(Module));
            var digital = new OutputConfigureDigitalOutputDefinition { Constant1 = 4283891712, Constant2 = 269, MinimumSpeed = 0.5f, MaximumSpeed = 200, ChannelNumber = ExternalOutputChannel.Speed };

            var settings = new OutputConfigureFrequencySettings(vbox, 40000000, digital);

            Assert.False(settings.IsModified);
        }

        [Fact]
        public void FrequencyMinimumSpeed_IsSentToAUnitInKnotsOnce()
        {
            var units = FormatOptions.Instance.Speed.Units;
            try
            {
                FormatOptions.Instance.Speed.Units = SpeedUnit.KilometresPerHour;
                var vbox = (MelmevoGpsModule)FormatterServices.GetUninitializedObject(typeof(Module));
                var configure = new OutputConfigure(() => true, vbox, new OutputConfigureFrequencyDefinition(), new OutputConfigureFrequencyDefinition(), false);

                configure.FrequencySettings[0].PulsesPerMeter = 1;

                // 1.58 km/h is 0.85 knots, sent in hundredths.
                Assert.Equal(1.58, configure.FrequencySettings[0].MinimumValue);
                Assert.Equal(85, configure.UpdateFrequencySetup(new OutputConfigureFrequencyDefinition()).NewFrequencyMinSpeed);
            }
            finally
            {
                FormatOptions.Instance.Speed.Units = units;
            }
        }

        [Fact]
        public void MaximumOfZeroOnANonSpeedChannel_KeepsThePulsesPerMetre()
        {
            var vbox = (MelmevoGpsModule)FormatterServices.GetUninitializedObject(typeof(Module));
            var digital = new OutputConfigureDigitalOutputDefinition { Constant1 = 4283891712, Constant2 = 269, MaximumSpeed = 2, ChannelNumber = ExternalOutputChannel.GpsLateralAcceleration };
            var settings = new OutputConfigureFrequencySettings(vbox, 40000000, digital);
            var pulses = settings.PulsesPerMeter;

            settings.MaximumSpeedKilometresPerHour = 0;

            Assert.Equal(pulses, settings.PulsesPerMeter);
        }
    }
}
