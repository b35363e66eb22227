/*
 * Holds per-run brake test results shown as result columns and checks each run against the brake
 * test settings. TestResultBase exposes time, distance, average acceleration, centre-line
 * deviation and MFDD as nullable unit values, and their setters raise change notifications only
 * when the numeric value changes. When a result arrives, OnResultRecieved flips the sign of
 * average acceleration, reads centre-line deviation at the end of the test, and derives MFDD and a
 * stopping distance from the MFDD result. OnValidateResult then marks columns failed for run
 * spacing, start temperatures and the average deceleration pass window. ChannelAndDescription
 * pairs a serialisable channel with a description that follows the channel's name.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.BrakeTest
{
    public abstract class TestResultBase : TestRunResultBase
    {
        /// <summary>
        /// Stopping distance worked out from start speed and MFDD as v²/(2a). Only OnResultRecieved
        /// sets it, and only when MFDD is reported; otherwise it keeps whatever value it held
        /// before.
        /// </summary>
        protected DistanceMetres? amsDistance;

        ///<inheritdoc/>
        [LocalizableDescription(nameof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.Time), typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        [ResultColumn(10, TestResultColumnContent.TestTime, normalizationColumningURI: null)]
        public TimeAlwaysInSeconds? Time
        {
            get
            {
                return time;
            }
            set
            {
                // The comparison is made as double?, so setting an equal number raises nothing,
                // while a change from null to a value or from a value to null does notify. The
                // other result setters follow the same pattern.
                if ((double?)time != (double?)value)
                {
                    time = value;
                    OnPropertyChanged(nameof(Time));
                }
            }
        }

        private TimeAlwaysInSeconds? time;

        ///<inheritdoc/>
        [LocalizableDescription(nameof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.Distance), typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        [ResultColumn(20, TestResultColumnContent.DistanceTravelled, normalizationColumningURI: null)]
        public DistanceMetres? Distance
        {
            get
            {
                return distance;
            }
            set
            {
                if ((double?)distance != (double?)value)
                {
                    distance = value;
                    OnPropertyChanged(nameof(Distance));
                }
            }
        }

        private DistanceMetres? distance;

        ///<inheritdoc/>
        [LocalizableDescription(nameof(Properties.Resources.AverageDecel), typeof(Properties.Resources))]
        [ResultColumn(30, TestResultColumnContent.AverageAcceleration, normalizationColumningURI: null)]
        public AccelerationG? AvgAccel
        {
            get
            {
                return avgAccel;
            }
            set
            {
                if ((double?)avgAccel != (double?)value)
                {
                    avgAccel = value;
                    OnPropertyChanged(nameof(AvgAccel));
                }
            }
        }

        private AccelerationG? avgAccel;

        ///<inheritdoc/>
        [LocalizableDescription(nameof(Properties.Resources.CentreLineDeviation), typeof(Properties.Resources))]
        [ResultColumn(40)]
        public DistanceMetres? CentreLineDeviation
        {
            get
            {
                return centreLineDeviation;
            }
            set
            {
                if ((double?)centreLineDeviation != (double?)value)
                {
                    centreLineDeviation = value;
                    OnPropertyChanged(nameof(CentreLineDeviation));
                }
            }
        }

        private DistanceMetres? centreLineDeviation;

        ///<inheritdoc/>
        [LocalizableDescription(nameof(Properties.Resources.Mfdd), typeof(Properties.Resources))]
        [ResultColumn(50)]
        public AccelerationG? MFDD
        {
            get
            {
                return mfdd;
            }
            set
            {
                if ((double?)mfdd != (double?)value)
                {
                    mfdd = value;
                    OnPropertyChanged(nameof(MFDD));
                }
            }
        }

        private AccelerationG? mfdd;

        ///<inheritdoc/>
        protected override void OnResultRecieved(ITestSetup setup, ITestResult result)
        {
            base.OnResultRecieved(setup, result);
            // The settings come from the view model that is the parent's parent; the cast throws
            // if that setting is not a BrakeTestSettingsBase.
            var brakeTestSettings = (BrakeTestSettingsBase)((PluginViewModelBase)parent.Parent).MySetting;

            if (!IsAggregateRow && AvgAccel != null)
            {
                // Only individual runs are negated, so a recorded -0.8 becomes 0.8; aggregate rows
                // keep their value. Writing the field directly raises no change notification.
                avgAccel = (AccelerationG)(-(double)AvgAccel.Value);
            }

            // Centre-line deviation stays unchanged when the channel has no value at the end of
            // the test.
            var centerLine = this.GetValueAtEndOfTest(VBoxChannel2.CentreLineDeviation);
            if (centerLine != null)
            {
                CentreLineDeviation = (DistanceMetres)centerLine.Value;
            }

            if (result is TestResult br && br.Mfdd != null)
            {
                if (br.Mfdd.Result != null)
                {
                    // This is the threshold speed in km/h for MFDD to count. With MfddSpeedType it
                    // is the setting itself; otherwise it is a percentage of the start speed, e.g.
                    // a start of 100 km/h with a setting of 10 gives 10 km/h.
                    var v = brakeTestSettings.MfddSpeedType ? brakeTestSettings.MfddEndWithoutUnitConversion : ((double)br.StartOfTest.SpeedKmh * brakeTestSettings.MfddEndWithoutUnitConversion) / 100.0;
                    // MFDD is converted from m/s² to the default acceleration unit and reported
                    // only if the run ended at or below that speed; a run ending at 12 km/h
                    // against a 10 km/h threshold gets null.
                    MFDD = (double)br.EndOfTest.SpeedKmh <= v ? (AccelerationG?)(AccelerationG)AccelerationConstants.ConvertToDefaultAccelerationUnit(br.Mfdd.Result.Value, AccelerationUnit.MetresPerSecondSquared) : null;
                }
                else
                {
                    // When there is no MFDD result, any MFDD set earlier is cleared.
                    MFDD = default;
                }

                // MFDD can be non-null here only when Result had a value, so Result.Value below is
                // present.
                if (MFDD != null)
                {
                    var mfda = br.Mfdd.Result.Value;
                    var initialVelMps = (double)TestConditionResult.StartOfTest.SpeedKmh * SpeedConstants.KilometresPerHourToMetresPerSecond;
                    // This uses the raw m/s² MFDD. For example, 100 km/h is 27.78 m/s, and with 10
                    // m/s² the distance is 27.78²/20 ≈ 38.6 m.
                    amsDistance = (DistanceMetres)(initialVelMps * initialVelMps / (2 * mfda));
                }
            }
        }

        ///<inheritdoc/>
        protected override void OnValidateResult()
        {
            base.OnValidateResult();

            // Without a parent there are no settings to check against, so only the base validation
            // applies.
            if (parent == null)
            {
                return;
            }

            var brakeTestSettings = (BrakeTestSettingsBase)((PluginViewModelBase)parent.Parent).MySetting;
            // True treats the run spacing settings as maximums and false treats them as minimums.
            // A zero setting disables its check, and a zero time or distance since the last run is
            // never failed.
            if (brakeTestSettings.MaxBetweenTestRuns == true)
            {
                if (brakeTestSettings.TimeBetweenRuns > 0 && TimeSinceLastRun != 0 && TimeSinceLastRun > brakeTestSettings.TimeBetweenRuns)
                {
                    AddFailedDynamicColumn(nameof(TimeSinceLastRun));
                }

                if (brakeTestSettings.DistanceBetweenRuns > 0 && DistanceSinceLastRun != 0 && DistanceSinceLastRun > brakeTestSettings.DistanceBetweenRuns)
                {
                    AddFailedDynamicColumn(nameof(DistanceSinceLastRun));
                }
            }
            else
            {
                // Example: with a minimum of 60 s, a run 45 s after the last one fails
                // TimeSinceLastRun; in maximum mode, 75 s would fail instead.
                if (brakeTestSettings.TimeBetweenRuns > 0 && TimeSinceLastRun != 0 && TimeSinceLastRun < brakeTestSettings.TimeBetweenRuns)
                {
                    AddFailedDynamicColumn(nameof(TimeSinceLastRun));
                }

                if (brakeTestSettings.DistanceBetweenRuns > 0 && DistanceSinceLastRun != 0 && DistanceSinceLastRun < brakeTestSettings.DistanceBetweenRuns)
                {
                    AddFailedDynamicColumn(nameof(DistanceSinceLastRun));
                }
            }

            if (brakeTestSettings.TemperatureChannels != null && brakeTestSettings.TemperatureChannels.Count > 0)
            {
                foreach (var temp in brakeTestSettings.TemperatureChannels)
                {
                    if (temp.Channel != null)
                    {
                        var startValue = this.GetValueAtStartOfTest(temp.Channel);
                        // The temperature is read at the start of the test. A value below
                        // ThresholdLow or above ThresholdHigh marks that channel's column failed,
                        // and a missing value is skipped.
                        if (startValue != null && (startValue < temp.ThresholdLow || startValue > temp.ThresholdHigh))
                        {
                            AddFailedColumn(temp.Channel);
                        }
                    }
                }
            }

            if (brakeTestSettings.PassConditions != null)
            {
                // Only the first pass condition whose NonChannelKey matches is used, and AvgAccel
                // is compared against its thresholds in base units.
                var passCondition = brakeTestSettings.PassConditions.FirstOrDefault(c => c.Channel?.NonChannelKey == "AverageDeceleration");

                if (passCondition != null && AvgAccel != null)
                {
                    if ((double)AvgAccel.Value < passCondition.ThresholdLowInBaseUnit || (double)AvgAccel.Value > passCondition.ThresholdHighInBaseUnit)
                    {
                        AddFailedColumn(nameof(AvgAccel));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Holds a channel and its human readable description.
    /// </summary>
    [DataContract]
    public class ChannelAndDescription : INotifyPropertyChanged
    {
        /// <summary>
        /// These two fields are the DataContract members, so they, rather than the properties, are
        /// what gets serialised.
        /// </summary>
        [DataMember]
        private ChannelInfo channel;

        [DataMember]
        private string description;

        /// <summary>
        /// Gets or sets the channel. If not null will update the <see cref="Description"/> to match the <see cref="ChannelInfo.ChannelName" />.
        /// </summary>
        public ChannelInfo Channel
        {
            get
            {
                return channel;
            }

            set
            {
                // A null value is ignored, so Channel cannot be cleared through this setter. Any
                // new channel overwrites Description with its ChannelName, replacing a custom
                // description.
                if (this.channel != value && value != null)
                {
                    this.channel = value;
                    this.PropertyChanged.Raise(this, nameof(this.Channel));
                    if (this.channel != null)
                    {
                        Description = this.channel.ChannelName;
                    }
                    else
                    {
                        Description = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the description that is saved in this settings file.
        /// </summary>
        public string Description
        {
            get
            {
                return description;
            }

            set
            {
                // PropertyChanged is raised only when the text actually changes.
                if (description != value)
                {
                    description = value;
                    this.PropertyChanged.Raise(this, nameof(this.Description));
                }
            }
        }

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
