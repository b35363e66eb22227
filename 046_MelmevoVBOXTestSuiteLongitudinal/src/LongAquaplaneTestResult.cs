/*
 * Works out the result of one longitudinal aquaplane run. When a result from a
 * LongAquaplaneCondition arrives, OnResultRecieved reads the run's time, distance and entry speed.
 * It then scans the configured wheel slip channels, decides whether the vehicle aquaplaned, and
 * stores the speed and distance where that happened. Per-wheel peak slips are kept in private
 * fields and handed out by GetLateBindingPropertyValue under the keys FL_MaxSlip to RR_MaxSlip.
 * That method and OnValidateResult share the validation run taken from the parent view model and
 * one column naming scheme, so a column added for a failed pre-entry condition can later be filled
 * with that channel's deviation from its entry value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Reports;
using Melmevo.FileRoutines;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.TestConditions;
using System.Collections.ObjectModel;
using Melmevo.Core;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.LongitudinalAquaplaneTest
{
    /// <summary>
    /// Longitudinal aquaplane test run result.
    /// </summary>
    public class LongAquaplaneTestResult : TestRunResultBase
    {
        /// <summary>
        /// Validation run read from the parent view model in OnResultRecieved, the only place it is
        /// assigned. Until then it is null, and GetLateBindingPropertyValue and OnValidateResult
        /// both skip their validation work while it is null.
        /// </summary>
        private LongAquaplaneTestResult validationTestResult;

        /// <summary>
        /// Peak absolute slip per wheel: the larger of the channel's maximum and the magnitude of
        /// its minimum. It is capped at the slip threshold in the single-wheel or any-wheel case,
        /// and stays null if that wheel's channel was never processed.
        /// </summary>
        private double? flMaxSlip;
        private double? frMaxSlip;
        private double? rlMaxSlip;
        private double? rrMaxSlip;

        #region Result Properties
        private TimeAlwaysInSeconds? time;
        /// <summary>
        /// Gets or sets the Time
        /// </summary>
        public TimeAlwaysInSeconds? Time
        {
            get { return time; }
            set
            {
                // Compares as double?, so PropertyChanged fires only when the number really
                // changes, including a change to or from null.
                if ((double?)time != value)
                {
                    time = value;
                    OnPropertyChanged("Time");
                }
            }
        }

        private DistanceMetres? distance;
        /// <summary>
        /// Gets or sets the Distance
        /// </summary>
        public DistanceMetres? Distance
        {
            get { return distance; }
            set
            {
                if ((double?)distance != value)
                {
                    distance = value;
                    OnPropertyChanged("Distance");
                }
            }
        }

        private SpeedKilometresPerHour? entrySpeed;
        [LocalizableDescription("EntrySpeed", typeof(Properties.Resources))]
        [ResultColumn(1)]
        public SpeedKilometresPerHour? EntrySpeed
        {
            get { return entrySpeed; }
            set
            {
                if ((double?)entrySpeed != value)
                {
                    entrySpeed = value;
                    OnPropertyChanged("EntrySpeed");
                }
            }
        }

        private SpeedKilometresPerHour? aquaplaneSpeed;
        [LocalizableDescription("AquaplaneSpeed", typeof(Properties.Resources))]
        [ResultColumn(2)]
        public SpeedKilometresPerHour? AquaplaneSpeed
        {
            get { return aquaplaneSpeed; }
            set
            {
                if ((double?)aquaplaneSpeed != value)
                {
                    aquaplaneSpeed = value;
                    OnPropertyChanged("AquaplaneSpeed");
                }
            }
        }

        /// <summary>
        /// OnResultRecieved fills this with one of two values. It is either the whole run's
        /// distance travelled, or the Distance channel at the peak-slip moment minus its value at
        /// the start of the test.
        /// </summary>
        private DistanceMetres? aquaplaneDistance;
        /// <summary>
        /// Distance travelled from begining of segment.
        /// </summary>
        [LocalizableDescription("AquaplaneDistance", typeof(Properties.Resources))]
        [ResultColumn(3)]
        public DistanceMetres? AquaplaneDistance
        {
            get { return aquaplaneDistance; }
            set
            {
                if ((double?)aquaplaneDistance != value)
                {
                    aquaplaneDistance = value;
                    OnPropertyChanged("AquaplaneDistance");
                }
            }
        }

        /// <summary>
        /// Holds the localised Aquaplaned_Yes or Aquaplaned_No resource text rather than a boolean.
        /// </summary>
        private string aquaplane;
        [LocalizableDescription("Aquaplane", typeof(Properties.Resources))]
        [ResultColumn(4)]
        public string Aquaplane
        {
            get { return aquaplane; }
            set
            {
                if (aquaplane != value)
                {
                    aquaplane = value;
                    OnPropertyChanged("Aquaplane");
                }
            }
        }


        /// <summary>
        /// These keys match the ones handled in GetLateBindingPropertyValue, which returns the
        /// stored slip as DataWithoutUnit, or null when unset.
        /// </summary>
        internal object FLMaxSlip => GetPropertyValueForDynamicColumn("FL_MaxSlip");
        internal object FRMaxSlip => GetPropertyValueForDynamicColumn("FR_MaxSlip");
        internal object RLMaxSlip => GetPropertyValueForDynamicColumn("RL_MaxSlip");
        internal object RRMaxSlip => GetPropertyValueForDynamicColumn("RR_MaxSlip");


        #endregion

        

        protected override void OnResultRecieved(ITestSetup setup, ITestResult result)
        {
            base.OnResultRecieved(setup, result);
            // Runs only for results of LongAquaplaneCondition; other results keep whatever the
            // base class set.
            if (this.IsFromCondition<LongAquaplaneCondition>())
            {
                // The casts assume the parent's parent is a LongitudinalAquaplaneViewModel; any
                // other type throws InvalidCastException.
                validationTestResult = ((LongitudinalAquaplaneViewModel)parent.Parent).LastReceivedValidationTestResult;  
                // Assigns backing fields directly, so these writes raise no PropertyChanged.
                time = (TimeAlwaysInSeconds?)TestTime;
                distance = this.GetDistanceTravelled();
                entrySpeed = GetStartSpeed();
                LongAquaplaneSettings myset = (LongAquaplaneSettings)((PluginViewModelBase)parent.Parent).MySetting;
                // maxSlip and maxslipTime follow the largest absolute slip across all wheels.
                // Because both start at zero and are updated only by a larger value, a maxslipTime
                // of zero later means no slip beat zero.
                double maxSlip = 0;
                TimeSeconds maxslipTime = (TimeSeconds)0d;
                int counter=0;
                // hassReportedAqua becomes true if any included wheel ends at or above the
                // threshold. hasAquaSlipExceedThreshold stays true only while every included wheel
                // with an end value did, because a miss sets it false and a later hit cannot
                // restore it. It stays null if no included wheel had an end value.
                bool hassReportedAqua = false;
                bool? hasAquaSlipExceedThreshold = null;
                bool reportedAquaplane = false;

                // Keeps the fixed FL, FR, RL, RR order and drops unset or empty channels, so
                // counter later counts only the wheels actually configured.
                List<ChannelInfo> wheelChannels = new List<ChannelInfo>();
                if (myset.FLWheelChannel != null && !myset.FLWheelChannel.IsEmpty)
                {
                    wheelChannels.Add(myset.FLWheelChannel);
                }
                if (myset.FRWheelChannel != null && !myset.FRWheelChannel.IsEmpty)
                {
                    wheelChannels.Add(myset.FRWheelChannel);
                }
                if (myset.RLWheelChannel != null && !myset.RLWheelChannel.IsEmpty)
                {
                    wheelChannels.Add(myset.RLWheelChannel);
                }
                if (myset.RRWheelChannel != null && !myset.RRWheelChannel.IsEmpty)
                {
                    wheelChannels.Add(myset.RRWheelChannel);
                }

                foreach (ChannelInfo info in wheelChannels)
                {
                    string channelName = null;
                    bool include = false;
                    // Matching is by channel name in FL, FR, RL, RR order. If two wheels share a
                    // channel, the first matching wheel's slip channel and include flag are used
                    // for both entries.
                    if (myset.FLWheelChannel != null && info.ChannelName == myset.FLWheelChannel.ChannelName)
                    {
                        channelName = "FL_Slip";
                        include = myset.IncludeFLWheel;
                    }
                    else if (myset.FRWheelChannel != null && info.ChannelName == myset.FRWheelChannel.ChannelName)
                    {
                        channelName = "FR_Slip";
                        include = myset.IncludeFRWheel;
                    }
                    else if (myset.RLWheelChannel != null && info.ChannelName == myset.RLWheelChannel.ChannelName)
                    {
                        channelName = "RL_Slip";
                        include = myset.IncludeRLWheel;
                    }
                    else if (myset.RRWheelChannel != null && info.ChannelName == myset.RRWheelChannel.ChannelName)
                    {
                        channelName = "RR_Slip";
                        include = myset.IncludeRRWheel;
                    }
                    if (string.IsNullOrEmpty(channelName) == false)
                    {
                        counter++;
                        double maxSlipFL = 0, slipTMaxSlip, maxSlipFLNeg, slipTMinSlip;
                        (maxSlipFL, slipTMaxSlip) = this.GetMaxValueFromStartOfTest(channelName).Value;
                        double? endMaxSlip = this.GetValueAtEndOfTest(channelName);
                        if (include && endMaxSlip.HasValue)
                        {
                            // A zero threshold counts as a miss. Rounding to three decimals lets
                            // 9.9996 count as reaching a threshold of 10, and the signs of both
                            // slip and threshold are ignored.
                            if (myset.SlipThreshold != 0 && Math.Round(Math.Abs(endMaxSlip.Value), 3) >= Math.Abs(myset.SlipThreshold))
                            {
                                hassReportedAqua = true;
                                if (hasAquaSlipExceedThreshold == null)
                                {
                                    hasAquaSlipExceedThreshold = true;
                                }
                            }
                            else
                            {
                                hasAquaSlipExceedThreshold = false;
                            }
                        }
                        (maxSlipFLNeg, slipTMinSlip) = this.GetMinValueFromStartOfTest(channelName).Value;
                        // The positive peak and the magnitude of the negative trough compete for
                        // maxSlip. For example, a maximum of 0.3 and a minimum of -0.5 give
                        // maxSlip 0.5, with the trough's time.
                        if (maxSlipFL > maxSlip)
                        {
                            maxSlip = maxSlipFL;
                            maxslipTime = (TimeSeconds)slipTMaxSlip;
                        }
                        if (Math.Abs(maxSlipFLNeg) > maxSlip)
                        {
                            maxSlip = Math.Abs(maxSlipFLNeg);
                            maxslipTime = (TimeSeconds)slipTMinSlip;
                        }
                        if (myset.FLWheelChannel != null && info.ChannelName == myset.FLWheelChannel.ChannelName)
                        {
                            flMaxSlip = Math.Max(Math.Abs(maxSlipFL), Math.Abs(maxSlipFLNeg));
                        }
                        else if (myset.FRWheelChannel != null && info.ChannelName == myset.FRWheelChannel.ChannelName)
                        {
                            frMaxSlip = Math.Max(Math.Abs(maxSlipFL), Math.Abs(maxSlipFLNeg));
                        }
                        else if (myset.RLWheelChannel != null && info.ChannelName == myset.RLWheelChannel.ChannelName)
                        {
                            rlMaxSlip = Math.Max(Math.Abs(maxSlipFL), Math.Abs(maxSlipFLNeg));
                        }
                        else if (myset.RRWheelChannel != null && info.ChannelName == myset.RRWheelChannel.ChannelName)
                        {
                            rrMaxSlip = Math.Max(Math.Abs(maxSlipFL), Math.Abs(maxSlipFLNeg));
                        }
                    }
                }
                // Example with threshold 10 and both front wheels included: FL ends at 12 and FR
                // at 8. hassReportedAqua is then true but hasAquaSlipExceedThreshold is false, so
                // with AnyWheel the run aquaplaned and otherwise it did not. If the flag stayed
                // null, reportedAquaplane stays false.
                if (myset.AnyWheel)
                {
                    if (hassReportedAqua)
                    {
                        reportedAquaplane = true;
                    }
                    else
                    {
                        reportedAquaplane = false;
                    }
                }
                else if (hasAquaSlipExceedThreshold != null)
                {
                    if ((bool)hasAquaSlipExceedThreshold)
                    {
                        reportedAquaplane = true;
                    }
                    else
                    {
                        reportedAquaplane = false;
                    }
                }

                SpeedKilometresPerHour? aquaSpeed = null;
                DistanceMetres? aquaDistance = null;

                // Threshold capping and the end-of-test aquaplane point apply only in any-wheel
                // mode or when exactly one wheel channel was processed.
                if (myset.AnyWheel || counter == 1)
                {
                    // If the overall peak passed the threshold magnitude, the aquaplane point is
                    // taken as the end-of-test speed and the distance travelled.
                    if (myset.SlipThreshold != 0 && maxSlip > Math.Abs(myset.SlipThreshold))
                    {
                        maxSlip = Math.Abs(myset.SlipThreshold);
                        aquaSpeed = GetEndSpeed();
                        aquaDistance = this.GetDistanceTravelled();
                    }
                    // A null wheel slip compares false here, so unset wheels stay null; the other
                    // wheels are capped at the threshold magnitude.
                    if (myset.SlipThreshold != 0 && flMaxSlip > Math.Abs(myset.SlipThreshold))
                        flMaxSlip = Math.Abs(myset.SlipThreshold);
                    if (myset.SlipThreshold != 0 && frMaxSlip > Math.Abs(myset.SlipThreshold))
                        frMaxSlip = Math.Abs(myset.SlipThreshold);
                    if (myset.SlipThreshold != 0 && rlMaxSlip > Math.Abs(myset.SlipThreshold))
                        rlMaxSlip = Math.Abs(myset.SlipThreshold);
                    if (myset.SlipThreshold != 0 && rrMaxSlip > Math.Abs(myset.SlipThreshold))
                        rrMaxSlip = Math.Abs(myset.SlipThreshold);
                }
                // Runs when no end-of-test point was chosen but a slip peak was found. In that
                // case speed and distance are read from the session record at the peak's time.
                if (aquaSpeed == null && (double)maxslipTime !=0)
                {//Get deceleration speed/ distance because slip threshold didnt trigger
                    // Looks up the session record at the peak-slip time, asking for Speed plus the
                    // Distance channel.
                    ChannelsRecord iuntestResultRecord = this.Session.GetRecordAt((double)maxslipTime, VBoxChannel.Speed, new List<string>() { ChannelNames.Distance });
                    
                    double? velocity = iuntestResultRecord.GetChannelValue(VBoxChannel.Speed, (PluginViewModelBase)Plugin);
                    double? aquaDist = iuntestResultRecord.GetChannelValue(ChannelNames.Distance, (PluginViewModelBase)Plugin);
                    if (velocity != null)
                        aquaSpeed = (SpeedKilometresPerHour)(velocity.Value);
                    if (aquaDist != null)
                    {
                        // Makes the distance relative to the start of the test. If either the
                        // record's distance or the start value is missing, aquaDistance stays
                        // null.
                        var startDist=this.GetValueAtStartOfTest(ChannelNames.Distance);
                        if(startDist!=null)
                            aquaDistance = (DistanceMetres)(aquaDist.Value-startDist.Value);
                    }
                }
                // A reported aquaplane overrides any point chosen above with the end-of-test speed
                // and the total distance travelled.
                if(reportedAquaplane)
                {
                    aquaplane = Properties.Resources.Aquaplaned_Yes;
                    aquaSpeed = GetEndSpeed();
                    aquaDistance = this.GetDistanceTravelled();
                }
                else
                {
                    aquaplane = Properties.Resources.Aquaplaned_No;
                }
                // Either value may still be null, for example when the peak-time record held no
                // speed or no peak was found.
                aquaplaneSpeed = aquaSpeed;
                aquaplaneDistance = aquaDistance;
            }
            
        }

        /// <summary>
        /// Serves the per-wheel slip keys from the stored fields and the pre-entry validation
        /// columns from validationTestResult; any other name goes to the base class.
        /// </summary>
        protected override object GetLateBindingPropertyValue(string property_name)
        {
            if (property_name == "FL_MaxSlip")
            {
                // The pattern match unwraps the nullable, so an unset wheel yields null rather
                // than zero.
                if (flMaxSlip is double value)
                    return (DataWithoutUnit)value;
                return null;
            }
            else if (property_name == "FR_MaxSlip")
            {
                if (frMaxSlip is double value)
                    return (DataWithoutUnit)value;
                return null;
            }
            else if (property_name == "RL_MaxSlip")
            {
                if (rlMaxSlip is double value)
                    return (DataWithoutUnit)value;
                return null;
            }
            else if (property_name == "RR_MaxSlip")
            {
                if (rrMaxSlip is double value)
                    return (DataWithoutUnit)value;
                return null;
            }
            else
            {
                // Each pre-entry tolerance condition with a channel gets a column named as in
                // OnValidateResult. The first condition whose name equals property_name is
                // answered here.
                if (((PluginViewModelBase)parent.Parent).MySetting.PreEntryToleranceConditions != null && validationTestResult !=null)
                {
                    foreach (PassCondition condition in ((PluginViewModelBase)parent.Parent).MySetting.PreEntryToleranceConditions)
                    {
                        if (condition.Channel != null)
                        {
                            string conditionDynamicColumnName = condition.ChannelToValidate.StandardChannel != VBoxChannel.None ?
                                            "ValidationStandard_" + condition.ChannelToValidate.StandardChannel.ToString()
                                            : "ValidationAdditional_" + condition.ChannelToValidate.ChannelName;
                            if (conditionDynamicColumnName == property_name)
                            {
                                // When the validation run has no start value, nothing is returned
                                // here. The loop continues, and if no other condition answers, the
                                // base class does.
                                double? entryValue = validationTestResult.GetValueAtStartOfTest(condition.ChannelToValidate.Channel);
                                if (entryValue != null)
                                {
                                    // get end and min value and check which is furthest away from the entry value
                                    double maxChannelValue = validationTestResult.GetValueAtEndOfTest(condition.ChannelToValidate.Channel).Value;
                                    double minChannelValue = validationTestResult.GetMinValueFromStartOfTest(condition.ChannelToValidate.Channel).Value.Item1;
                                    // Largest deviation from the entry value. For example, entry
                                    // 80, end 83 and minimum 78 give max(3, 2) = 3. The end
                                    // value's .Value throws if it is missing.
                                    double value = Math.Max(maxChannelValue - entryValue.Value, entryValue.Value - minChannelValue);
                                    // The deviation is converted to the condition channel's
                                    // default unit and returned as a string, not a number.
                                    return CommonFunctions.Instance.GetValueInDefaultUnit(value, condition.Channel).ToString();
                                }
                            }
                        }
                    }
                }

                return base.GetLateBindingPropertyValue(property_name);
            }
        }

        protected override void OnValidateResult()
        {
            base.OnValidateResult();

            // Only results of LongAquaplaneCondition add validation columns.
            if (this.IsFromCondition<LongAquaplaneCondition>())
            {
                ReadOnlyCollection<ValidationResult> validationErrors = null;
                // Null-conditional access leaves validationErrors null when there is no validation
                // run or condition result, which skips the loop.
                validationErrors = validationTestResult?.TestConditionResult?.ValidationErrors;
                
                if (validationErrors != null)
                {
                    foreach (var validationError in validationErrors)
                    {
                        // Dynamic columns.
                        var failedchannelNames = validationError.GetValidationFailedChannelNames();
                        if (failedchannelNames != null)
                        {
                            foreach (var failedchannelName in failedchannelNames)
                            {
                                // add extra validation columns to viewmodel if it exists in results
                                if (((PluginViewModelBase)parent.Parent).MySetting.PreEntryToleranceConditions != null)
                                {
                                    foreach (var c in ((PluginViewModelBase)parent.Parent).MySetting.PreEntryToleranceConditions)
                                    {
                                        if (c.Channel != null)
                                        {
                                            // A failed channel name may match either the standard
                                            // channel's enum name or the additional channel's
                                            // name.
                                            if (c.ChannelToValidate.StandardChannel.ToString() == failedchannelName || c.ChannelToValidate.ChannelName == failedchannelName)
                                            {
                                                // Builds the same column name that
                                                // GetLateBindingPropertyValue looks for, so the
                                                // added column can be filled with the deviation
                                                // value. A condition matched by several errors or
                                                // channels may request the same column more than
                                                // once.
                                                string channelName = c.ChannelToValidate.StandardChannel != VBoxChannel.None ?
                                                                    "ValidationStandard_" + c.ChannelToValidate.StandardChannel.ToString()
                                                                    : "ValidationAdditional_" + c.ChannelToValidate.ChannelName;
                                                AddFailedDynamicColumn(channelName);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
