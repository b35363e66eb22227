/*
 * Gathers one run's results for a sound-level test and checks them against the configured limits.
 * OnResultRecieved fills the fields from the run's samples: the speeds at the start and end of the
 * run, the maximum level from each configured microphone channel, and the microphone-line values
 * (the speed there, plus wind speed and temperatures). OnValidateResult reads those fields. It
 * marks out-of-range speeds, temperatures and sound levels as failed columns and sets the
 * pass/fail text. The table gets its values from the attributed properties and from
 * GetLateBindingPropertyValue, which looks up values by resource-key column name and wraps the raw
 * doubles in unit types.
 */
#region Using directives
using Melmevo.Core;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.TestConditions;
#endregion
namespace Melmevo.VBOXTestSuite.R117Test
{
    /// <summary>
    /// A nullable value stays null when its channel is not configured or is not found in the
    /// sample, and null means not measured in every method below.
    /// </summary>
    public class R117TestResult : TestRunResultBase
    {

        [LocalizableDescription("Column_RunDirection", typeof(Properties.Resources))]
        [ResultColumn(1)]
        public string RunDirection { get; set; }

        [LocalizableDescription("Time", typeof(PluginBase.Properties.Resources))]
        [ResultColumn(2, default(TestResultColumnContent))]
        public TimeAlwaysInSeconds Time { get; set; }

        [ResultColumn(4)]
        [LocalizableDescription("Column_PassOrFail", typeof(Properties.Resources))]
        internal string PassOrFail { get; set; } = string.Empty;

        /// <summary>
        /// This is the highest reading since the start of the test on the first configured
        /// microphone channel, taken from the end-of-test sample.
        /// </summary>
        internal SoundDb? Microphone1MaximumSoundPressureLevel { get; set; }

        internal SoundDb? Microphone2MaximumSoundPressureLevel { get; set; }

        internal double? SpeedAtStart { get; set; }

        internal double? SpeedAtMicrophone { get; set; }

        internal double? SpeedAtEnd { get; set; }

        [ResultColumn(7)]
        [LocalizableDescription("Column_AirTemperature", typeof(Properties.Resources))]
        internal double? AirTemperature { get; set; }

        [ResultColumn(7)]
        [LocalizableDescription("Column_TestSurfaceTemperature", typeof(Properties.Resources))]
        internal double? TestSurfaceTemperature { get; set; }

        [ResultColumn(9)]
        [LocalizableDescription("Column_Windspeed", typeof(Properties.Resources))]
        internal double? Windspeed { get; set; }

        /// <summary>
        /// Copies the speed from the standard speed channel, then wind speed, air temperature and
        /// surface temperature from channels whose names match the configured channel names exactly
        /// (ordinal, case-sensitive). Each value is written only when its channel is found, so a
        /// missing channel leaves the earlier value in place.
        /// </summary>
        internal void MicrophoneLineResultReceived(LineResult line)
        {
            // The local named speed is reused below for every channel lookup, not just the speed
            // channel.
            var speed = line.RequiredChannels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Speed);
            if (speed != null)
            {
                SpeedAtMicrophone = speed.Value;
            }

            // If the settings are not R117Settings, only the microphone-line speed is recorded.
            if (!(parent.Parent.MySetting is R117Settings settings)) { return; }
            if ((settings.WindSpeed != null) && (!settings.WindSpeed.IsEmpty))
            {
                speed = line.RequiredChannels.FirstOrDefault(c => string.Equals(c.Name, settings.WindSpeed.ChannelName));
                if (speed != null)
                {
                    Windspeed = speed.Value;
                }
            }

            if ((settings.AirTemperature != null) && (!settings.AirTemperature.IsEmpty))
            {
                speed = line.RequiredChannels.FirstOrDefault(c => string.Equals(c.Name, settings.AirTemperature.ChannelName));
                if (speed != null)
                {
                    AirTemperature = speed.Value;
                }
            }

            if ((settings.TestSurfaceTemperature != null) && (!settings.TestSurfaceTemperature.IsEmpty))
            {
                speed = line.RequiredChannels.FirstOrDefault(c => string.Equals(c.Name, settings.TestSurfaceTemperature.ChannelName));
                if (speed != null)
                {
                    TestSurfaceTemperature = speed.Value;
                }
            }
        }

        /// <summary>
        /// The base validation runs first. If the settings or the session data are not the R117
        /// types, the method returns early, so PassOrFail keeps whatever text it already had.
        /// </summary>
        protected override void OnValidateResult()
        {
            base.OnValidateResult();

            if (!(parent.Parent.MySetting is R117Settings settings)) { return; }
            if (!(parent.SessionData is R117SessionData data)) { return; }

            ValidateSpeed(SpeedAtStart, nameof(Properties.Resources.Column_SpeedAtStart));
            ValidateSpeed(SpeedAtMicrophone, nameof(Properties.Resources.Column_SpeedAtMicrophone));
            ValidateSpeed(SpeedAtEnd, nameof(Properties.Resources.Column_SpeedAtEnd));

            // The bounds come from the tyre class, which the session data stores as text and which
            // is parsed on every call; Enum.Parse throws if the text names no TyreClass member.
            // For example, if the minimum is 70 and the start speed is 68.5, the start-speed
            // column is marked failed.
            void ValidateSpeed(double? speedValue, string columnName)
            {
                // An unmeasured speed is skipped, so it can never fail.
                if (!speedValue.HasValue) { return; }
                if ((speedValue < R117TestViewModel.MinimumTestSpeed((TyreClass)System.Enum.Parse(typeof(TyreClass), data.TyreClass))) ||
                    (speedValue > R117TestViewModel.MaximumTestSpeed((TyreClass)Enum.Parse(typeof(TyreClass), data.TyreClass))))
                {
                    AddFailedColumn(columnName);
                }
            }

            // A missing level is treated as 0. The test is strict, so a level equal to the limit
            // passes.
            if ((Microphone1MaximumSoundPressureLevel ?? 0) > settings.MaximumSoundPressureLevel)
            {
                AddFailedColumn(nameof(Properties.Resources.Column_Microphone1Maximum));
                AddFailedColumn(nameof(Properties.Resources.Column_PassOrFail));
                PassOrFail = Properties.Resources.FailedOnSoundLevel;

            }

            // Both microphones are checked on their own, and either one failing gives the same
            // failure text.
            if ((Microphone2MaximumSoundPressureLevel ?? 0) > settings.MaximumSoundPressureLevel)
            {
                AddFailedColumn(nameof(Properties.Resources.Column_Microphone2Maximum));
                AddFailedColumn(nameof(Properties.Resources.Column_PassOrFail));
                PassOrFail = Properties.Resources.FailedOnSoundLevel;
            }

            // The passed text is written only when no failure text has been set, so a failure from
            // either microphone is never overwritten.
            if (string.IsNullOrEmpty(PassOrFail))
            {
                PassOrFail = Properties.Resources.PassedOnSoundLevel;
            }

            if ((settings.AirTemperature != null) && (!settings.AirTemperature.IsEmpty))
            {
                // These are lifted nullable comparisons: if AirTemperature is null, both
                // comparisons are false, so a missing reading does not fail the column.
                if ((AirTemperature < settings.MinimumAirTemperature) ||
                    (AirTemperature > settings.MaximumAirTemperature))
                {
                    AddFailedColumn(nameof(Properties.Resources.Column_AirTemperature));
                }
            }
            // The surface temperature follows the same rule: it is checked only when its channel
            // is configured, and a null reading passes.
            if ((settings.TestSurfaceTemperature != null) && (!settings.TestSurfaceTemperature.IsEmpty))
            {
                if ((TestSurfaceTemperature < settings.MinimumTestSurfaceTemperature) ||
                    (TestSurfaceTemperature > settings.MaximumTestSurfaceTemperature))
                {
                    AddFailedColumn(nameof(Properties.Resources.Column_TestSurfaceTemperature));
                }
            }
        }

        /// <summary>
        /// This fills the fields that OnValidateResult later checks. The microphone-line values are
        /// recorded before the settings type is checked; the start and end speeds and the sound
        /// levels are recorded only with R117Settings.
        /// </summary>
        protected override void OnResultRecieved(ITestSetup iTestSetup, ITestResult iTestResult)
        {
            base.OnResultRecieved(iTestSetup, iTestResult);
            if (iTestResult is TestResult result && (result.LineResults != null) && (result.LineResults.Any()))
            {
                // Only the line result whose description ends in "LineAtMicrophone" is used. If
                // none matches, the microphone-line values are left unset.
                var microphoneLine = result.LineResults.FirstOrDefault(r => r.Description.EndsWith("LineAtMicrophone"));
                if (microphoneLine.RequiredChannels != null)
                {
                    MicrophoneLineResultReceived(microphoneLine);
                }
            }

            if (!(parent.Parent.MySetting is R117Settings settings)) { return; }
            // First throws if the start or end sample has no standard speed channel. Both values
            // are rounded to two decimals, for example 71.4567 becomes 71.46; SpeedAtMicrophone is
            // stored without rounding.
            SpeedAtStart = Math.Round(iTestResult.StartOfTest.RequiredChannels
                .First(c => c.StandardChannel == VBoxChannel.Speed).Value, 2);
            SpeedAtEnd = Math.Round(iTestResult.EndOfTest.RequiredChannels
                .First(c => c.StandardChannel == VBoxChannel.Speed).Value, 2);

            // The maximum-from-start value is read from the end-of-test sample, so it covers the
            // whole run.
            if ((settings.MicrophoneChannel1 != null) && (!settings.MicrophoneChannel1.IsEmpty))
            {
                var channel = iTestResult.EndOfTest.RequiredChannels.FirstOrDefault(c => string.Equals(c.Name, settings.MicrophoneChannel1.ChannelName));
                if (channel != null)
                {
                    Microphone1MaximumSoundPressureLevel = new SoundDb(channel.MaximumFromStartOfTest);
                }
            }

            if ((settings.MicrophoneChannel2 != null) && (!settings.MicrophoneChannel2.IsEmpty))
            {
                var channel = iTestResult.EndOfTest.RequiredChannels.FirstOrDefault(c => string.Equals(c.Name, settings.MicrophoneChannel2.ChannelName));
                if (channel != null)
                {
                    Microphone2MaximumSoundPressureLevel = new SoundDb(channel.MaximumFromStartOfTest);
                }
            }
        }

        /// <summary>
        /// Maps resource-key column names to values. Speeds are returned as kilometres per hour and
        /// temperatures as degrees C; a null stays null but typed as the nullable unit. Wind speed
        /// comes back as a raw double, and any other name goes to the base class.
        /// </summary>
        protected override object GetLateBindingPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(Properties.Resources.Column_SpeedAtStart):
                    return SpeedAtStart == null ? (SpeedKilometresPerHour?)null : new SpeedKilometresPerHour(SpeedAtStart.GetValueOrDefault());
                case nameof(Properties.Resources.Column_SpeedAtMicrophone):
                    return SpeedAtMicrophone == null ? (SpeedKilometresPerHour?)null : new SpeedKilometresPerHour(SpeedAtMicrophone.GetValueOrDefault());
                case nameof(Properties.Resources.Column_SpeedAtEnd):
                    return SpeedAtEnd == null ? (SpeedKilometresPerHour?)null : new SpeedKilometresPerHour(SpeedAtEnd.GetValueOrDefault());
                case nameof(Properties.Resources.Column_AirTemperature):
                    return AirTemperature == null ? (TemperatureDegreeC?)null : new TemperatureDegreeC(AirTemperature.GetValueOrDefault());
                case nameof(Properties.Resources.Column_TestSurfaceTemperature):
                    return TestSurfaceTemperature == null ? (TemperatureDegreeC?)null : new TemperatureDegreeC(TestSurfaceTemperature.GetValueOrDefault());
                case nameof(Properties.Resources.Column_Windspeed):
                    return Windspeed;
                case nameof(Properties.Resources.Column_Microphone1Maximum):
                    return Microphone1MaximumSoundPressureLevel;
                case nameof(Properties.Resources.Column_Microphone2Maximum):
                    return Microphone2MaximumSoundPressureLevel;
                case nameof(Properties.Resources.Column_PassOrFail):
                    return PassOrFail;
                default:
                    return base.GetLateBindingPropertyValue(propertyName);
            }
        }
    }
}
