using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.R51Test
{
    /// <summary>
    /// The run of the R51 test: from the vehicle's reference point passing the line AA' (the
    /// start trigger, a channel or the start line gate, then the start line offset) until its rear
    /// passes BB', 20 m after AA', that is 20 m plus the reference length; the microphone line PP'
    /// lies half way between AA' and BB'. A run whose heading has not turned since the previous
    /// run (the service's heading reset channel) is reset.
    /// </summary>
    public class R51Condition : TestConditionBase<R51Settings, R51SessionData>
    {
        /// <summary>Metres from AA' to BB'.</summary>
        internal const double TestDistance = 20;

        public R51Condition(R51Settings settings, R51SessionData sessionData) : base(settings, sessionData)
        { }

        protected override Condition EndCondition => new OrCondition(new Collection<IEvaluatesToBoolean>
        {
            new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance), TriggerCondition.ValueGreaterThanAndIncreasing, TestDistance + MySessionData.ReferenceLength, true)
        });

        protected override Condition PreEndCondition => null;

        protected override Condition PreStartCondition => null;

        protected override Condition ResetCondition => new OrCondition(new Collection<IEvaluatesToBoolean>
        {
            new TestCondition(new MelmevoChannel(R51TestViewModel.HeadingResetChannelName, 0), TriggerCondition.Equal, 1, false)
        });

        protected override Condition StartCondition
        {
            get
            {
                if (MySettings.StartOn == null)
                {
                    return null;
                }

                IEvaluatesToBoolean trigger = null;
                if (MySettings.StartOn.IsChannel())
                {
                    trigger = new TestCondition(MySettings.StartOn.Channel.Channel, TriggerCondition.ValueCrossed, MySettings.StartOnVal, true);
                }
                else if (MySettings.StartOn.Gate != null)
                {
                    trigger = MySettings.StartOn.Gate.SplitCondition;
                }

                if (trigger == null)
                {
                    return null;
                }

                // A run only starts while the vehicle moves (velocity above 2; a level, as the
                // engine ANDs the conditions of one sample step).
                return new AndCondition(new Collection<IEvaluatesToBoolean>
                {
                    new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.GreaterThan, 2, true),
                    trigger
                });
            }
        }

        protected override Condition TestEndSampleValidationCondition => null;

        protected override Condition TestRegionSamplesValidationCondition
        {
            get
            {
                if (MySettings.WindSpeed == null || MySettings.WindSpeed.IsEmpty)
                {
                    return null;
                }

                return new OrCondition(new Collection<IEvaluatesToBoolean>
                {
                    new TestCondition(MySettings.WindSpeed.Channel, TriggerCondition.ValueGreaterThanAndIncreasing, MySettings.MaxWindSpeed, true)
                });
            }
        }

        /// <summary>The microphone line PP', 10 m after AA'.</summary>
        protected override IEnumerable<PreDefinedLineCondition> PreDefinedLineConditions
        {
            get
            {
                yield return new PreDefinedLineCondition(R51TestViewModel.LineAtMicrophoneKey,
                    new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance), TestDistance / 2, false, true) { SourceDescription = R51TestViewModel.LineAtMicrophoneKey }, true);
            }
        }

        /// <summary>From the start trigger to the reference point at AA': the start line offset less the distance from the antenna back to the reference point (ReferencePointOffset is negative towards the front).</summary>
        protected override double DistanceFromStartConditionToStartOfTest => MySettings.StartLineOffset + MySessionData.ReferencePointOffset;
    }
}
