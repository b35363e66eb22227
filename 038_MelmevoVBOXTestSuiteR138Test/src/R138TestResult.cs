/*
 * Holds the outcome of one test run: the direction of motion, the start and end speed, and the
 * minimum and maximum of two microphone channels, temperature and wind speed, all checked against
 * the limits in R138Settings. OnResultRecieved must run first to fill these fields from the run.
 * OnValidateResult then calls SpeedSoundValid once for the start speed and once for the end speed,
 * marks failing report columns and sets the pass/fail text. GetLateBindingPropertyValue exposes
 * the stored values to report columns by key. A field that starts as NaN stays NaN when its
 * channel is not configured or has no data, and every check skips NaN values.
 */
using System;
using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.R138Test.Properties;
using System.Linq;

namespace Melmevo.VBOXTestSuite.R138Test
{
    public class R138TestResult : TestRunResultBase
    {
        private const double ForwardSpeedTolerance10 = 2.0; // km/h
        private const double ForwardSpeedTolerance20 = 1.0; // km/h
        private const double ReverseSpeedTolerance06 = 2.0; // km/h

        /// <summary>
        /// Each read builds a new SoundDb from the rounded field, so the getter never returns null
        /// even though the type allows it.
        /// </summary>
        public SoundDb? Microphone1Minimum { get { return new SoundDb(microphone1Minimum); } }

        public SoundDb? Microphone1Maximum { get { return new SoundDb(microphone1Maximum); } }

        public SoundDb? Microphone2Minimum { get { return new SoundDb(microphone2Minimum); } }

        public SoundDb? Microphone2Maximum { get { return new SoundDb(microphone2Maximum); } }

        private TimeAlwaysInSeconds time;
        /// <summary>
        /// Holds a Resources outcome string, which is set at the end of OnValidateResult.
        /// </summary>
        private string passFail;

        private double microphone1Minimum;

        private double microphone1Maximum;

        /// <summary>
        /// NaN means the channel was not measured; SpeedSoundValid skips NaN entries, so a run
        /// without a second microphone is not failed for it.
        /// </summary>
        private double microphone2Minimum = double.NaN;

        private double microphone2Maximum = double.NaN;

        private double temperatureMinimum = double.NaN;
        private double temperatureMaximum = double.NaN;
        private double speedStart;
        private double speedEnd;
        private double windSpeedMinimum = double.NaN;
        private double windSpeedMaximum = double.NaN;
        /// <summary>
        /// Read from the DirectionOfMotion channel that R138TestService writes into each GNSS
        /// record.
        /// </summary>
        private R138Helpers.TravelDirection direction;

        /// <summary>
        /// Unknown keys fall through to the base class. The wind speed values are returned as plain
        /// doubles, while the others are wrapped in unit types for display.
        /// </summary>
        protected override object GetLateBindingPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Column_Microphone1Minimum":
                    return new SoundDb(microphone1Minimum);
                case "Column_Microphone1Maximum":
                    return new SoundDb(microphone1Maximum);
                case "Column_Microphone2Minimum":
                    return new SoundDb(microphone2Minimum);
                case "Column_Microphone2Maximum":
                    return new SoundDb(microphone2Maximum);
                case "Column_SpeedStart":
                    return new SpeedKilometresPerHour(speedStart);
                case "Column_SpeedEnd":
                    return new SpeedKilometresPerHour(speedEnd);
                case "Column_TemperatureMinimum":
                    return new TemperatureDegreeC(temperatureMinimum);
                case "Column_TemperatureMaximum":
                    return new TemperatureDegreeC(temperatureMaximum);
                case "Column_WindSpeedMinimum":
                    return windSpeedMinimum;
                case "Column_WindSpeedMaximum":
                    return windSpeedMaximum;
                case "Column_PassFail":
                    return passFail;
            }
            return base.GetLateBindingPropertyValue(propertyName);
        }

        protected override void OnResultRecieved(TestConditions.ITestSetup setup, TestConditions.ITestResult testResult)
        {
            base.OnResultRecieved(setup, testResult);

            // If the parent view model holds no R138Settings, nothing below runs and every field
            // keeps its initial value.
            R138Settings settings = ((PluginViewModelBase)parent.Parent).MySetting as R138Settings;
            if (settings == null) return;

            // When the channel has no value at the start of the test, 1 is used before the cast to
            // the enum.
            direction = (R138Helpers.TravelDirection)(int)(this.GetValueAtStartOfTest("DirectionOfMotion") ?? 1);
            // Rounding to two decimals decides the band edges: 18.996 becomes 19.0 and falls
            // inside the 19 to 21 band.
            speedStart = Math.Round((double)result.StartOfTest.SpeedKmh, 2);
            speedEnd = Math.Round((double)result.EndOfTest.SpeedKmh, 2);

            // This stays in place when the speed is outside every band or the direction is neither
            // forwards nor backwards.
            Category = "Uncategorised";

            // Category here is decided from the average speed with the same
            // bands as the speed check, and OnValidateResult later overwrites it from the speeds
            // through SpeedSoundValid.
            double windSpeed = this.GetAvgValueFromStartOfTest(VBoxChannel.Speed).Value;
            // For example, forwards at an average of 10.5 gives Lcrs,10, forwards at 15 stays
            // Uncategorised, and backwards at 6 gives Lreverse.
            if (direction == R138Helpers.TravelDirection.Forwards)
            {
                if (windSpeed >= 19 && windSpeed <= 21)
                {
                    Category = "Lcrs,20";
                }
                else if (windSpeed >= 8 && windSpeed <= 12)
                {
                    Category = "Lcrs,10";
                }
            }
            else if (direction == R138Helpers.TravelDirection.Backwards)
            {
                if (windSpeed >= 4 && windSpeed <= 8) Category = "Lreverse";
            }

            // The category chosen here is pushed to the parent before validation runs.
            parent.SelectedCategory = Category;

            // Each pair is filled with the channel's minimum and maximum from the start of the
            // test, rounded to one decimal; an unset channel leaves the pair unchanged.
            AssignPropertyValues(settings.MicrophoneChannel1, ref microphone1Minimum, ref microphone1Maximum);
            AssignPropertyValues(settings.MicrophoneChannel2, ref microphone2Minimum, ref microphone2Maximum);
            AssignPropertyValues(settings.Temperature, ref temperatureMinimum, ref temperatureMaximum);
            AssignPropertyValues(settings.WindSpeed, ref windSpeedMinimum, ref windSpeedMaximum);
        }

        /// <summary>
        /// Returns without touching minimum and maximum when the channel is null or empty, or when
        /// no min/max could be read. Otherwise both are rounded to one decimal, so 71.46 becomes
        /// 71.5.
        /// </summary>
        private void AssignPropertyValues(ChannelInfo channel, ref double minimum, ref double maximum)
        {
            if (channel == null || channel.IsEmpty) return;

            (double Max, double Min)? microphone = this.GetMinMaxValueFromStartOfTest(channel.Channel);
            if (!microphone.HasValue) return;

            minimum = Math.Round(microphone.Value.Min, 1);
            maximum = Math.Round(microphone.Value.Max, 1);
        }

        /// <summary>
        /// The order must match the sounds list built in OnValidateResult, because SpeedSoundValid
        /// reports indexes into that list and those indexes select the column to flag here.
        /// </summary>
        static string[] soundColumns = new[]
        {
            "Column_Microphone1Minimum",
            "Column_Microphone1Maximum",
            "Column_Microphone2Minimum",
            "Column_Microphone2Maximum",
        };


        /// <summary>
        /// Start and end speed are each validated together with the same four sound values. Because
        /// SpeedSoundValid sets Category, the category left after this method is the one chosen for
        /// the end speed.
        /// </summary>
        protected override void OnValidateResult()
        {
            base.OnValidateResult();
            {
                R138Settings settings = ((PluginViewModelBase)parent.Parent).MySetting as R138Settings;
                if (settings == null) return;

                bool hasError = false;

                // The order of these values is the index order used by soundColumns.
                List<double> sounds = new List<double>() { microphone1Minimum, microphone1Maximum, microphone2Minimum, microphone2Maximum, };
                SpeedSoundValid(settings, speedStart, sounds, out bool speedValid, out List<int> soundsInvalid, direction);
                if (!speedValid)
                {
                    AddFailedDynamicColumn("Column_SpeedStart");
                    hasError = true;
                }

                if (soundsInvalid.Any())
                {
                    hasError = true;
                    soundsInvalid.ForEach(s => AddFailedDynamicColumn(soundColumns[s]));
                }

                // The out variables are overwritten, so the start-speed result has already been
                // acted on above.
                SpeedSoundValid(settings, speedEnd, sounds, out speedValid, out soundsInvalid, direction);
                if (!speedValid)
                {
                    AddFailedDynamicColumn("Column_SpeedEnd");
                    hasError = true;
                }

                if (soundsInvalid.Any())
                {
                    hasError = true;
                    soundsInvalid.ForEach(s => AddFailedDynamicColumn(soundColumns[s]));
                }

                // The wind check runs only when a positive maximum is configured.
                if (!double.IsNaN(settings.MaxWindSpeed) && settings.MaxWindSpeed > 0)
                {
                    if (double.IsNaN(windSpeedMaximum))
                    {
                        // When no wind channel gave a value, a positive wind speed from the
                        // session data is used instead. If both are missing, the value stays NaN,
                        // the comparison below is false, and the run is not failed for wind.
                        if (parent.SessionData is R138SessionData sd && !double.IsNaN(sd.WindSpeed) && sd.WindSpeed > 0)
                            windSpeedMaximum = sd.WindSpeed;
                    }

                    if (windSpeedMaximum > settings.MaxWindSpeed)
                    {
                        passFail = Resources.Outcome_Fail;
                        hasError = true;
                        AddFailedDynamicColumn("Column_WindSpeedMaximum");
                    }
                }

                // The temperature checks run only when both extremes were measured. Each extreme
                // must lie within MinTemp..MaxTemp: with limits of 5 and 40, a minimum of 3 fails
                // the minimum column.
                if (!double.IsNaN(temperatureMinimum) && !double.IsNaN(temperatureMaximum))
                {
                    if (settings.MinTemp > temperatureMinimum || settings.MaxTemp < temperatureMinimum)
                    {
                        passFail = Resources.Outcome_Fail;
                        hasError = true;
                        AddFailedDynamicColumn("Column_TemperatureMinimum");
                    }

                    if (settings.MaxTemp < temperatureMaximum || settings.MinTemp > temperatureMaximum)
                    {
                        passFail = Resources.Outcome_Fail;
                        hasError = true;
                        AddFailedDynamicColumn("Column_TemperatureMaximum");
                    }
                }

                // This final assignment decides the outcome from hasError alone, replacing any
                // Outcome_Fail set above.
                passFail = hasError ? Resources.Outcome_Fail : Resources.Outcome_Pass;
                if (hasError)
                    AddFailedDynamicColumn("Column_PassFail");
            }

        }

        /// <summary>
        /// Sets speedValid when the speed lies in a band for the given direction, and collects the
        /// indexes of sounds below that band's minimum level and of any sound above
        /// MaximumSoundPressureLevel. It also overwrites Category as a side effect. For example,
        /// forwards at 20.5 with sounds [55, 62, NaN, NaN], MinimumSoundPressureLevel20 = 56 and
        /// maximum 75 gives speedValid true, soundsInvalid [0] and Category Lcrs,20.
        /// </summary>
        public void SpeedSoundValid(R138Settings settings, double speed, List<double> sounds, out bool speedValid, out List<int> soundsInvalid, R138Helpers.TravelDirection travelDirection = R138Helpers.TravelDirection.Forwards)
        {
            speedValid = false;
            soundsInvalid = new List<int>();
            Category = "Uncategorised";

            //Test category 10 where speed is between 8 and 12
            //Test category 20 where speed is between 19 and 21
            if (travelDirection == R138Helpers.TravelDirection.Forwards)
            {
                if (speed >= 19 && speed <= 21)
                {
                    speedValid = true;
                    Category = "Lcrs,20";

                    for (int i = 0; i < sounds.Count; i++)
                    {
                        if (!double.IsNaN(sounds[i]) && sounds[i] < settings.MinimumSoundPressureLevel20)
                        {
                            soundsInvalid.Add(i);
                        }
                    }
                }
                // The two forward bands do not overlap, so at most one of these branches runs for
                // a given speed.
                if (speed >= 8 && speed <= 12)
                {
                    speedValid = true;
                    Category = "Lcrs,10";

                    for (int i = 0; i < sounds.Count; i++)
                    {
                        if (!double.IsNaN(sounds[i]) && sounds[i] < settings.MinimumSoundPressureLevel10)
                        {
                            soundsInvalid.Add(i);
                        }
                    }
                }
            }

            if (travelDirection == R138Helpers.TravelDirection.Backwards)
            {
                // The reverse category is set before the speed test, so a backwards run outside 4
                // to 8 is still Lreverse, but speedValid stays false.
                Category = "Lreverse";

                if (speed >= 4 && speed <= 8)
                {
                    speedValid = true;

                    for (int i = 0; i < sounds.Count; i++)
                    {
                        if (!double.IsNaN(sounds[i]) && sounds[i] < settings.MinimumSoundPressureLevelRev)
                        {
                            soundsInvalid.Add(i);
                        }
                    }
                }
            }

            // All directions Get all of the invalid sound statuses.
            for (int i = 0; i < sounds.Count; i++)
            {
                // The upper limit applies even when the speed fell in no band.
                if (!double.IsNaN(sounds[i]) && sounds[i] > settings.MaximumSoundPressureLevel)
                {
                    soundsInvalid.Add(i);
                }
            }
            // Distinct keeps each microphone index once, even when more than one check added it.
            soundsInvalid = soundsInvalid.Distinct().ToList();
        }
    }
}
