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
    /// One pass-by run of the R51 test in the results grid: its values (R51RunValues) taken from
    /// the settings' channels and the session's reference length, its columns, and the checks
    /// that fail them (gear change, speed at PP', noise, acceleration off the reference, ASEP
    /// engine speeds).
    /// </summary>
    public class R51TestResult : TestRunResultBase
    {
        /// <summary>The run's values (R51RunValues, a class that holds no WPF types).</summary>
        internal readonly R51RunValues values = new R51RunValues();

        internal double? velocityAtStart => values.velocityAtStart;
        internal double? velocityAtLine => values.velocityAtLine;
        internal double? velocityAtEnd => values.velocityAtEnd;
        internal double? acceleration => values.acceleration;
        internal double? accelerationPpBb => values.accelerationPpBb;
        internal double? rpmAtStart => values.rpmAtStart;
        internal double? rpmAtLine => values.rpmAtLine;
        internal double? rpmAtEnd => values.rpmAtEnd;
        internal SoundDb? microphone1AtLine => values.microphone1AtLine;
        internal SoundDb? microphone2AtLine => values.microphone2AtLine;
        internal string gear => values.gear;
        internal string noise => values.noise;
        internal SoundDb? Mic1Max => values.Mic1Max;
        internal SoundDb? Mic2Max => values.Mic2Max;
        internal double[] Distance => values.Distance;
        internal double[] Speed => values.Speed;
        internal double[] Spl1 => values.Spl1;
        internal double[] Spl2 => values.Spl2;

        protected override void OnResultRecieved(ITestSetup setup, ITestResult result)
        {
            base.OnResultRecieved(setup, result);
            var settings = (R51Settings)parent.Parent.MySetting;
            var sd = (R51SessionData)parent.SessionData;
            bool steadySpeedRunBefore = parent.ResultItems.Cast<R51TestResult>().Any(c => c != this && c.Category == R51TestViewModel.SteadySpeedResultCategoryKey);

            values.TakeRunValues(result, ChannelName(settings.MicrophoneChannel1), ChannelName(settings.MicrophoneChannel2), ChannelName(settings.RPMChannel),
                ChannelName(settings.Gear), ChannelName(settings.Temperature), sd.ReferenceLength, settings.WotMaxNoise, settings.SteadySpeedMaxNoise, steadySpeedRunBefore);
            Category = values.category;

            // The parent's selected category follows the most recently received run.
            parent.SelectedCategory = Category;
        }

        protected override void OnValidateResult()
        {
            base.OnValidateResult();

            if (!string.IsNullOrEmpty(gear) && gear.Contains("-"))
            {
                AddFailedDynamicColumn(R51TestViewModel.GearColumnKey);
            }

            // WOT and steady speed runs pass the microphone line at 50 +/- 1 km/h.
            if (Category != R51TestViewModel.AsepResultCategoryKey && velocityAtLine.HasValue && Math.Abs(velocityAtLine.Value - R51RunValues.TargetSpeedKmh) > 1)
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
                    return Mic1Max;
                case R51TestViewModel.Mic2MaxColumnKey:
                    return Mic2Max;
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
                    return values.minimumTemperature;
                case R51TestViewModel.MaximumTemperatureColumnKey:
                    return values.maximumTemperature;
                default:
                    return base.GetLateBindingPropertyValue(property_name);
            }
        }

        private static string ChannelName(ChannelInfo channel) => channel == null || channel.IsEmpty ? null : channel.ChannelName;

    }
}
