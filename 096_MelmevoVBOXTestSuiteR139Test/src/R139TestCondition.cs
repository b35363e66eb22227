using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace Melmevo.VBOXTestSuite.R139Test
{
    /// <summary>
    /// Builds the start, end and reset triggers for a run from R139Settings.
    /// </summary>
    public class R139TestCondition<SettingsClass> : TestConditionBase<SettingsClass>
        where SettingsClass : R139Settings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="R139TestCondition{SettingsClass}" /> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="session">The session.</param>
        public R139TestCondition(SettingsClass settings, SessionDataBase session)
            : base(settings, session)
        {
        }

        /// <summary>
        /// Gets the start condition.
        /// </summary>
        /// <value>
        /// The start condition.
        /// </value>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1117:ParametersMustBeOnSameLineOrSeparateLines", Justification = "Its a set of test conditions.")]
        protected override Condition StartCondition
        {
            get
            {
                // Speed must be strictly above the minimum trigger speed; a single-member OR keeps
                // the same shape as the start-on group it is combined with.
                OrCondition speedGreaterThanStartCondition =
                    new OrCondition(
                        new Collection<IEvaluatesToBoolean>()
                            {
                                new TestCondition(
                                    new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed),
                                    TriggerCondition.GreaterThan,
                                    MySettings.MinimumTriggerSpeed,
                                    true)
                            });

                // Both groups must hold together, so a run starts only when the vehicle is fast
                // enough and the start-on channel has reached its minimum.
                AndCondition speedGreaterThanStartConditionAndStartOnCondition = new AndCondition(new Collection<IEvaluatesToBoolean>()
                {
                    speedGreaterThanStartCondition
                });

                // Without a start-on channel the start condition is speed alone; validation still
                // reports the missing channel as an error.
                if (MySettings.StartOn != null)
                {
                    // A rising edge through the minimum, or onto it, satisfies the trigger; a
                    // channel held at or above it starts no run until it is pressed afresh.
                    OrCondition startOnCondition =
                    new OrCondition(
                        new Collection<IEvaluatesToBoolean>()
                            {
                                 new TestCondition(
                                    MySettings.StartOn.Channel,
                                    TriggerCondition.ValueGreaterThanAndIncreasing,
                                    MySettings.startOnMinVal,
                                    true),
                                  new TestCondition(
                                    MySettings.StartOn.Channel,
                                    TriggerCondition.ValueGreaterThanOrEqualAndIncreasing,
                                    MySettings.startOnMinVal,
                                    true)
                            });

                    speedGreaterThanStartConditionAndStartOnCondition.TestConditions.Add(startOnCondition);
                }

                return speedGreaterThanStartConditionAndStartOnCondition;
            }
        }

        /// <summary>
        /// Gets the end condition.
        /// </summary>
        /// <value>
        /// The end condition.
        /// </value>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1117:ParametersMustBeOnSameLineOrSeparateLines", Justification = "Its a set of test conditions.")]
        protected override Condition EndCondition
        {
            get
            {
                // The run ends as soon as speed drops strictly below the end speed, for example
                // under 15 with the default settings.
                return new OrCondition(
                        new Collection<IEvaluatesToBoolean>()
                            {
                                new TestCondition(
                                    new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed),
                                    TriggerCondition.LessThan,
                                    MySettings.EndSpeed,
                                    true)
                            });
            }
        }

        /// <summary>
        /// Gets the pre end condition.
        /// </summary>
        /// <value>
        /// The pre end condition.
        /// </value>
        protected override Condition PreEndCondition
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the pre start condition.
        /// </summary>
        /// <value>
        /// The pre start condition.
        /// </value>
        protected override Condition PreStartCondition
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the reset condition.
        /// </summary>
        /// <value>
        /// The reset condition.
        /// </value>
        protected override Condition ResetCondition
        {
            // Reset reuses the start condition, so the logic re-arms on the same speed and
            // start-on test that begins a run.
            get { return StartCondition; }
        }

        /// <summary>
        /// Gets the test region samples validation condition.
        /// </summary>
        /// <value>
        /// The test region samples validation condition.
        /// </value>
        protected override Condition TestRegionSamplesValidationCondition
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the test end sample validation condition.
        /// </summary>
        /// <value>
        /// The test end sample validation condition.
        /// </value>
        protected override Condition TestEndSampleValidationCondition
        {
            get { return null; }
        }
    }
}
