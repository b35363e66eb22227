/*
 * Builds the start, end and reset trigger conditions that the test-condition base class evaluates
 * for an R138 run. Subclass constructors set the start offset, the end offset and the direction
 * comparison. Every condition getter reads them and builds new condition objects on each access.
 * The start trigger comes from the StartOn setting: a falling digital input, a channel crossing a
 * threshold, or gate split lines. The getter ANDs it with a minimum distance and the direction
 * check. The end fires at a fixed distance plus the end offset, and the reset fires on a rising
 * heading change.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.R138Test
{
    public abstract class R138ConditionBase : TestConditionBase<R138Settings, R138SessionData>
    {
        /// <summary>
        /// The end condition fires when Distance reaches this plus VehicleEndOffset. For example,
        /// an end offset of 1.5 gives 21.5.
        /// </summary>
        internal const double TestDistance = 20d;
        /// <summary>
        /// Assigned only by the derived constructors. Together with VehicleEndOffset and
        /// VehicleDirection, it picks the vehicle end used at the start and end of the test.
        /// </summary>
        protected double VehicleStartOffset;
        protected double VehicleEndOffset;
        /// <summary>
        /// Compared against DirectionOfMotion with the value 2 in both the start and end
        /// conditions. Forwards uses LessThan and backwards uses GreaterThanOrEqual, so exactly one
        /// of them accepts any given value.
        /// </summary>
        protected TriggerCondition VehicleDirection;

        protected R138ConditionBase(R138Settings settings, R138SessionData sessionData)
            : base(settings, sessionData)
        {
        }

        /// <summary>
        /// These public wrappers expose the protected overrides, so each read builds a fresh
        /// condition tree.
        /// </summary>
        public Condition StartConditions => StartCondition;

        public Condition EndConditions => EndCondition;

        public Condition ResetConditions => ResetCondition;

        protected override Condition StartCondition
        {
            get
            {
                if (this.MySettings.StartOn == null)
                {
                    return null;
                }

                Collection<IEvaluatesToBoolean> singles = null;
                if (this.MySettings.StartOn.IsChannel())
                {
                    // The digital-input start needs the input state to decrease and InternalA2D_0
                    // to equal 0. Both stay separate entries, so the final AND requires both.
                    if (MySettings.StartOn.Channel.StandardChannel == VBoxChannel.Shx1DigitalInputState)
                    {
                        singles = new Collection<IEvaluatesToBoolean>
                                  {
                                      new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Shx1DigitalInputState), TriggerCondition.ValueDecreasing, true),
                                      new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.InternalA2D_0), TriggerCondition.Equal, 0, true)
                                  };
                    }
                    else
                    {
                        // A threshold crossing in either direction starts the test. For example,
                        // with StartOnVal 50, the channel may rise above 50 or fall below 50.
                        var c = new Collection<IEvaluatesToBoolean>
                                {
                                    new TestCondition(MySettings.StartOn.Channel.Channel, TriggerCondition.ValueGreaterThanAndIncreasing, MySettings.StartOnVal, true),
                                    new TestCondition(MySettings.StartOn.Channel.Channel, TriggerCondition.ValueLessThanAndDecreasing, MySettings.StartOnVal, true)
                                };

                        // Wrapping the two crossings in one OrCondition makes them a single term
                        // of the AND built at the end.
                        singles = new Collection<IEvaluatesToBoolean>
                                  {
                                      new OrCondition(c)
                                  };
                    }
                }
                else if (this.MySettings.StartOn.Gate != null)
                {
                    var c = new Collection<IEvaluatesToBoolean> { this.MySettings.StartOn.Gate.SplitCondition };
                    // The second gate joins the OR only when it is set and not empty.
                    if (this.MySettings.StartOn2 != null && !this.MySettings.StartOn2.IsEmpty)
                    {
                        c.Add(this.MySettings.StartOn2.SplitCondition);
                    }

                    singles = new Collection<IEvaluatesToBoolean> { new OrCondition(c) };
                }

                // The guards are added only when a trigger exists. They require Distance above 2
                // and the travel direction to match this subclass.
                if (singles != null && singles.Any())
                {
                    singles.Add(new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance), TriggerCondition.GreaterThan, 2, true));
                    singles.Add(new TestCondition(new MelmevoChannel("DirectionOfMotion", 0), this.VehicleDirection, 2, true));
                }

                return new AndCondition(singles);
            }
        }

        protected override Condition EndCondition
        {
            get
            {
                var c1 = new Collection<IEvaluatesToBoolean>
                         {
                             new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance), TriggerCondition.GreaterThanOrEqual, TestDistance + VehicleEndOffset, true)
                         };

                c1.Add(new TestCondition(new MelmevoChannel("DirectionOfMotion", 0), VehicleDirection, 2, true));

                // The end condition is a single AND term wrapped in an OR. Both the distance and
                // the direction must hold in the same sample.
                return new OrCondition(new Collection<IEvaluatesToBoolean> { new AndCondition(c1) });
            }
        }

        /// <summary>
        /// Resets when the HeadingChange channel, in degrees, is above 0.1 and still increasing.
        /// </summary>
        protected override Condition ResetCondition => new OrCondition(new Collection<IEvaluatesToBoolean>
                                                                       {
                                                                           new TestCondition(new MelmevoChannel("HeadingChange", 0, "degrees"), TriggerCondition.ValueGreaterThanAndIncreasing, 0.1, true)
                                                                       });

        protected override Condition TestRegionSamplesValidationCondition => null;

        protected override Condition PreStartCondition => null;

        protected override Condition PreEndCondition => null;

        protected override Condition TestEndSampleValidationCondition => null;

        /// <summary>
        /// The start line offset is measured from the leading vehicle end. For example,
        /// StartLineOffset 10 with a front offset of 2 gives 8 going forwards, and a rear offset of
        /// 3 gives 7 going backwards.
        /// </summary>
        protected override double DistanceFromStartConditionToStartOfTest => MySettings.StartLineOffset - VehicleStartOffset;
    }
}
