/*
 * Builds the per-run Euro NCAP result columns from line results that arrive while a run is
 * processed. RecievedFCWSignal records a snapshot only on the first warning. TAEBStartReached
 * fills the Temp fields, and TAEBEndReached promotes them to the final fields, so an AEB window
 * counts only once its end is reached. OnResultRecieved then adds the minimum range, the speed
 * variation and channel-availability flags, and OnValidateResult flags columns that break fixed
 * limits. GetLateBindingPropertyValue maps each column key to one of these fields, and returns a
 * not-applicable text where a configured channel is missing.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System;

namespace Melmevo.VBOXTestSuite.EuroNCAPTest
{
    public abstract class EuroNCAPTestResultBase : TestRunResultBase
    {

        #region Fields
        /// <summary>
        /// Column keys shared by the validation and late-binding lookups; a key must match in both
        /// places for a failed column to point at the value shown.
        /// </summary>
        internal const string FCWStartTimeColumnKey = "FCWStartTime";
        internal const string R_FCWColumnKey = "T_FCWRange";
        internal const string T_AEBColumnKey = "T_AEBTime";
        internal const string R_AEBColumnKey = "T_AEBRange";
        internal const string T_IMPColumnKey = "T_IMP";
        internal const string R_MINColumnKey = "R_MIN";
        internal const string LatDevColumnKey = "LatDev";
        internal const string Y_MAXMINColumnKey = "Y_MAXMIN";
        internal const string SV_MAXMINColumnKey = "SV_MAXMIN";
        internal const string V_IMPColumnKey = "V_IMP";
        internal const string V_RELIMPColumnKey = "V_RELIMP";
        internal const string VUTSpeedVar = "VUT_Speed_Var";
        internal const double AEB_StartingAccel = -0.3;
        internal const double AEB_EndingAccel = -1;
        private DistanceMetres? aebRange;
        /// <summary>
        /// Fields ending in Temp hold values captured at the latest AEB start; they replace the
        /// final fields only in TAEBEndReached, and stay pending if no end arrives.
        /// </summary>
        private DistanceMetres? aebRangeTemp;
        private DistanceMetres? rangeMin;
        private DistanceMetres? latDevMaxMin;
        private DistanceMetres? latDevMaxMinTemp;
        private TimeAlwaysInSeconds? impTime;
        private SpeedKilometresPerHour? impvel;
        private SpeedKilometresPerHour? imprvel; 
        private EuroNCAPLineResultBase aebStartLine;
        private EuroNCAPLineResultBase aebStartLineTemp;
        private TimeAlwaysInSeconds? fcwStartTime;
        private DistanceMetres? fcwRange;
        private DataWithoutUnit? yawRateMaxMin;
        private DataWithoutUnit? yawRateMaxMinTemp;
        private DataWithoutUnit? stwhVelMaxMin;
        private DataWithoutUnit? stwhVelMaxMinTemp;
        private SpeedKilometresPerHour? speedVarTemp;
        private SpeedKilometresPerHour? speedVar;
        /// <summary>
        /// Set in OnResultRecieved when the configured channel is blank or absent from the session;
        /// they make the matching column show a not-applicable text instead of a number.
        /// </summary>
        private bool latDevColumnNotAvailable;
        private bool yawRateColumnNotAvailable;
        private bool steeringWheelColumnNotAvailable;
        private EuroNCAPLineResultBase fcwlineResult;
        private SpeedKilometresPerHour? startSpeed;
        #endregion Fields

        #region Property

        [ResultColumn(1, TestResultColumnContent.StartSpeed, null, false)]
        [LocalizableDescription("StartSpeed", typeof(PluginBase.Properties.Resources))]
        public SpeedKilometresPerHour? StartSpeed
        {
            get
            {
                return startSpeed;
            }
            set
            {
                // Comparing as nullable doubles treats two nulls as equal, so a change event fires
                // only when the speed really changes or moves to or from null.
                if ((double?)startSpeed != (double?)value)
                {
                    startSpeed = value;
                    OnPropertyChanged(nameof(StartSpeed));
                }                
            }
        }

        internal EuroNCAPLineResultBase AebStartLine
        {
            get
            {
                return aebStartLine;
            }
        }

        /// <summary>
        /// Derived tests override this to give a target speed; when it is null, speed variation is
        /// measured against StartSpeed instead.
        /// </summary>
        protected virtual SpeedKilometresPerHour? VUTVehicleConstantSpeed
        {
            get
            {
                return null;
            }
        }

        internal bool AEBStarted
        {
            get
            {
                // True from a TAEBStartReached call until the next TAEBEndReached clears the
                // pending start line.
                return aebStartLineTemp != null;
            }
        }

        #endregion Property

        #region Methods

        /// <summary>
        /// This method is called when test result is recieved. 
        /// </summary>
        protected override void OnResultRecieved(ITestSetup setup, ITestResult result)
        {
            base.OnResultRecieved(setup, result);
            (double Min, double Max)? MinMax;
            // When a warning line was recorded, speed variation is recomputed from it here, and
            // this replaces any value committed at AEB end.
            if (fcwlineResult != null)
            {
                MinMax = fcwlineResult.GetMinMaxValueFromStartOfTest(VBoxChannel.Speed);
                if (MinMax.HasValue)
                {
                    if (VUTVehicleConstantSpeed != null)
                    {
                        // Worst deviation from the constant speed in either direction, for example
                        // target 50 with min 49.2 and max 50.5 gives max(0.8, 0.5) = 0.8.
                        speedVar = (SpeedKilometresPerHour)Math.Max(Math.Abs((double)VUTVehicleConstantSpeed.Value - MinMax.Value.Min), Math.Abs((double)VUTVehicleConstantSpeed.Value - MinMax.Value.Max));
                    }
                    else
                    {
                        // Without a constant speed this is signed: StartSpeed 40 with a maximum of
                        // 41.5 gives -1.5. It stays null if StartSpeed is null.
                        speedVar = (SpeedKilometresPerHour?)((double?)StartSpeed - MinMax.Value.Max);
                    }
                }
            }
            // The explicit casts throw if the grandparent is not a PluginViewModelBase or its
            // setting is not an EuroNCAPSettingsBase.
            EuroNCAPSettingsBase settings = (EuroNCAPSettingsBase)((PluginViewModelBase)parent.Parent).MySetting;
            (double Min, double Max)? channelValue;
            // Only the Min part of the tuple is used; a negative minimum range later fails R_MIN.
            channelValue = this.GetMinValueFromStartOfTest(nameof(EuroNCAPChannels.SourceTargetRange));
            if (channelValue.HasValue)
            {
                rangeMin = (DistanceMetres)channelValue.Value.Min;
            }
            // Availability only needs a channel name and its presence in the session; a channel
            // that is present but has no data still counts as available.
            latDevColumnNotAvailable = string.IsNullOrEmpty(settings.LateralDeviationChannel) || !Session.HasChannel(settings.LateralDeviationChannel, Plugin);
            yawRateColumnNotAvailable = settings.YawRateChannel == null ||
                string.IsNullOrEmpty(settings.YawRateChannel.Name) ||
                !Session.HasChannel(settings.YawRateChannel.Name, Plugin);
            steeringWheelColumnNotAvailable = settings.SteeringVelocityChannel == null ||
                settings.SteeringVelocityChannel.IsEmpty ||
                !Session.HasChannel(settings.SteeringVelocityChannel.ChannelName, Plugin);
        }

        internal virtual void RecievedFCWSignal(EuroNCAPLineResultBase lineResult)
        {
            // Only the first warning in a run is recorded; later calls do nothing.
            if (fcwStartTime == null)
            {
                EuroNCAPSettingsBase settings = (EuroNCAPSettingsBase)((PluginViewModelBase)parent.Parent).MySetting;
                fcwStartTime = (TimeAlwaysInSeconds)lineResult.TestConditionLineResult.TestTime;
                fcwRange = (DistanceMetres)lineResult.GetChannelValue(nameof(EuroNCAPChannels.SourceTargetRange)).Value;
                (double Min, double Max)? channelValue;
                if (settings.YawRateChannel != null && !string.IsNullOrEmpty(settings.YawRateChannel.Name))
                {
                    channelValue = lineResult.GetMinMaxValueFromStartOfTest(settings.YawRateChannel.Name);
                    if (channelValue.HasValue)
                    {
                        double max = channelValue.Value.Max;
                        double min = channelValue.Value.Min;
                        // Keeps the signed value with the larger magnitude, for example min -2.3
                        // and max 1.1 gives -2.3; on a tie the max is kept.
                        if (Math.Abs(min) > Math.Abs(max))
                        {
                            yawRateMaxMin = (DataWithoutUnit)min;
                        }
                        else
                        {
                            yawRateMaxMin = (DataWithoutUnit)max;
                        }
                    }
                }
                if (settings.SteeringVelocityChannel != null && !settings.SteeringVelocityChannel.IsEmpty)
                {
                    channelValue = lineResult.GetMinMaxValueFromStartOfTest(settings.SteeringVelocityChannel.ChannelName);
                    if (channelValue.HasValue)
                    {
                        double min = channelValue.Value.Min;
                        double max = channelValue.Value.Max;
                        if (Math.Abs(min) > Math.Abs(max))
                        {
                            stwhVelMaxMin = (DataWithoutUnit)min;
                        }
                        else
                        {
                            stwhVelMaxMin = (DataWithoutUnit)max;
                        }
                    }
                }
                // A blank lateral-deviation setting skips the lookup and leaves latDevMaxMin
                // unchanged.
                channelValue = string.IsNullOrEmpty(settings.LateralDeviationChannel) ? null : lineResult.GetMinMaxValueFromStartOfTest(settings.LateralDeviationChannel);
                if (channelValue.HasValue)
                {
                    double max = channelValue.Value.Max;
                    double min = channelValue.Value.Min;
                    if (Math.Abs(min) > Math.Abs(max))
                    {
                        latDevMaxMin = (DistanceMetres)min;
                    }
                    else
                    {
                        latDevMaxMin = (DistanceMetres)max;
                    }
                }
                // Stored so OnResultRecieved can recompute speed variation from this line.
                fcwlineResult = lineResult;
            }
        }

        internal void RecievedCollisionPoint(EuroNCAPLineResultBase lineResult)
        {
            // Each call overwrites the impact values, so the last collision point reported wins.
            impTime = (TimeAlwaysInSeconds)lineResult.TestConditionLineResult.TestTime;
            impvel = lineResult.TestConditionLineResult.SpeedKmh;
            // Relative impact speed is the vehicle speed minus the TargetSpd channel, for example
            // 30 km/h against a target at 20 gives 10.
            imprvel = (SpeedKilometresPerHour)((double)lineResult.TestConditionLineResult.SpeedKmh
                - lineResult.GetChannelValue("TargetSpd").Value);

        }

        /// <summary>
        /// A repeated start before an end overwrites the pending values, so the latest start is the
        /// one committed.
        /// </summary>
        protected internal virtual void TAEBStartReached(EuroNCAPLineResultBase lineResult)
        {
            // Holding the line here makes AEBStarted true until TAEBEndReached runs.
            aebStartLineTemp = lineResult;
            aebRangeTemp = (DistanceMetres)lineResult.GetChannelValue(nameof(EuroNCAPChannels.SourceTargetRange)).Value;
            (double Min, double Max)? channelValue;
            EuroNCAPSettingsBase settings = (EuroNCAPSettingsBase)((PluginViewModelBase)parent.Parent).MySetting;
            if (settings.YawRateChannel != null && !string.IsNullOrEmpty(settings.YawRateChannel.Name))
            {
                channelValue = lineResult.GetMinMaxValueFromStartOfTest(settings.YawRateChannel.Name);
                if (channelValue.HasValue)
                {
                    double max = channelValue.Value.Max;
                    double min = channelValue.Value.Min;
                    if (Math.Abs(min) > Math.Abs(max))
                    {
                        yawRateMaxMinTemp = (DataWithoutUnit)min;
                    }
                    else
                    {
                        yawRateMaxMinTemp = (DataWithoutUnit)max;
                    }
                }
            }
            if (settings.SteeringVelocityChannel != null && !settings.SteeringVelocityChannel.IsEmpty)
            {
                channelValue = lineResult.GetMinMaxValueFromStartOfTest(settings.SteeringVelocityChannel.ChannelName);
                if (channelValue.HasValue)
                {
                    double max = channelValue.Value.Max;
                    double min = channelValue.Value.Min;
                    // Here a tie in magnitude keeps the min, while the other branches keep the
                    // max.
                    if (Math.Abs(max) > Math.Abs(min))
                    {
                        stwhVelMaxMinTemp = (DataWithoutUnit)max;
                    }
                    else
                    {
                        stwhVelMaxMinTemp = (DataWithoutUnit)min;
                    }
                }
            }
            channelValue = string.IsNullOrEmpty(settings.LateralDeviationChannel) ? null : lineResult.GetMinMaxValueFromStartOfTest(settings.LateralDeviationChannel);
            if (channelValue.HasValue)
            {
                double max = channelValue.Value.Max;
                double min = channelValue.Value.Min;
                if (Math.Abs(min) > Math.Abs(max))
                {
                    latDevMaxMinTemp = (DistanceMetres)min;
                }
                else
                {
                    latDevMaxMinTemp = (DistanceMetres)max;
                }
            }
            (double Min, double Max)? MinMax = lineResult.GetMinMaxValueFromStartOfTest(VBoxChannel.Speed);
            if (MinMax.HasValue)
            {
                if (VUTVehicleConstantSpeed.HasValue)
                {
                    speedVarTemp = (SpeedKilometresPerHour)Math.Max(Math.Abs((double)VUTVehicleConstantSpeed.Value - MinMax.Value.Min), Math.Abs((double)VUTVehicleConstantSpeed.Value - MinMax.Value.Max));
                }
                else
                {
                    speedVarTemp = (SpeedKilometresPerHour?)((double?)StartSpeed - MinMax.Value.Max);
                }
            }
        }

        protected internal virtual void TAEBEndReached(EuroNCAPLineResultBase lineResult)
        {
            // Each pending value is promoted and then cleared, so a later start begins fresh.
            // Pending nulls also overwrite the final fields, including values first set by the
            // warning snapshot.
            aebStartLine = aebStartLineTemp;
            aebStartLineTemp = null;
            aebRange = aebRangeTemp;
            aebRangeTemp = null;
            yawRateMaxMin = yawRateMaxMinTemp;
            yawRateMaxMinTemp = null;
            stwhVelMaxMin = stwhVelMaxMinTemp;
            stwhVelMaxMinTemp = null;
            latDevMaxMin = latDevMaxMinTemp;
            latDevMaxMinTemp = null;
            speedVar = speedVarTemp;
            speedVarTemp = null;
        }

        #region Validation

        protected override void OnValidateResult()
        {
            base.OnValidateResult();
            // Limits applied: the minimum range must not be negative, lateral deviation within 0.1
            // m, yaw rate within 1, steering velocity within 15 and speed variation within 1 km/h,
            // all by magnitude.
            if (rangeMin.HasValue && (double)rangeMin.Value < 0)
            {
                AddFailedDynamicColumn(R_MINColumnKey);
            }
            if (latDevMaxMin.HasValue && Math.Abs((double)latDevMaxMin.Value) > 0.1)
            {
                AddFailedDynamicColumn(LatDevColumnKey);
            }
            if (yawRateMaxMin.HasValue && Math.Abs((double)yawRateMaxMin.Value) > 1)
            {
                AddFailedDynamicColumn(Y_MAXMINColumnKey);
            }
            if (stwhVelMaxMin.HasValue && Math.Abs((double)stwhVelMaxMin.Value) > 15)
            {
                AddFailedDynamicColumn(SV_MAXMINColumnKey);
            }
            // Uses the magnitude, so a signed variation of -1.5 fails and exactly 1 passes.
            if (speedVar.HasValue && Math.Abs((double)speedVar.Value) > 1)
            {
                AddFailedDynamicColumn(VUTSpeedVar);
            }
            // A lifted comparison with null is false, so a missing AEB or warning range never
            // fails the column.
            if ((double?)aebRange < 0)
            {
                AddFailedDynamicColumn(R_AEBColumnKey);
            }
            if ((double?)fcwRange < 0)
            {
                AddFailedDynamicColumn(R_FCWColumnKey);
            }
        }

        #endregion Validation

        protected override object GetLateBindingPropertyValue(string property_name)
        {
            switch (property_name)
            {
                case FCWStartTimeColumnKey:
                    {
                        return fcwStartTime;
                    }
                case R_FCWColumnKey:
                    {
                        return fcwRange;
                    }
                case T_AEBColumnKey:
                    {
                        // The AEB time comes from the committed start line, so it is null until an
                        // AEB window has ended.
                        return aebStartLine == null ? (TimeAlwaysInSeconds?)null : (TimeAlwaysInSeconds)aebStartLine.TestConditionLineResult.TestTime;
                    }
                case R_AEBColumnKey:
                    {
                        return aebRange;
                    }
                case T_IMPColumnKey:
                    {
                        return impTime;
                    }
                case R_MINColumnKey:
                    {
                        return rangeMin;
                    }
                case Y_MAXMINColumnKey:
                    {
                        // The not-applicable text is returned as a string in place of the numeric
                        // value.
                        if (yawRateColumnNotAvailable)
                        {
                            return PluginBase.Properties.Resources.NotApplicableColumnValue;
                        }
                        return yawRateMaxMin;
                    }
                case SV_MAXMINColumnKey:
                    {
                        if (steeringWheelColumnNotAvailable)
                        {
                            return PluginBase.Properties.Resources.NotApplicableColumnValue;
                        }
                        return stwhVelMaxMin;
                    }
                case V_IMPColumnKey:
                    {
                        return impvel;
                    }
                case V_RELIMPColumnKey:
                    {
                        return imprvel;
                    }
                case LatDevColumnKey:
                    {
                        if (latDevColumnNotAvailable)
                        {
                            return PluginBase.Properties.Resources.NotApplicableColumnValue;
                        }
                        return latDevMaxMin;
                    }
                case VUTSpeedVar:
                    {
                        return speedVar;
                    }
                default:
                    {
                        // Keys not handled here, such as StartSpeed, fall back to the base lookup.
                        return base.GetLateBindingPropertyValue(property_name);
                    }
            }
        }

        #endregion Methods
    }
}
