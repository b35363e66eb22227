namespace Melmevo.VBOXTestSuite.EpaPbnTest
{
    using System;
    using Properties;
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
    using Melmevo.VBOXTestSuite.PluginBase.PluginDatabase;

    /// <summary>
    /// Class for interaction with test run results.
    /// </summary>
    public class EpaPbnTestRunResult : TestRunResultBase
    {
        /// <summary>
        /// Demanded throttle value at test start.
        /// </summary>
        private double throttleAtEntrance;

        /// <summary>
        /// Demanded throttle value at test end.
        /// </summary>
        private double throttleAtExit;

        /// <summary>
        /// Demanded throttle value received before the moment the lines were crossed.
        /// </summary>
        private double throttleBeforeExit;

        /// <summary>
        /// Demanded throttle value after the moment the lines were crossed.
        /// </summary>
        private double throttleAfterExit;

        /// <summary>
        /// Dba value at the first microphone position.
        /// </summary>
        private double microphone1;

        /// <summary>
        /// Dba value at the second microphone position.
        /// </summary>
        private double microphone2;

        /// <summary>
        /// Windspeed during the test.
        /// </summary>
        private double windspeed;

        /// <summary>
        /// Temperature during the test.
        /// </summary>
        private double temperature;

        /// <summary>
        /// Gets the RPM at the moment the car crossed the front line.
        /// </summary>
        [ResultColumn(1, null, false)]
        [LocalizableDescription("Column_RpmAtEntrance", typeof(Resources))]
        public double RpmAtEntrance { get; private set; }

        /// <summary>
        /// Gets the rpm before crossing the lines.
        /// </summary>
        [ResultColumn(2, null, false)]
        [LocalizableDescription("Column_RpmBeforeExit", typeof(Resources))]
        public double RpmBeforeExit { get; private set; }

        /// <summary>
        /// Gets the rpm value at the end of the test.
        /// </summary>
        [ResultColumn(3, null, false)]
        [LocalizableDescription("Column_RpmAtExit", typeof(Resources))]
        public double RpmAtExit { get; private set; }

        /// <summary>
        /// Gets the rpm value after crossing the second line.
        /// </summary>
        [ResultColumn(4, null, false)]
        [LocalizableDescription("Column_RpmAfterExit", typeof(Resources))]
        public double RpmAfterExit { get; private set; }

        /// <summary>
        /// Gets th distance at the test exit line.
        /// </summary>
        [ResultColumn(5, null, false)]
        [LocalizableDescription("Column_ExitDistance", typeof(Resources))]
        public DistanceMetres Distance { get; private set; }

        /// <summary>
        /// Gets the Dba value at the first microphone position.
        /// </summary>
        [ResultColumn(6, "dBA", false)]
        [LocalizableDescription("Column_Microphone1", typeof(Resources))]
        public double Microphone1
        {
            // Only the getter rounds, so the stored value keeps its precision while the column
            // shows whole decibels; the validation limit check compares this rounded value.
            get { return Math.Round(this.microphone1); }
            private set { this.microphone1 = value; }
        }

        /// <summary>
        /// Gets Dba value at the second microphone position.
        /// </summary>
        public SoundDb Microphone2 => (SoundDb)(double)this.GetLateBindingPropertyValue("Column_Microphone2");

        /// <summary>
        /// Gets the demanded throttle value at the entrance line.
        /// </summary>
        public double? ThrottleAtEntrance => (double?)this.GetLateBindingPropertyValue("Column_ThrottleAtEntrance");

        /// <summary>
        /// Gets the demanded throttle value before crossing the lines.
        /// </summary>
        public double? ThrottleBeforeExit => (double?)this.GetLateBindingPropertyValue("Column_ThrottleBeforeExit");

        /// <summary>
        /// Gets the demanded throttle value at the end of the test.
        /// </summary>
        public double? ThrottleAtExit => (double?)this.GetLateBindingPropertyValue("Column_ThrottleAtExit");

        /// <summary>
        /// Gets the demanded throttle value after crossing the lines.
        /// </summary>
        public double? ThrottleAfterExit => (double?)this.GetLateBindingPropertyValue("Column_ThrottleAfterExit");

        /// <summary>
        /// Gets the wind speed of the test.
        /// </summary>
        public double? WindSpeed => (double?)this.GetLateBindingPropertyValue("Column_WindSpeed");

        /// <summary>
        /// Gets the temperature of the test.
        /// </summary>
        public double? Temperature => (double?)this.GetLateBindingPropertyValue("Column_Temperature");

        /// <summary>
        /// Gets the value of the property.
        /// </summary>
        /// <param name="columnName">The name of the column to get.</param>
        /// <returns>Property's value for the object.</returns>
        protected override object GetLateBindingPropertyValue(string columnName)
        {
            // Columns that have no attributed property are read through this switch, so each key
            // must match the name string used by its public property and by AddFailedColumn.
            switch (columnName)
            {
                case "Column_ThrottleAtEntrance":
                    // Throttle values show one decimal place, so a raw 42.46 is displayed as 42.5.
                    return Math.Round(this.throttleAtEntrance, 1);
                case "Column_ThrottleBeforeExit":
                    return Math.Round(this.throttleBeforeExit, 1);
                case "Column_ThrottleAtExit":
                    return Math.Round(this.throttleAtExit, 1);
                case "Column_ThrottleAfterExit":
                    return Math.Round(this.throttleAfterExit, 1);
                case "Column_Microphone2":
                    // Microphone 2 is rounded to whole decibels here, and validation compares the
                    // same rounded value, so 85.4 against a limit of 85 passes as it shows as 85.
                    return Math.Round(this.microphone2);
                case "Column_WindSpeed":
                    // Wind speed keeps two decimal places, unlike the other conditions, which keep
                    // one.
                    return Math.Round(this.windspeed, 2);
                case "Column_Temperature":
                    return Math.Round(this.temperature, 1);
                default:
                    // Unknown column names fall through to the base, so a misspelt key silently
                    // gives the base value instead of an error.
                    return base.GetLateBindingPropertyValue(columnName);
            }
        }

        /// <summary>
        /// Validates the result and marks the failed columns accordingly.
        /// </summary>
        protected override void OnValidateResult()
        {
            // Validate the result.
            base.OnValidateResult();

            // Get the settings and session data for the current run.
            var testSettings = ((PluginViewModelBase)this.parent.Parent).MySetting as EpaPbnTestSettings;
            // Without settings of this test type or its session data, no check runs and no column
            // is marked failed.
            if (testSettings is null || !(this.parent.SessionData is EpaPbnTestSessionData sessionData))
            {
                return;
            }

            // Check the entrance RPM is within 2.5% of target.
            var rpmTolerance = sessionData.EntranceRpm.GetValueOrDefault() * 0.025;
            // The band is 2.5% either way of the target; with a target of 4000 RPM the tolerance
            // is 100, so 3900 to 4100 passes. When no target is set both sides become zero, so any
            // nonzero entrance RPM fails.
            if (Math.Abs(this.RpmAtEntrance - sessionData.EntranceRpm.GetValueOrDefault()) > rpmTolerance)
            {
                this.AddFailedColumn(nameof(this.RpmAtEntrance));
            }

            // Check if the sound pressure level is under the limit.
            if (this.Microphone1 > testSettings.MaximumSoundPressureLevel)
            {
                // The limit is inclusive, so a reading equal to the maximum passes.
                this.AddFailedColumn(nameof(this.Microphone1));
            }

            // Check if the second microphone dba level is under the limit.
            if (testSettings.Microphone2Channel?.IsEmpty == false && Math.Round(this.microphone2) > testSettings.MaximumSoundPressureLevel)
            {
                // The second microphone is only checked when its channel is configured, so an
                // unset channel never fails on its zero default.
                this.AddFailedColumn("Column_Microphone2");
            }

            // Check if the wind speed is under the limit.
            if (testSettings.WindSpeedChannel?.IsEmpty == false && this.windspeed > testSettings.MaximumWindSpeed)
            {
                // As with the microphone, wind speed is only judged when its channel is
                // configured.
                this.AddFailedColumn("Column_WindSpeed");
            }

            // Check if the temperature is in limit.
            if (testSettings.TemperatureChannel?.IsEmpty == false)
            {
                // Both temperature bounds are inclusive; a value outside either one marks the
                // column failed.
                if (this.temperature < testSettings.MinimumTemperature || this.temperature > testSettings.MaximumTemperature)
                {
                    this.AddFailedColumn("Column_Temperature");
                }
            }
        }

        /// <summary>
        /// Implements the logic whenever a new test result was received.
        /// </summary>
        /// <param name="rpmValue">RPM value from when the second line was crossed.</param>
        /// <param name="throttleValue">Throttle value from when the second line was crossed.</param>
        public void TestResultReceived(double rpmValue, double throttleValue)
        {
            // Save the RPM value from when the second line was crossed.
            this.RpmBeforeExit = Math.Floor(rpmValue);
            // The RPM reading is truncated, but the throttle value is stored raw and only rounded
            // when read.
            this.throttleBeforeExit = throttleValue;

            // Get the results for the current run.
            var testSettings = (this.parent.Parent as EpaPbnTestViewModel)?.MySetting as EpaPbnTestSettings;
            if (testSettings is null || !(this.parent.SessionData is EpaPbnTestSessionData sessionData))
            {
                // The pre-exit values above are already stored even if the method returns here.
                return;
            }

            // Save the RPM value from at the start of the test.
            this.RpmAtEntrance = Math.Floor(Math.Round(this.GetValueAtStartOfTest(testSettings.RpmChannel?.ChannelName).GetValueOrDefault(), 2));

            // Save the RPM value from at the end of the test.
            this.RpmAtExit = Math.Floor(Math.Round(this.GetValueAtEndOfTest(testSettings.RpmChannel?.ChannelName).GetValueOrDefault(), 2));

            // Save the distance value at the exit point.
            this.Distance = (DistanceMetres)Math.Round(this.TestConditionResult.DistanceTravelled + sessionData.FrontOffset, 2, MidpointRounding.AwayFromZero);

            // Save the Dba value at the first microphone.
            this.Microphone1 = this.GetMaxValueFromStartOfTest(testSettings.Microphone1Channel?.ChannelName)?.max ?? 0;

            // Save the demanded throttle value at the entrance line.
            if (testSettings.ThrottleChannel?.IsEmpty == false)
            {
                // When no throttle channel is set, the throttle fields keep their previous values,
                // which read back as zero on a new result.
                this.throttleAtEntrance = this.GetValueAtStartOfTest(testSettings.ThrottleChannel?.ChannelName).GetValueOrDefault();
                this.throttleAtExit = this.GetValueAtEndOfTest(testSettings.ThrottleChannel?.ChannelName).GetValueOrDefault();
            }

            // Save the Dba value at the second microphone.
            if (testSettings.Microphone2Channel?.IsEmpty == false)
            {
                // A missing maximum sample leaves zero, which always passes the sound limit.
                this.microphone2 = this.GetMaxValueFromStartOfTest(testSettings.Microphone2Channel?.ChannelName)?.max ?? 0;
            }

            // Save the windspeed value.
            if (testSettings.WindSpeedChannel?.IsEmpty == false)
            {
                // Wind speed and temperature are sampled at the start of the test, not as a
                // maximum over the run.
                this.windspeed = this.GetValueAtStartOfTest(testSettings.WindSpeedChannel?.ChannelName).GetValueOrDefault();
            }

            // Save the temperature value.
            if (testSettings.TemperatureChannel?.IsEmpty == false)
            {
                this.temperature = this.GetValueAtStartOfTest(testSettings.TemperatureChannel?.ChannelName).GetValueOrDefault();
            }
        }

        /// <summary>
        /// Implements the logic whenever a new test result was received post calculations.
        /// </summary>
        /// <param name="resultReceived">The result new result received.</param>
        public void PostTestResultReceived(TestRunResultBase resultReceived)
        {
            // Get the settings for the current run.
            var testSettings = ((PluginViewModelBase)this.parent.Parent).MySetting as EpaPbnTestSettings;
            if (testSettings is null)
            {
                return;
            }

            // Save the RPM value after crossing the second line.
            this.RpmAfterExit = Math.Floor(resultReceived.GetValueAtEndOfTest(testSettings.RpmChannel?.ChannelName).GetValueOrDefault());
            // The row is refreshed explicitly because this value arrives after the row was first
            // shown.
            this.RefreshProperty(nameof(this.RpmAfterExit));

            // Save the throttle demanded value after crossing the second line.
            this.throttleAfterExit = Math.Floor(resultReceived.GetValueAtEndOfTest(testSettings.ThrottleChannel?.ChannelName).GetValueOrDefault());
            // This value is floored, unlike the other throttle fields, so 37.9 reads as 37.0. The
            // throttle channel is not checked for being empty here, unlike in TestResultReceived.
            this.RefreshProperty("Column_ThrottleAfterExit");
        }
    }
}
