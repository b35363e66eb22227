/*
 * Holds one run's lateral aquaplane results: time, distance, entry speed and the minimum of the
 * "LatAcc_Absolute" channel. OnResultRecieved fills these only for results from a
 * LatAquaplaneCondition, and it also captures the validation result that the service last stored
 * on the parent view model. OnValidateResult walks that validation result's errors and marks the
 * matching pre-entry tolerance columns as failed. GetLateBindingPropertyValue supplies the values
 * for those same columns. Both methods build the column keys the same way, so the two must stay in
 * step.
 */
using System;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.LateralAquaplaneTest
{
    public class LatAquaplaneTestResult : TestRunResultBase
    {
        #region Private Members

        /// <summary>
        /// Captured from the parent view model in OnResultRecieved. While it is null,
        /// OnValidateResult adds no columns and GetLateBindingPropertyValue falls through to the
        /// base.
        /// </summary>
        LatAquaplaneTestResult validationTestResult;
        private TimeAlwaysInSeconds? time;
        private DistanceMetres? distance;
        private SpeedKilometresPerHour? entrySpeed;
        private AccelerationG? latAccMin;

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        /// <value>
        /// The time.
        /// </value>
        [LocalizableDescription("Time", typeof(PluginBase.Properties.Resources))]
        [ResultColumn(1)]
        public TimeAlwaysInSeconds? Time
        {
            get => time;
            set
            {
                // Change notification is raised only when the value really differs. Nullable
                // equality treats two nulls as equal, so clearing an already empty value raises
                // nothing.
                if (time != value)
                {
                    time = value;
                    OnPropertyChanged(nameof(Time));
                }
            }
        }

        /// <summary>
        /// Gets or sets the distance.
        /// </summary>
        /// <value>
        /// The distance.
        /// </value>
        public DistanceMetres? Distance
        {
            // Unlike Time, EntrySpeed and LatAccMin, this property carries no ResultColumn or
            // LocalizableDescription attribute.
            get => distance;
            set
            {
                if (distance != value)
                {
                    distance = value;
                    OnPropertyChanged(nameof(Distance));
                }
            }
        }

        /// <summary>
        /// Gets or sets the entry speed.
        /// </summary>
        /// <value>
        /// The entry speed.
        /// </value>
        [LocalizableDescription("EntrySpeed", typeof(Properties.Resources))]
        [ResultColumn(2)]
        public SpeedKilometresPerHour? EntrySpeed
        {
            get => entrySpeed;
            set
            {
                if (entrySpeed != value)
                {
                    entrySpeed = value;
                    OnPropertyChanged(nameof(EntrySpeed));
                }
            }
        }

        /// <summary>
        /// Gets or sets the lateral acceleration minimum.
        /// </summary>
        /// <value>
        /// The lateral acceleration minimum.
        /// </value>
        [LocalizableDescription("LateralAccelMin", typeof(Properties.Resources))]
        [ResultColumn(3)]
        public AccelerationG? LatAccMin
        {
            get => latAccMin;
            set
            {
                if (latAccMin != value)
                {
                    latAccMin = value;
                    OnPropertyChanged(nameof(LatAccMin));
                }
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// The fields are written directly here, not through the properties, so no property-change
        /// notification fires for these four values.
        /// </summary>
        protected override void OnResultRecieved(ITestSetup setup, ITestResult result)
        {
            base.OnResultRecieved(setup, result);
            if (this.IsFromCondition<LatAquaplaneCondition>())
            {
                // Casting parent.Parent to LateralAquaplaneViewModel throws InvalidCastException
                // for any other type. The value read is whatever
                // AdditionalConditionTestResultReceived stored last, so it belongs to this run
                // only if that result arrived first.
                validationTestResult = ((LateralAquaplaneViewModel)parent.Parent).LastReceivedValidationTestResult;
                time = (TimeAlwaysInSeconds?)TestTime;
                distance = TestConditionResult.DistanceTravelled;
                entrySpeed = GetStartSpeed();
                // Calling .Value throws if no minimum is returned. Because the channel holds
                // absolute values, the minimum is the smallest magnitude, for example 0.12 from
                // samples of -0.30, 0.12 and -0.25.
                latAccMin = (AccelerationG)this.GetMinValueFromStartOfTest("LatAcc_Absolute").Value.Item1;
            }
        }

        protected override void OnValidateResult()
        {
            base.OnValidateResult();
            if (this.IsFromCondition<LatAquaplaneCondition>())
            {
                var validationErrors = validationTestResult?.TestConditionResult?.ValidationErrors;
                if (validationErrors != null)
                {
                    foreach (var validationError in validationErrors)
                    {
                        // The failing channel names come from the captured validation result, not
                        // from this run. Each name is matched against every pre-entry tolerance
                        // condition by its standard channel name or its channel name.
                        foreach (var propertyName in validationError.GetValidationFailedChannelNames())
                        {
                            if (parent.Parent.MySetting.PreEntryToleranceConditions != null)
                            {
                                foreach (var channel in parent.Parent.MySetting.PreEntryToleranceConditions)
                                {
                                    if (channel.Channel != null)
                                    {
                                        if (channel.ChannelToValidate.StandardChannel.ToString() == propertyName || channel.ChannelToValidate.ChannelName == propertyName)
                                        {
                                            // The key is "ValidationStandard_" plus the enum name
                                            // when a standard channel is set, and otherwise
                                            // "ValidationAdditional_" plus ChannelName. A
                                            // condition whose StandardChannel is None and whose
                                            // ChannelName is "Pitch" gives
                                            // "ValidationAdditional_Pitch".
                                            var key = channel.ChannelToValidate.StandardChannel != VBoxChannel.None ? $"ValidationStandard_{channel.ChannelToValidate.StandardChannel.ToString()}"
                                            : $"ValidationAdditional_{channel.ChannelToValidate.ChannelName}";
                                            AddFailedDynamicColumn(key);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Produces the value of a pre-entry tolerance column by matching property_name against the
        /// keys built the same way as in OnValidateResult.
        /// </summary>
        protected override object GetLateBindingPropertyValue(string property_name)
        {
            if (validationTestResult != null)
            {
                if (parent.Parent.MySetting.PreEntryToleranceConditions != null)
                {
                    foreach (var channel in parent.Parent.MySetting.PreEntryToleranceConditions)
                    {
                        if (channel.Channel != null)
                        {
                            var key = channel.ChannelToValidate.StandardChannel != VBoxChannel.None ? $"ValidationStandard_{channel.ChannelToValidate.StandardChannel.ToString()}"
                            : $"ValidationAdditional_{channel.ChannelToValidate.ChannelName}";
                            if (key == property_name)
                            {
                                // Each of the three .Value calls throws if its lookup returns no
                                // value.
                                double originalValue = validationTestResult.GetValueAtStartOfTest(channel.ChannelToValidate.Channel).Value;
                                var maxDeviation = validationTestResult.GetMaxValueFromStartOfTest(channel.ChannelToValidate.Channel).Value.Item1;
                                var minDeviation = validationTestResult.GetMinValueFromStartOfTest(channel.ChannelToValidate.Channel).Value.Item1;
                                // The deviation is the largest excursion from the start value in
                                // either direction. For a start of 50, a maximum of 52.5 and a
                                // minimum of 48, it is Max(2.5, 2) = 2.5, which is then converted
                                // to the condition channel's default unit and returned as a
                                // string.
                                double deviation = Math.Max(maxDeviation - originalValue, originalValue - minDeviation);
                                return CommonFunctions.Instance.GetValueInDefaultUnit(deviation, channel.Channel).ToString();
                            }
                        }
                    }
                }
            }

            // This is reached when there is no validation result, there are no conditions, or no
            // key matches.
            return base.GetLateBindingPropertyValue(property_name);
        }
        #endregion
    }
}
