/*
 * Builds the trigger logic for the R78 brake test from R78BrakeTestSettings. A run starts when
 * speed is at or above MinimumTriggerSpeed and a configured brake-activation channel fires. The
 * reset condition checks speed again, but only with the first brake channel. Two timer lines are
 * registered under the keys declared here. The corrected-distance start speed comes from settings
 * unless auto correction is on. Each getter builds a new condition tree on every read, so a
 * settings change takes effect the next time the base class asks for a condition.
 */
namespace Melmevo.VBOXTestSuite.BrakeTest.R78
{
    using System.Collections.Generic;

    using Melmevo.DataSource;
    using Melmevo.Maths.Win.Converters;
    using Melmevo.TestConditions;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

    /// <summary>
    /// Defines the <see cref="R78BrakeTestCondition" />.
    /// </summary>
    public class R78BrakeTestCondition : BrakeTestConditionBase<R78BrakeTestSettings, R78BrakeTestSessionData>
    {
        /// <summary>
        /// These keys name the two predefined line conditions below. They are internal so other
        /// code in the assembly can match those lines by the same strings.
        /// </summary>
        internal const string LineAtPoint5SecondsKey = "LineAtPoint5Seconds";
        internal const string LineAtOneSecondsKey = "LineAt1Seconds";

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="R78BrakeTestCondition"/> class.
        /// </summary>
        /// <param name="settings">The settings<see cref="R78BrakeTestSettings"/>.</param>
        /// <param name="sessionData">The sessionData<see cref="R78BrakeTestSessionData"/>.</param>
        public R78BrakeTestCondition(R78BrakeTestSettings settings, R78BrakeTestSessionData sessionData) : base(settings, sessionData)
        {

        }

        #endregion

        /// <summary>
        /// R78 defines no pre-start stage, so the base class receives null here.
        /// </summary>
        protected override Condition PreStartCondition => null;

        /// <summary>
        /// The start tree is AND(speed &gt;= MinimumTriggerSpeed, OR(brake groups)). If the start
        /// channel is the standard brake trigger, the brake group is met when the trigger is true
        /// or when Shx1DigitalInputState is 0 or less. Any other start channel must rise past
        /// startOnMinVal.
        /// </summary>
        protected override Condition StartCondition
        {
            get
            {
                //Min Speed Condition
                var minSpeedCondition = new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>()
                                                        { new TestCondition(new MelmevoChannel (string.Empty, 0.0d, VBoxChannel.Speed),TriggerCondition.GreaterThanOrEqual,base.MySettings.MinimumTriggerSpeed, true)
                });

                // The speed group is the first child, so the brake group appended later is
                // combined with it by AND.
                var startCondtition = new AndCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>() { minSpeedCondition });
                //Brake Channel condition
                var brakeActivatedCondition = new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>());
                // If no start channel is set, nothing is added here. The brake group then holds
                // only the optional second channel, or nothing at all.
                if (this.MySettings.StartOnChannelToUse != null)
                {
                    OrCondition c;
                    if (this.MySettings.StartOnChannelToUse.StandardChannel == VBoxChannel.BrakeTrigger)
                    {
                        c = new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>()
                        {
                            new TestCondition( new MelmevoChannel(string.Empty,0,VBoxChannel.BrakeTrigger),TriggerCondition.True, true),
                            new TestCondition( new MelmevoChannel(string.Empty,0,VBoxChannel.Shx1DigitalInputState ),TriggerCondition.LessThanOrEqual, 0d, true)
                        });

                    }
                    else
                    {
                        c = new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>()
                        { new TestCondition( MySettings.StartOnChannelToUse.Channel,TriggerCondition.ValueGreaterThanAndIncreasing, MySettings.startOnMinVal,true)});
                    }

                    brakeActivatedCondition.TestConditions.Add(c);
                }

                // The second channel is used only when it is enabled, set and not empty. It
                // becomes another OR branch, so either channel rising past its own threshold
                // (startOnMinVal or startOnMinVal2) starts the run.
                if (MySettings.HasSecondStartCondition && MySettings.StartOn2ChannelToUse != null && !MySettings.StartOn2ChannelToUse.IsEmpty)
                {
                    var c = new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>()
                        { new TestCondition( MySettings.StartOn2ChannelToUse.Channel,TriggerCondition.ValueGreaterThanAndIncreasing,MySettings.startOnMinVal2,true)});
                    brakeActivatedCondition.TestConditions.Add(c);

                }
                // The brake group is appended even when it is empty.
                startCondtition.TestConditions.Add(brakeActivatedCondition);
                return startCondtition;
            }
        }

        /// <summary>
        /// Reset needs speed at or above MinimumTriggerSpeed AND the first start channel's check.
        /// Unlike the start tree, the brake-trigger case tests only Shx1DigitalInputState &lt;= 0,
        /// and the second start channel is never included.
        /// </summary>
        protected override Condition ResetCondition
        {
            get
            {
                //Min Speed Condition
                var minSpeedCondition = new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>()
                { new TestCondition(new MelmevoChannel (string.Empty, 0.0d, VBoxChannel.Speed), TriggerCondition.GreaterThanOrEqual,base.MySettings.MinimumTriggerSpeed, true) });
                var resetCondition = new AndCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>() { minSpeedCondition });

                //Brake Channel condition
                if (this.MySettings.StartOnChannelToUse != null)
                {
                    OrCondition c;
                    if (this.MySettings.StartOnChannelToUse.StandardChannel == VBoxChannel.BrakeTrigger)
                    {
                        c = new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>()
                        { new TestCondition( new MelmevoChannel(string.Empty,0,VBoxChannel.Shx1DigitalInputState ),TriggerCondition.LessThanOrEqual, 0d,true)});
                    }
                    else
                    {
                        c = new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>()
                        { new TestCondition( MySettings.StartOnChannelToUse.Channel,TriggerCondition.ValueGreaterThanAndIncreasing,MySettings.startOnMinVal,true)});
                    }

                    resetCondition.TestConditions.Add(c);
                }
                return resetCondition;
            }
        }

        /// <summary>
        /// Two predefined lines are placed on the Timer channel, at 0.5 and at 1.0, under the two
        /// keys above.
        /// </summary>
        protected override IEnumerable<PreDefinedLineCondition> PreDefinedLineConditions
        {
            get
            {
                //0.5 seconds after end Condition
                yield return new PreDefinedLineCondition(LineAtPoint5SecondsKey, new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Timer), 0.5d, false, true), true);
               
                //1 second after end Condition
                yield return new PreDefinedLineCondition(LineAtOneSecondsKey, new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Timer), 1.0d, false, true), true);
            }
        }

        /// <summary>
        /// Returns null when AutoCorrectedDistance is set; otherwise it returns the user-entered
        /// CorrectedDistanceStartSpeed.
        /// </summary>
        protected override double? UserDefinedStartSpeedForCorrectedDistanceInUserUnit
    => this.MySettings.AutoCorrectedDistance ? (double?)null : this.MySettings.CorrectedDistanceStartSpeed;
    }
}
