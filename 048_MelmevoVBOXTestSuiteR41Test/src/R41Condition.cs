/*
 * Builds the trigger conditions for an R41 run from its settings and session data. A start needs a
 * gate or channel condition combined with a speed check. The run ends once distance passes the
 * test length plus the vehicle offsets. A reset fires on centre-line deviation or a heading reset
 * channel, and samples in the test region are excluded when wind speed is too high. Each property
 * getter builds new condition objects on every read, combining TestCondition instances through
 * OrCondition and AndCondition.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.R41Test
{
    public class R41Condition : TestConditionBase<R41Settings, R41SessionData>
    {
        #region Fields

        /// <summary>
        /// Length of the measured section on the Distance channel; EndCondition adds both session
        /// offsets to it.
        /// </summary>
        internal const double TestDistance = 20;

        #endregion Fields

        #region Constructors

        public R41Condition(R41Settings settings, R41SessionData sessionData) : base(settings, sessionData)
        { }

        #endregion Constructors

        #region Properties

        protected override Condition EndCondition
        {
            get
            {
                // Example: with RearOffset 1.5 and FrontOffset 2.5, the run ends once Distance is
                // above 24 and still rising.
                double offset = TestDistance + MySessionData.RearOffset + MySessionData.FrontOffset;
                var listOfConditions = new Collection<IEvaluatesToBoolean>
                                           {
                                               new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance), TriggerCondition.ValueGreaterThanAndIncreasing, offset, true)
                                           };

                return new OrCondition(listOfConditions);
            }
        }

        protected override Condition PreEndCondition => null;
        protected override Condition PreStartCondition => null;

        protected override Condition ResetCondition
        {
            get
            {

                // Any one of three triggers resets the run: the centre-line deviation channel
                // rising above 1, the same channel falling below -1, or the channel named
                // HeadingResetChannel equal to 1.
                var listOfConditions = new Collection<IEvaluatesToBoolean>
                                           {
                                               new TestCondition(settings.CentreLineDeviationChannel, TriggerCondition.ValueGreaterThanAndIncreasing, 1, true),
                                               new TestCondition(settings.CentreLineDeviationChannel, TriggerCondition.ValueLessThanAndDecreasing, -1, true),
                                               new TestCondition(new MelmevoChannel("HeadingResetChannel", 0), TriggerCondition.Equal, 1, false)
                                           };
                return new OrCondition(listOfConditions);
            }
        }

        protected override Condition StartCondition
        {
            get
            {
                // Without a StartOn source no start condition exists, so null is returned.
                if (MySettings.StartOn == null)
                {
                    return null;
                }
                Condition andCondition = null;
                if (MySettings.StartOn.IsChannel())
                {
                    // A microphone-trigger source also starts on any nonzero engine RPM, so either
                    // signal alone satisfies the inner OR.
                    if ((ulong)MySettings.StartOn.Channel.StandardChannel2 == (ulong)VBoxChannel2.MicrophoneTrigger)
                    {
                        andCondition = new OrCondition(new Collection<IEvaluatesToBoolean>
                                                           {
                                                               new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel2.MicrophoneTrigger), TriggerCondition.True, true),
                                                               new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel2.EngineRpm), TriggerCondition.NotEqual, 0, true)

                                                           });
                    }
                    else
                    {
                        // Any other channel starts when its value is outside tolerance of
                        // StartOnVal or equal to it.
                        andCondition = new OrCondition(new Collection<IEvaluatesToBoolean>
                                                           {
                                                               new TestCondition(MySettings.StartOn.Channel.Channel, TriggerCondition.OutsideTolerance, MySettings.StartOnVal, true),
                                                               new TestCondition(MySettings.StartOn.Channel.Channel, TriggerCondition.Equal, MySettings.StartOnVal, true)
                                                           });
                    }
                }
                else if (MySettings.StartOn.Gate != null)
                {
                    var listOfGateOn = new Collection<IEvaluatesToBoolean> { MySettings.StartOn.Gate.SplitCondition };
                    // StartOn2 is an optional second gate, and it joins the OR only when it is set
                    // and not empty.
                    if (MySettings.StartOn2 != null && !MySettings.StartOn2.IsEmpty)
                    {
                        listOfGateOn.Add(MySettings.StartOn2.SplitCondition);
                    }
                    andCondition = new OrCondition(listOfGateOn);
                }

                // A start also requires Speed above 2. A StartOn that is neither a channel nor has
                // a gate leaves andCondition null, which gives no start condition.
                if (andCondition != null)
                {
                    return new AndCondition(new Collection<IEvaluatesToBoolean>
                                                    {
                                                        new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.GreaterThan, 2, true),
                                                        andCondition
                                                    });
                }
                return null;
            }
        }

        protected override Condition TestEndSampleValidationCondition => null;

        protected override Condition TestRegionSamplesValidationCondition
        {
            get
            {
                var listOfExclusionConditions = new Collection<IEvaluatesToBoolean>();
                // The wind-speed exclusion applies only when a wind channel is configured; samples
                // where wind speed rises above MaxWindSpeed match the condition.
                if (MySettings.WindSpeed != null && !MySettings.WindSpeed.IsEmpty)
                {
                    double maxWindSpeed = MySettings.MaxWindSpeed;
                    listOfExclusionConditions.Add(
                        new TestCondition(MySettings.WindSpeed.Channel, TriggerCondition.ValueGreaterThanAndIncreasing, maxWindSpeed, true));
                }
                // With no exclusions configured, the property returns null instead of an empty
                // OrCondition.
                if (listOfExclusionConditions.Any())
                {
                    return new OrCondition(listOfExclusionConditions);
                }
                return null;
            }
        }

        protected override IEnumerable<PreDefinedLineCondition> PreDefinedLineConditions
        {
            get
            {
                // Defines a single line named LineAtMicrophone, built on the Distance channel with
                // the value 10.
                yield return new PreDefinedLineCondition("LineAtMicrophone",
                    new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance), 10,
                        false, true), true);
            }
        }

        /// <summary>
        /// Example: a StartLineOffset of 5 and a FrontOffset of 2.5 give 2.5 between the start
        /// trigger and the start of the test.
        /// </summary>
        protected override double DistanceFromStartConditionToStartOfTest => MySettings.StartLineOffset - MySessionData.FrontOffset;

        #endregion Properties
    }
}
