using System;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.R51Test.Properties;

namespace Melmevo.VBOXTestSuite.R51Test
{
    /// <summary>
    /// The values of one pass-by run of the R51 test, taken from the test setup's result (see
    /// R51TestResult, which shows them): its category (full throttle WOT, steady speed or ASEP),
    /// the speeds and engine speeds where the reference point passes AA', the microphone line PP'
    /// and BB', the microphones' maxima and values at PP', the acceleration from AA' to BB'
    /// (a = (vBB'^2 - vAA'^2) / (2 (20 + l))) and from PP' to BB' (a = (vBB'^2 - vPP'^2) / (2 (10 + l))),
    /// l the session's reference length, and the noise verdict against the category's limit.
    /// </summary>
    internal class R51RunValues
    {
        private const double MinStartSpeedForSteadySpeedKmh = 48;
        private const double MaxStartSpeedForSteadySpeedKmh = 52;
        private const double SpeedThresholdForSteadySpeed = 5;
        internal const double TargetSpeedKmh = 50;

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

        internal double? minimumTemperature;
        internal double? maximumTemperature;
        private SoundDb? mic1Max;
        private SoundDb? mic2Max;

        internal string category;

        internal SoundDb? Mic1Max => mic1Max;

        internal SoundDb? Mic2Max => mic2Max;

        /// <summary>The run's points at AA', PP' and BB' for the report's graph: distance from AA' (m), speed (km/h) and the two microphones' sound pressure (dB).</summary>
        internal double[] Distance { get; private set; }

        internal double[] Speed { get; private set; }

        internal double[] Spl1 { get; private set; }

        internal double[] Spl2 { get; private set; }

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
            MelmevoChannelResult speed = end.RequiredChannels?.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Speed || c.StandardChannel == VBoxChannel.Speed);
            // Without the speed channel among the run's channels, the speeds at AA', PP' and BB' give the range.
            double[] speeds = new[] { velocityAtStart, velocityAtLine, velocityAtEnd }.Where(v => v.HasValue).Select(v => v.Value).ToArray();
            double speedRange = speed != null ? speed.MaximumFromStartOfTest - speed.MinimumFromStartOfTest : speeds.Max() - speeds.Min();
            if (velocityAtStart >= MinStartSpeedForSteadySpeedKmh && velocityAtStart <= MaxStartSpeedForSteadySpeedKmh && speedRange <= SpeedThresholdForSteadySpeed)
            {
                category = R51TestViewModel.SteadySpeedResultCategoryKey;
            }
            else if (steadySpeedRunBefore)
            {
                category = R51TestViewModel.AsepResultCategoryKey;
            }
            else
            {
                category = R51TestViewModel.WotResultCategoryKey;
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
            double limit = category == R51TestViewModel.SteadySpeedResultCategoryKey ? steadySpeedMaxNoise : wotMaxNoise;
            noise = loudest >= limit ? Resources.Noise_Fail : Resources.Noise_OK;

            double lineDistance = line.HasValue ? (double)line.Value.DistanceTravelled - (double)start.DistanceTravelled : R51Condition.TestDistance / 2;
            Distance = line.HasValue
                ? new[] { 0, lineDistance, (double)end.DistanceTravelled - (double)start.DistanceTravelled }
                : new[] { 0, (double)end.DistanceTravelled - (double)start.DistanceTravelled };
            Speed = line.HasValue ? new[] { velocityAtStart.Value, velocityAtLine.Value, velocityAtEnd.Value } : new[] { velocityAtStart.Value, velocityAtEnd.Value };
            Spl1 = Series(start, line, end, microphone1);
            Spl2 = Series(start, line, end, microphone2);
        }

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
