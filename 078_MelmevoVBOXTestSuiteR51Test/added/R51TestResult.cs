using System;
using System.Linq;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.R51Test.Properties;

namespace Melmevo.VBOXTestSuite.R51Test
{
    /// <summary>
    /// One pass-by run of the R51 test: its category (full throttle WOT, steady speed or ASEP),
    /// the speeds and engine speeds where the reference point passes AA', the microphone line PP'
    /// and BB', the microphones' maxima and values at PP', the acceleration from AA' to BB'
    /// (a = (vBB'^2 - vAA'^2) / (2 (20 + l))) and from PP' to BB' (a = (vBB'^2 - vPP'^2) / (2 (10 + l))),
    /// l the session's reference length, and the noise verdict against the category's limit.
    /// </summary>
    public class R51TestResult : TestRunResultBase
    {
        private const double MinStartSpeedForSteadySpeedKmh = 48;
        private const double MaxStartSpeedForSteadySpeedKmh = 52;
        private const double SpeedThresholdForSteadySpeed = 5;
        private const double TargetSpeedKmh = 50;

        internal double? velocityAtStart;
        internal double? velocityAtLine;
        internal double? velocityAtEnd;

        /// <summary>Acceleration from AA' to BB', in the default unit (G).</summary>
        internal double? acceleration;

        /// <summary>Acceleration from PP' to BB', in the default unit (G).</summary>
        internal double? accelerationPpBb;

        internal double? rpmAtStart;
        internal double? rpmAtLine;
        internal double? rpmAtEnd;

        internal SoundDb? microphone1AtLine;
        internal SoundDb? microphone2AtLine;

        internal string gear;
        internal string noise;

        private double? minimumTemperature;
        private double? maximumTemperature;
        private SoundDb? mic1Max;
        private SoundDb? mic2Max;

        internal SoundDb? Mic1Max => mic1Max;

        internal SoundDb? Mic2Max => mic2Max;

        /// <summary>The run's points at AA', PP' and BB' for the report's graph: distance from AA' (m), speed (km/h) and the two microphones' sound pressure (dB).</summary>
        internal double[] Distance { get; private set; }

        internal double[] Speed { get; private set; }

        internal double[] Spl1 { get; private set; }

        internal double[] Spl2 { get; private set; }

        protected override void OnResultRecieved(ITestSetup setup, ITestResult result)
        {
            base.OnResultRecieved(setup, result);
            var settings = (R51Settings)parent.Parent.MySetting;
            var sd = (R51SessionData)parent.SessionData;
            bool steadySpeedRunBefore = parent.ResultItems.Cast<R51TestResult>().Any(c => c != this && c.Category == R51TestViewModel.SteadySpeedResultCategoryKey);

            TakeRunValues(result, ChannelName(settings.MicrophoneChannel1), ChannelName(settings.MicrophoneChannel2), ChannelName(settings.RPMChannel),
                ChannelName(settings.Gear), ChannelName(settings.Temperature), sd.ReferenceLength, settings.WotMaxNoise, settings.SteadySpeedMaxNoise, steadySpeedRunBefore);

            // The parent's selected category follows the most recently received run.
            parent.SelectedCategory = Category;
        }

        /// <summary>
        /// Takes the run's values from the test setup's result: the named channels (null where
        /// not set), the reference length l in metres and the noise limits of the categories.
        /// </summary>
        internal void TakeRunValues(ITestResult result, string microphone1, string microphone2, string rpm, string gearChannel, string temperature,
            double referenceLength, double wotMaxNoise, double steadySpeedMaxNoise, bool steadySpeedRunBefore)
        {
            LineResult start = result.StartOfTest;
            LineResult end = result.EndOfTest;
            LineResult? line = (result as TestResult)?.LineResults.Where(r => r.Description != null && r.Description.EndsWith(R51TestViewModel.LineAtMicrophoneKey))
                .Select(r => (LineResult?)r).FirstOrDefault();

            velocityAtStart = (double)start.SpeedKmh;
            velocityAtEnd = (double)end.SpeedKmh;
            velocityAtLine = line.HasValue ? (double)line.Value.SpeedKmh : (double?)null;

            // A run that starts at 48 to 52 km/h and keeps within 5 km/h is a steady speed run; a
            // full throttle run after a steady speed run is an ASEP run, before it a WOT run.
            MelmevoChannelResult speed = end.RequiredChannels?.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Speed || c.StandardChannel == VBoxChannel.GPSSpeed);
            double speedRange = speed == null ? 0 : speed.MaximumFromStartOfTest - speed.MinimumFromStartOfTest;
            if (velocityAtStart >= MinStartSpeedForSteadySpeedKmh && velocityAtStart <= MaxStartSpeedForSteadySpeedKmh && speedRange <= SpeedThresholdForSteadySpeed)
            {
                Category = R51TestViewModel.SteadySpeedResultCategoryKey;
            }
            else if (steadySpeedRunBefore)
            {
                Category = R51TestViewModel.AsepResultCategoryKey;
            }
            else
            {
                Category = R51TestViewModel.WotResultCategoryKey;
            }

            mic1Max = Maximum(end, microphone1);
            mic2Max = Maximum(end, microphone2);
            microphone1AtLine = line.HasValue && microphone1 != null ? ToSoundDb(line.Value.GetChannelValue(microphone1)) : null;
            microphone2AtLine = line.HasValue && microphone2 != null ? ToSoundDb(line.Value.GetChannelValue(microphone2)) : null;

            if (rpm != null)
            {
                rpmAtStart = start.GetChannelValue(rpm);
                rpmAtEnd = end.GetChannelValue(rpm);
                rpmAtLine = line.HasValue ? line.Value.GetChannelValue(rpm) : null;
            }

            MelmevoChannelResult g = gearChannel == null ? null : end.RequiredChannels?.FirstOrDefault(c => c.Name == gearChannel);
            if (g != null)
            {
                // One gear over the run shows as one number, a change as "min-max" (failed).
                gear = g.MinimumFromStartOfTest == g.MaximumFromStartOfTest ? g.MinimumFromStartOfTest.ToString() : g.MinimumFromStartOfTest + "-" + g.MaximumFromStartOfTest;
            }

            MelmevoChannelResult temp = temperature == null ? null : end.RequiredChannels?.FirstOrDefault(c => c.Name == temperature);
            if (temp != null)
            {
                minimumTemperature = Math.Round(temp.MinimumFromStartOfTest, 2, MidpointRounding.AwayFromZero);
                maximumTemperature = Math.Round(temp.MaximumFromStartOfTest, 2, MidpointRounding.AwayFromZero);
            }

            acceleration = AccelerationConstants.ConvertToDefaultAccelerationUnit(
                (Math.Pow(velocityAtEnd.Value / 3.6, 2) - Math.Pow(velocityAtStart.Value / 3.6, 2)) / (2 * (R51Condition.TestDistance + referenceLength)),
                AccelerationUnit.MetersPerSecondSquared);
            accelerationPpBb = velocityAtLine == null ? (double?)null : AccelerationConstants.ConvertToDefaultAccelerationUnit(
                (Math.Pow(velocityAtEnd.Value / 3.6, 2) - Math.Pow(velocityAtLine.Value / 3.6, 2)) / (2 * ((R51Condition.TestDistance / 2) + referenceLength)),
                AccelerationUnit.MetersPerSecondSquared);

            // The louder microphone's maximum against the category's limit.
            double loudest = Math.Max(mic1Max.HasValue ? (double)mic1Max.Value : 0, mic2Max.HasValue ? (double)mic2Max.Value : 0);
            double limit = Category == R51TestViewModel.SteadySpeedResultCategoryKey ? steadySpeedMaxNoise : wotMaxNoise;
            noise = loudest >= limit ? Resources.Noise_Fail : Resources.Noise_OK;

            double lineDistance = line.HasValue ? (double)line.Value.DistanceTravelled - (double)start.DistanceTravelled : R51Condition.TestDistance / 2;
            Distance = line.HasValue
                ? new[] { 0, lineDistance, (double)end.DistanceTravelled - (double)start.DistanceTravelled }
                : new[] { 0, (double)end.DistanceTravelled - (double)start.DistanceTravelled };
            Speed = line.HasValue ? new[] { velocityAtStart.Value, velocityAtLine.Value, velocityAtEnd.Value } : new[] { velocityAtStart.Value, velocityAtEnd.Value };
            Spl1 = Series(start, line, end, microphone1);
            Spl2 = Series(start, line, end, microphone2);
        }

        protected override void OnValidateResult()
        {
            base.OnValidateResult();

            if (!string.IsNullOrEmpty(gear) && gear.Contains("-"))
            {
                AddFailedDynamicColumn(R51TestViewModel.GearColumnKey);
            }

            // WOT and steady speed runs pass the microphone line at 50 +/- 1 km/h.
            if (Category != R51TestViewModel.AsepResultCategoryKey && velocityAtLine.HasValue && Math.Abs(velocityAtLine.Value - TargetSpeedKmh) > 1)
            {
                AddFailedDynamicColumn(R51TestViewModel.VelocityAtLineColumnKey);
            }

            if (noise == Resources.Noise_Fail)
            {
                AddFailedDynamicColumn(R51TestViewModel.NoiseColumnKey);
            }

            var sd = parent.SessionData as R51SessionData;
            if (sd == null)
            {
                return;
            }

            // A full throttle run's acceleration lies within 5 % of the reference acceleration.
            if ((Category == R51TestViewModel.WotResultCategoryKey || Category == R51TestViewModel.AsepResultCategoryKey) && acceleration.HasValue
                && sd.ReferenceAccelerationMin.HasValue && sd.ReferenceAccelerationMax.HasValue
                && (acceleration.Value < (double)sd.ReferenceAccelerationMin.Value || acceleration.Value > (double)sd.ReferenceAccelerationMax.Value))
            {
                AddFailedDynamicColumn(R51TestViewModel.AccelColumnKey);
            }

            // An ASEP run starts above the minimum and ends below the maximum engine speed.
            if (Category == R51TestViewModel.AsepResultCategoryKey)
            {
                if (rpmAtStart.HasValue && sd.MinRPMAtStart.HasValue && rpmAtStart.Value < sd.MinRPMAtStart.Value)
                {
                    AddFailedDynamicColumn(R51TestViewModel.RpmAtStartColumnKey);
                }

                if (rpmAtEnd.HasValue && sd.MaxRPMAtEnd.HasValue && rpmAtEnd.Value > sd.MaxRPMAtEnd.Value)
                {
                    AddFailedDynamicColumn(R51TestViewModel.RpmAtEndColumnKey);
                }
            }
        }

        protected override object GetLateBindingPropertyValue(string property_name)
        {
            switch (property_name)
            {
                case R51TestViewModel.Mic1AtLineColumnKey:
                    return microphone1AtLine;
                case R51TestViewModel.Mic2AtLineColumnKey:
                    return microphone2AtLine;
                case R51TestViewModel.Mic1MaxColumnKey:
                    return mic1Max;
                case R51TestViewModel.Mic2MaxColumnKey:
                    return mic2Max;
                case R51TestViewModel.RpmAtStartColumnKey:
                    return rpmAtStart != null ? (IntegerDataWithoutUnit?)rpmAtStart.GetValueOrDefault() : null;
                case R51TestViewModel.RpmAtLineColumnKey:
                    return rpmAtLine != null ? (IntegerDataWithoutUnit?)rpmAtLine.GetValueOrDefault() : null;
                case R51TestViewModel.RpmAtEndColumnKey:
                    return rpmAtEnd != null ? (IntegerDataWithoutUnit?)rpmAtEnd.GetValueOrDefault() : null;
                case R51TestViewModel.VelocityAtStartColumnKey:
                    return velocityAtStart != null ? (SpeedKilometresPerHour?)velocityAtStart.GetValueOrDefault() : null;
                case R51TestViewModel.VelocityAtLineColumnKey:
                    return velocityAtLine != null ? (SpeedKilometresPerHour?)velocityAtLine.GetValueOrDefault() : null;
                case R51TestViewModel.VelocityAtEndColumnKey:
                    return velocityAtEnd != null ? (SpeedKilometresPerHour?)velocityAtEnd.GetValueOrDefault() : null;
                case R51TestViewModel.AccelColumnKey:
                    return acceleration != null ? (AccelerationG?)acceleration.GetValueOrDefault() : null;
                case R51TestViewModel.AccelerationPpBbColumnKey:
                    return accelerationPpBb != null ? (AccelerationG?)accelerationPpBb.GetValueOrDefault() : null;
                case R51TestViewModel.GearColumnKey:
                    return gear;
                case R51TestViewModel.NoiseColumnKey:
                    return noise;
                case R51TestViewModel.MinimumTemperatureColumnKey:
                    return minimumTemperature;
                case R51TestViewModel.MaximumTemperatureColumnKey:
                    return maximumTemperature;
                default:
                    return base.GetLateBindingPropertyValue(property_name);
            }
        }

        private static string ChannelName(ChannelInfo channel) => channel == null || channel.IsEmpty ? null : channel.ChannelName;

        private static SoundDb? ToSoundDb(double? value) => value.HasValue ? new SoundDb(value.Value) : (SoundDb?)null;

        private static SoundDb? Maximum(LineResult end, string channelName)
        {
            MelmevoChannelResult channel = channelName == null ? null : end.RequiredChannels?.FirstOrDefault(c => c.Name == channelName);
            return channel == null ? (SoundDb?)null : new SoundDb(channel.MaximumFromStartOfTest);
        }

        private static double[] Series(LineResult start, LineResult? line, LineResult end, string channelName)
        {
            if (channelName == null)
            {
                return null;
            }

            double a = start.GetChannelValue(channelName) ?? double.NaN;
            double b = end.GetChannelValue(channelName) ?? double.NaN;
            return line.HasValue ? new[] { a, line.Value.GetChannelValue(channelName) ?? double.NaN, b } : new[] { a, b };
        }
    }
}
