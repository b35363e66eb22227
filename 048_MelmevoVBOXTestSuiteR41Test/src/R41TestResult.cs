/*
 * Turns one finished R41 run into a row of result values and pass/fail flags. OnResultRecieved
 * sorts the run into the SteadySpeed, ASEP or WOT category from its speed trace, then fills the
 * private fields from the start, end and microphone-line channel readings. MicroPhoneLineReceieved
 * can fill the line values separately, and line results in the received result overwrite them.
 * OnValidateResult reads these fields, together with the settings and the session data shared
 * through parent, and marks failing columns by name. GetLateBindingPropertyValue serves the same
 * fields to the table under those column names.
 */
using System;
using System.Collections.Generic;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using PluginExtensions = Melmevo.VBOXTestSuite.PluginBase.Extensions;
using Melmevo.VBOXTestSuite.R41Test.Properties;
using System.Linq;

namespace Melmevo.VBOXTestSuite.R41Test
{
    public class R41TestResult : TestRunResultBase
    {
        #region Constants

        /// <summary>
        /// The start speed must lie in this inclusive 48–52 km/h window for a run to count as
        /// SteadySpeed.
        /// </summary>
        private const double MinStartSpeedForSteadySpeedKmh = 48;
        private const double MaxStartSpeedForSteadySpeedKmh = 52;
        /// <summary>
        /// Largest allowed gap between the minimum and maximum speed over the run for SteadySpeed,
        /// in the same units as the speed channel.
        /// </summary>
        private const double SpeedThresholdForSteadySpeed = 5;

        #endregion
        #region Fields

        /// <summary>
        /// Both temperatures are rounded to two decimals when set, and they stay null if no
        /// temperature channel is configured or found.
        /// </summary>
        private double? minimumTemperature;
        private double? maximumTemperature;
        private TimeAlwaysInSeconds time;
        private SoundDb? mic1Max;
        private SoundDb? mic2Max;

        /// <summary>
        /// The start, line and end fields stay null when their channel is missing, and validation
        /// then skips the check that uses them.
        /// </summary>
        internal double? rpmAtStart;
        internal double? rpmAtLine;
        internal double? rpmAtEnd;

        internal double? velAtStart;
        internal double? velAtLine;
        internal double? velAtEnd;

        /// <summary>
        /// Holds a single value such as "3", or a "min-max" range such as "2-3" when the gear
        /// changed during the run.
        /// </summary>
        internal string gear;
        /// <summary>
        /// Holds either the Noise_OK or the Noise_Fail resource string, set only for runs in a
        /// known category.
        /// </summary>
        internal string noise;
        /// <summary>
        /// Acceleration derived from the start and end speeds, already converted to the default
        /// acceleration unit.
        /// </summary>
        internal double? accel;

        #endregion

        internal SoundDb? Mic1Max { get { return mic1Max; } }
        internal SoundDb? Mic2Max { get { return mic2Max; } }
        [LocalizableDescription("Time", typeof(PluginBase.Properties.Resources))]
        [ResultColumn(1)]
        public TimeAlwaysInSeconds Time
        {
            get { return time; }
            // Raises the change notification only when the value really differs, so setting an
            // equal time causes no refresh.
            set
            {
                if (time != value)
                {
                    time = value;
                    OnPropertyChanged(nameof(Time));
                }
            }
        }

        /// <summary>
        /// Sets the values at the microphone line from a single line result, and leaves them
        /// unchanged when the settings are not R41Settings or a channel is absent.
        /// </summary>
        internal void MicroPhoneLineReceieved(R41LineResult line)
        {
            if (!(parent.Parent.MySetting is R41Settings settings))
            {
                return;
            }

            if (settings.RPMChannel != null && !settings.RPMChannel.IsEmpty)
            {
                // The RPM channel is found by its configured name, while the speed channel below
                // is found by its standard channel type.
                var rpm = line.TestConditionLineResult.RequiredChannels.FirstOrDefault(c => c.Name == settings.RPMChannel.ChannelName);
                if (rpm != null)
                {
                    rpmAtLine = rpm.Value;
                }
            }

            var vel = line.TestConditionLineResult.RequiredChannels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Speed);
            if (vel != null)
            {
                velAtLine = vel.Value;
            }
        }

        /// <summary>
        /// Runs after the base validation and adds one failed-column mark for each rule broken. Any
        /// value still null skips its rule.
        /// </summary>
        protected override void OnValidateResult()
        {
            base.OnValidateResult();

            if (parent.Parent.MySetting is R41Settings settings)
            {
                // A null minimumTemperature makes both lifted comparisons false, so no flag is
                // set. With MinTemp 5 and MaxTemp 40, a minimum of 3 fails.
                if (settings.Temperature != null && (settings.MinTemp > minimumTemperature || settings.MaxTemp < minimumTemperature))
                {
                    AddFailedDynamicColumn("MinimumTemperature");
                }

                if (settings.Temperature != null && (settings.MaxTemp < maximumTemperature || settings.MinTemp > maximumTemperature))
                {
                    AddFailedDynamicColumn("MaximumTemperature");
                }
            }

            // A gear range string means the gear was not constant over the run, so the Gear column
            // fails.
            if (!string.IsNullOrEmpty(gear) && gear.Contains("-"))
            {
                AddFailedDynamicColumn("Gear");
            }

            // Outside ASEP the line speed must be within 1 of 50, so 49 to 51 passes and 51.5
            // fails.
            if (Category != "ASEP")
            {
                if (velAtLine.HasValue == true)
                {
                    if (Math.Abs(velAtLine.Value - 50) > 1)
                    {
                        AddFailedDynamicColumn("VelLine");
                    }
                }
            }

            if (!string.IsNullOrEmpty(noise) && noise == R41Test.Properties.Resources.Noise_Fail)
            {
                AddFailedDynamicColumn("Noise");
            }

            if (Category == "SteadySpeed")
            {
                // Local helper with the same ±1 around 50 rule, used for the start and end speeds
                // of a SteadySpeed run.
                void ValidateSpeed(double? speedValue, string columnName)
                {
                    if (speedValue.HasValue == false)
                    {
                        return;
                    }

                    if (Math.Abs(speedValue.Value - 50) > 1)
                    {
                        AddFailedDynamicColumn(columnName);
                    }
                }

                // "Veltart" is the column name that GetLateBindingPropertyValue also uses, so the
                // two must stay in step.
                ValidateSpeed(velAtStart, "Veltart");
                ValidateSpeed(velAtEnd, "VelEnd");
            }

            if (Category == "ASEP" || Category == "WOT")
            {
                AccelerationG? refAccel = (parent.SessionData as R41SessionData).ReferenceAcceleration;
                if (accel.HasValue && refAccel.HasValue)
                {
                    // The allowed deviation is 10% of the session reference. A reference of 2.0
                    // allows 0.2, so a measured 2.25 fails.
                    double maximumDifference = (double)refAccel.Value * 0.1; 
                    if (Math.Abs(accel.Value - (double)refAccel.Value) > maximumDifference)
                    {
                        AddFailedDynamicColumn("Accel");
                    }
                }
            }

            if (Category == "ASEP")
            {
                // An ASEP run fails when it starts below 20 km/h or ends at 80 km/h or above, and
                // exactly 80 fails.
                if (velAtStart.HasValue == true && velAtStart.Value < 20)
                {
                    AddFailedDynamicColumn("Veltart");
                }

                if (velAtEnd.HasValue == true && velAtEnd.Value >= 80)
                {
                    AddFailedDynamicColumn("VelEnd");
                }

                var sd = parent.SessionData as R41SessionData;
                // A zero rated or idle RPM in the session turns off both RPM limit checks.
                if (sd.RatedEngineRPM != 0 && sd.IdleRPM != 0)
                {
                    if (rpmAtStart.HasValue == true && sd.MinRPMAtStart.HasValue == true)
                    {
                        if (rpmAtStart.Value < sd.MinRPMAtStart.Value)
                        {
                            AddFailedDynamicColumn("RPMStart");
                        }
                    }

                    if (rpmAtEnd.HasValue == true && sd.MaxRPMAtEnd.HasValue == true)
                    {
                        if (rpmAtEnd.Value > sd.MaxRPMAtEnd.Value)
                        {
                            AddFailedDynamicColumn("RPMEnd");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Classifies the run, then gathers every value that validation and display need from the
        /// start and end snapshots. The casts throw if the settings or session data have another
        /// type.
        /// </summary>
        protected override void OnResultRecieved(ITestSetup setup, ITestResult result)
        {
            base.OnResultRecieved(setup, result);
            var settings = (R41Settings)parent.Parent.MySetting;
            var sd = (R41SessionData)parent.SessionData;

            // Despite their names, these hold the minimum and maximum speed seen since the start
            // of the test.
            var totalDistance = result.EndOfTest.RequiredChannels.First(c => c.StandardChannel == VBoxChannel.Speed).MinimumFromStartOfTest;
            var totalDistance2 = result.EndOfTest.RequiredChannels.First(c => c.StandardChannel == VBoxChannel.Speed).MaximumFromStartOfTest;
            // Start 50 with min 49 and max 53 gives a spread of 4 ≤ 5, so SteadySpeed. Start 47,
            // or a spread of 6, falls through to the next branches.
            if (result.StartOfTest.SpeedKmh >= MinStartSpeedForSteadySpeedKmh && result.StartOfTest.SpeedKmh <= MaxStartSpeedForSteadySpeedKmh && totalDistance2 - totalDistance <= SpeedThresholdForSteadySpeed)
            {
                Category = "SteadySpeed";
            }
            else if (parent.ResultItems.Cast<R41TestResult>().Any(c => c.Category == "SteadySpeed"))
            {
                Category = "ASEP";
            }
            else
            {
                Category = "WOT";
            }

            // Copies the category up to the parent so it shows as the selected one.
            parent.SelectedCategory = Category;

            if (settings.MicrophoneChannel1 != null && !settings.MicrophoneChannel1.IsEmpty)
            {
                var mic1 = result.EndOfTest.RequiredChannels.FirstOrDefault(c => c.Name == settings.MicrophoneChannel1.ChannelName);
                if (mic1 != null)
                {
                    // The microphone maximum is the peak since the start of the test, read from
                    // the end-of-test snapshot.
                    mic1Max = new SoundDb(mic1.MaximumFromStartOfTest);
                }
            }

            if (settings.MicrophoneChannel2 != null && !settings.MicrophoneChannel2.IsEmpty)
            {
                var mic2 = result.EndOfTest.RequiredChannels.FirstOrDefault(c => c.Name == settings.MicrophoneChannel2.ChannelName);
                if (mic2 != null)
                {
                    mic2Max = new SoundDb(mic2.MaximumFromStartOfTest);
                }
            }

            if (settings.RPMChannel != null && !settings.RPMChannel.IsEmpty)
            {
                // The start RPM comes from the start snapshot and the end RPM from the end
                // snapshot.
                var rpm = result.StartOfTest.RequiredChannels.FirstOrDefault(c => c.Name == settings.RPMChannel.ChannelName);
                if (rpm != null)
                {
                    rpmAtStart = rpm.Value;
                }                

                rpm = result.EndOfTest.RequiredChannels.FirstOrDefault(c => c.Name == settings.RPMChannel.ChannelName);
                if (rpm != null)
                {
                    rpmAtEnd = rpm.Value;
                }
            }

            if (settings.Gear != null && !settings.Gear.IsEmpty)
            {
                var g = result.EndOfTest.RequiredChannels.FirstOrDefault(c => c.Name == settings.Gear.ChannelName);
                if (g != null)
                {
                    double gmax = g.MaximumFromStartOfTest;
                    double gmin = g.MinimumFromStartOfTest;
                    // Equal min and max of 3 give "3", while 2 and 3 give "2-3", which validation
                    // then flags.
                    gear = (gmin == gmax) ? gmin.ToString() : gmin.ToString() + "-" + gmax.ToString();
                }
            }

            if (settings.Temperature?.IsEmpty == false)
            {
                var temp = result.EndOfTest.RequiredChannels.FirstOrDefault(c => c.Name == settings.Temperature.ChannelName);
                if (temp != null)
                {
                    // Rounds away from zero, so 21.125 becomes 21.13.
                    minimumTemperature = Math.Round(temp.MinimumFromStartOfTest, 2, MidpointRounding.AwayFromZero);
                    maximumTemperature = Math.Round(temp.MaximumFromStartOfTest, 2, MidpointRounding.AwayFromZero);
                }
            }

            // First throws if no speed channel is present, so a speed channel is required in both
            // snapshots.
            velAtStart = result.StartOfTest.RequiredChannels.First(c => c.StandardChannel == VBoxChannel.Speed).Value;
            velAtEnd = result.EndOfTest.RequiredChannels.First(c => c.StandardChannel == VBoxChannel.Speed).Value;

            // Uses v² − u² = 2as with speeds turned from km/h into m/s by dividing by 3.6, over a
            // length of 20 plus the two session offsets. For 50 to 60 km/h with zero offsets:
            // (277.8 − 192.9) / 40 ≈ 2.12 m/s² before the unit conversion.
            accel = AccelerationConstants.ConvertToDefaultAccelerationUnit(
                (Math.Pow(velAtEnd.Value / 3.6, 2) - Math.Pow(velAtStart.Value / 3.6, 2)) / (2 * (20 + sd.FrontOffset + sd.RearOffset)), 
                AccelerationUnit.MetersPerSecondSquared);

            // A microphone that is not configured or not found adds 0, so only the other
            // microphone decides the noise verdict.
            double mic1Line = 0, mic2Line = 0;

            if ((this.parent.Parent.MySetting as R41Settings)?.MicrophoneChannel1 != null &&
                !(this.parent.Parent.MySetting as R41Settings).MicrophoneChannel1.IsEmpty)
            {
                MelmevoChannelResult channel = this.result.EndOfTest.RequiredChannels.FirstOrDefault(c=>c.Name== (this.parent.Parent.MySetting as R41Settings)?.MicrophoneChannel1.ChannelName);
                if (channel != null)
                {
                    mic1Line = channel.MaximumFromStartOfTest;
                }
            }

            if ((this.parent.Parent.MySetting as R41Settings)?.MicrophoneChannel2 != null &&
                !(this.parent.Parent.MySetting as R41Settings).MicrophoneChannel2.IsEmpty)
            {
                MelmevoChannelResult channel = this.result.EndOfTest.RequiredChannels.FirstOrDefault(c=>c.Name== (this.parent.Parent.MySetting as R41Settings)?.MicrophoneChannel2.ChannelName);
                if (channel != null)
                {
                    mic2Line = channel.MaximumFromStartOfTest;
                }
            }

            // When line results are present, the values at the microphone line overwrite anything
            // already set by MicroPhoneLineReceieved. If no line result description ends with
            // "LineAtMicrophone", those values are kept.
            if (result is TestResult testAsalResult && testAsalResult.LineResults != null &&
                testAsalResult.LineResults.Any())
            {
                // Only the first line result whose description ends in "LineAtMicrophone" is used.
                var lineResult =
                    testAsalResult.LineResults.FirstOrDefault(r => r.Description.EndsWith("LineAtMicrophone"));
                if (lineResult.RequiredChannels != null)
                {
                    // GetChannelValue gets a null name when no RPM channel is configured.
                    rpmAtLine = lineResult.GetChannelValue(settings.RPMChannel?.ChannelName);
                    velAtLine = lineResult.GetChannelValue(VBoxChannel.Speed);
                }
            }

            if (this.Category == "WOT" || this.Category == "ASEP")
            {
                // The louder of the two microphone peaks is compared with the limit for the
                // category, and reaching the limit exactly counts as a fail.
                if (Math.Max(mic1Line, mic2Line) >= settings.WotMaxNoise)
                    this.noise = R41Test.Properties.Resources.Noise_Fail;
                else
                    this.noise = R41Test.Properties.Resources.Noise_OK;
            }
            else if (this.Category == "SteadySpeed")
            {
                if (Math.Max(mic1Line, mic2Line) >= settings.SteadySpeedMaxNoise)
                    this.noise = R41Test.Properties.Resources.Noise_Fail;
                else
                    this.noise = R41Test.Properties.Resources.Noise_OK;
            }
        }

        /// <summary>
        /// Maps column names to field values and wraps raw doubles in their unit types through the
        /// nullable casts. Any name not listed falls through to the base class.
        /// </summary>
        protected override object GetLateBindingPropertyValue(string property_name)
        {
            if (property_name == "Mic1Line")
            {
                // The Mic1Line and Mic2Line columns return the same values as Mic1Max and Mic2Max.
                return mic1Max;
            }

            if (property_name == "Mic2Line")
            {
                return mic2Max;
            }

            if (property_name == "RPMStart")
            {
                // A null field gives null instead of a converted zero, so an empty cell stays
                // empty.
                return rpmAtStart != null ? (IntegerDataWithoutUnit?)rpmAtStart.GetValueOrDefault() : null;
            }

            if (property_name == "RPMEnd")
            {
                return rpmAtEnd != null ? (IntegerDataWithoutUnit?)rpmAtEnd.GetValueOrDefault() : null;
            }

            if (property_name == "RPMLine")
            {
                return rpmAtLine != null ? (IntegerDataWithoutUnit?)rpmAtLine.GetValueOrDefault() : null;
            }

            if (property_name == "Veltart")
            {
                return velAtStart != null ? (SpeedKilometresPerHour?)velAtStart.GetValueOrDefault() : null;
            }

            if (property_name == "VelEnd")
            {
                return velAtEnd != null ? (SpeedKilometresPerHour?)velAtEnd.GetValueOrDefault() : null;
            }

            if (property_name == "VelLine")
            {
                return velAtLine != null ? (SpeedKilometresPerHour?)velAtLine.GetValueOrDefault() : null;
            }

            if (property_name == "Gear")
            {
                return gear;
            }

            if (property_name == "Noise")
            {
                return noise;
            }

            if (property_name == "Accel")
            {
                return accel != null ? (AccelerationG?)accel.GetValueOrDefault() : null;
            }

            if (property_name == "Mic1Max")
            {
                return mic1Max;
            }

            if (property_name == "Mic2Max")
            {
                return mic2Max;
            }

            // Returns the rounded temperatures as plain nullable doubles, with no unit wrapper.
            if (string.Equals(property_name, "MaximumTemperature"))
            {
                return maximumTemperature;
            }

            if (string.Equals(property_name, "MinimumTemperature"))
            {
                return minimumTemperature;
            }

            return base.GetLateBindingPropertyValue(property_name);
        }
    }
}
