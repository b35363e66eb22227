/*
 * Builds the dooring test's start, end and per-line trigger conditions from the settings. The
 * start condition watches the time-to-collision channel and, if both bounds are set, a target
 * longitudinal range window. The end condition watches the same time-to-collision channel. Named
 * line conditions are added for each configured information, warning, audio, haptic, handle and
 * door channel. Each property reads MySettings when it is read, so settings changes show up on the
 * next read. The other base-class conditions are left null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.DooringTest
{
    public class DooringCondition : TestConditionBase<DooringSettings, DooringSessionData>
    {
        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="DooringCondition"/> class.
        /// </summary>
        public DooringCondition(DooringSettings settings, SessionDataBase sessionData) : base(settings, sessionData)
        {
        }

        #endregion

        #region Condition Properties

        protected override Condition StartCondition
        {
            get
            {
                // All three channels must be bound. One missing channel makes the whole start
                // condition null rather than a partial one.
                if (MySettings.TimeToCollisionChannel?.Channel == null) { return null; }
                if (MySettings.TargetSpeedChannel?.Channel == null) { return null; }
                if (MySettings.TargetLongitudinalRangeChannel?.Channel == null) { return null; }

                var conditions = new Collection<IEvaluatesToBoolean>();

                // The range window is added only when both bounds compare as non-zero through
                // Maths.Compare. If either bound is zero, the start depends on time to collision
                // alone.
                if (Maths.Compare(MySettings.TargetLongRangeUpper, 0) != ValueIs.EqualTo && Maths.Compare(MySettings.TargetLongRangeLower, 0) != ValueIs.EqualTo)
                {
                    // Max and Min let the bounds be entered in either order. For example, upper 5
                    // and lower 20 still give range < 20 and range > 5, both strict.
                    conditions.Add(new TestCondition(MySettings.TargetLongitudinalRangeChannel?.Channel, TriggerCondition.LessThan, Math.Max(MySettings.TargetLongRangeUpper, MySettings.TargetLongRangeLower)));
                    conditions.Add(new TestCondition(MySettings.TargetLongitudinalRangeChannel?.Channel, TriggerCondition.GreaterThan, Math.Min(MySettings.TargetLongRangeUpper, MySettings.TargetLongRangeLower)));
                }

                // A negative StartAtTimeOffset selects ValueIncreasing. Anything else selects
                // ValueDecreasing, including 0, since Math.Sign(0) is 0.
                conditions.Add(new TestCondition(MySettings.TimeToCollisionChannel?.Channel, Math.Sign(MySettings.StartAtTimeOffset) == -1 ? TriggerCondition.ValueIncreasing : TriggerCondition.ValueDecreasing));
                // The same offset then serves as the ValueLessThanAndDecreasing threshold. For
                // example, an offset of 1.5 sets the threshold to 1.5.
                conditions.Add(new TestCondition(MySettings.TimeToCollisionChannel?.Channel, TriggerCondition.ValueLessThanAndDecreasing, MySettings.StartAtTimeOffset));

                return new AndCondition(conditions);
            }
        }

        protected override Condition EndCondition
        {
            get
            {
                // Only the time-to-collision channel is required here, so an end condition can
                // exist even when the start condition is null.
                if (MySettings.TimeToCollisionChannel?.Channel == null) { return null; }

                // The direction choice is the reverse of the start's. A negative EndAtTimeOffset
                // selects ValueDecreasing, while zero or positive selects ValueIncreasing. The
                // second test uses EndAtTimeOffset as its ValueLessThanAndDecreasing threshold.
                return new AndCondition(new Collection<IEvaluatesToBoolean>()
                {
                    new TestCondition(MySettings.TimeToCollisionChannel?.Channel, Math.Sign(MySettings.EndAtTimeOffset) == -1 ? TriggerCondition.ValueDecreasing : TriggerCondition.ValueIncreasing),
                    new TestCondition(MySettings.TimeToCollisionChannel?.Channel, TriggerCondition.ValueLessThanAndDecreasing, MySettings.EndAtTimeOffset),
                });
            }
        }

        protected override IEnumerable<PreDefinedLineCondition> PreDefinedLineConditions
        {
            // This is an iterator, so nothing is read until enumeration. Conditions come out in
            // this fixed order, one per non-null channel, except HandleChannel, which yields
            // three: its operate, latch and open bounds, in that order.
            get
            {
                if (MySettings.VisualInformationChannel != null)
                {
                    yield return Per(MySettings.VisualInformationChannel, MySettings.VisualInformationChannelLowerBound, "Condition_VisualInformation");
                }

                if (MySettings.VisualWarningChannel != null)
                {
                    yield return Per(MySettings.VisualWarningChannel, MySettings.VisualWarningChannelLowerBound, "Condition_VisualWarning");
                }

                if (MySettings.AudioChannel != null)
                {
                    yield return Per(MySettings.AudioChannel, MySettings.AudioLowerBound, "Condition_Audio");
                }

                if (MySettings.HapticChannel != null)
                {
                    yield return Per(MySettings.HapticChannel, MySettings.HapticLowerBound, "Condition_Haptic");
                }

                if (MySettings.HandleChannel != null)
                {
                    yield return Per(MySettings.HandleChannel, MySettings.HandleOperateLowerBound, "Condition_Handle_Toperate");
                }

                if (MySettings.HandleChannel != null)
                {
                    yield return Per(MySettings.HandleChannel, MySettings.HandleLatchLowerBound, "Condition_Handle_Tlatch");
                }

                if (MySettings.HandleChannel != null)
                {
                    yield return Per(MySettings.HandleChannel, MySettings.HandleOpenLowerBound, "Condition_Handle_Topen");
                }

                if (MySettings.DoorChannel != null)
                {
                    yield return Per(MySettings.DoorChannel, MySettings.DoorLowerBound, "Condition_Door");
                }
            }
        }

        /// <summary>
        /// These five conditions are null whatever the settings hold.
        /// </summary>
        protected override Condition ResetCondition => null;

        protected override Condition TestRegionSamplesValidationCondition => null;

        protected override Condition TestEndSampleValidationCondition => null;

        protected override Condition PreEndCondition => null;

        protected override Condition PreStartCondition => null;

        #endregion

        /// <summary>
        /// Uses only the channel's name, wrapped in a new MelmevoChannel with 0 as its second
        /// argument, and triggers ValueGreaterThanAndIncreasing at triggerValue. A null channelInfo
        /// throws NullReferenceException, so callers check for null first, as
        /// PreDefinedLineConditions does.
        /// </summary>
        internal static PreDefinedLineCondition Per(ChannelInfo channelInfo, double triggerValue, string conditionKey)
        {
            var condition = new TestCondition(new MelmevoChannel(channelInfo.ChannelName, 0), TriggerCondition.ValueGreaterThanAndIncreasing, triggerValue, true);
            return new PreDefinedLineCondition(conditionKey, condition, true);
        }
    }
}
