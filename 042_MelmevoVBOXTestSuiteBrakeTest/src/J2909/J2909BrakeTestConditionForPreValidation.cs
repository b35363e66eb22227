/*
 * Defines the conditions for a pre-validation pass of the J2909 brake test. The pass starts when
 * speed exceeds MinimumTriggerSpeed and an optional start channel rises past 20, and ends when
 * Dig02Status rises past 0.1. It has no pre-end or sample-validation conditions, reports itself as
 * supplementary, and is skippable exactly when brake-trigger mode is on. Unlike
 * J2909BrakeTestCondition, it ignores IsBrakeTriggerChannel when building its start, pre-start and
 * reset conditions.
 */
using System.Collections.ObjectModel;
using Melmevo.TestConditions;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.BrakeTest.J2909
{
	public class J2909BrakeTestConditionForPreValidation : TestConditionBase<J2909BrakeTestSettings, J2909BrakeTestSessionData>
	{
		public J2909BrakeTestConditionForPreValidation(J2909BrakeTestSettings settings, J2909BrakeTestSessionData sessionData)
			: base(settings, sessionData)
		{
		}

		/// <summary>
		/// Without a start channel only the speed test remains. With one, the channel must pass 20
		/// while increasing, the same threshold the pre-start and reset conditions test from below,
		/// so a reading moving from 18 to 22 crosses from their side to this one.
		/// </summary>
		protected override Condition StartCondition
		{
			get
			{
				Collection<IEvaluatesToBoolean> parameters = new Collection<IEvaluatesToBoolean>();

                parameters.Add(new TestCondition(
                    new MelmevoChannel(string.Empty, 0.0, VBoxChannel.Speed),
                    TriggerCondition.GreaterThan,
                    this.MySettings.MinimumTriggerSpeed,
                    true));

                if (this.MySettings.StartOnChannelToUse != null && !this.MySettings.StartOnChannelToUse.IsEmpty)
                {
                    TestCondition customChannel = new TestCondition(this.MySettings.StartOnChannelToUse.Channel,
                                        TriggerCondition.ValueGreaterThanAndIncreasing,
                        20.0, true);
                    parameters.Add(customChannel);
                }

				return new AndCondition(parameters);
			}
		}

		protected override Condition EndCondition
		{
            get
            {
                // An OrCondition with a single member, so it is true exactly when Dig02Status
                // rises past 0.1.
                return new OrCondition(new Collection<IEvaluatesToBoolean>()
                        {                            
                            // Line n for Point 2
                            new TestCondition(
                                new MelmevoChannel("Dig02Status", 0.0),
                                TriggerCondition.ValueGreaterThanAndIncreasing,
                                0.1,
                                true)
                        });
            }
		}

		protected override Condition PreEndCondition
		{
			get { return null; }
		}

		protected override bool SupplementaryTestCondition
		{
			get { return true; }
		}

		/// <summary>
		/// True in brake-trigger mode, the same mode in which J2909BrakeTestCondition yields no
		/// Dig02Status line condition.
		/// </summary>
		protected override bool CanSkip
		{
			get { 
                return this.MySettings.IsBrakeTriggerChannel; 
            }
		}

		/// <summary>
		/// Always an AndCondition and never null, even in brake-trigger mode; it is empty when no
		/// start channel is set.
		/// </summary>
		protected override Condition PreStartCondition
		{
			get 
            {
                Collection<IEvaluatesToBoolean> condition = new Collection<IEvaluatesToBoolean>();
                if (this.MySettings.StartOnChannelToUse != null && !this.MySettings.StartOnChannelToUse.IsEmpty)
                {
                    TestCondition customChannel = new TestCondition(this.MySettings.StartOnChannelToUse.Channel,
                                        TriggerCondition.LessThan,
                                        20.0,
                                        true); 
                    condition.Add(customChannel);
                }

                return new AndCondition(condition);
			}
		}

        /// <summary>
        /// Requires speed above the minimum and, when a start channel is set, that channel below
        /// 20.
        /// </summary>
        protected override Condition ResetCondition
        {
            get 
            {
                Collection<IEvaluatesToBoolean> parameters = new Collection<IEvaluatesToBoolean>();
                parameters.Add(new TestCondition(
                    new MelmevoChannel(string.Empty, 0.0, VBoxChannel.Speed),
                    TriggerCondition.GreaterThan,
                    this.MySettings.MinimumTriggerSpeed,
                    true));

                if (this.MySettings.StartOnChannelToUse != null && !this.MySettings.StartOnChannelToUse.IsEmpty)
                {
                    TestCondition customChannel = new TestCondition(this.MySettings.StartOnChannelToUse.Channel,
                                        TriggerCondition.LessThan,
                        20.0, true);
                    parameters.Add(customChannel);
                }

                return new AndCondition(parameters); 
            }
        }

		protected override Condition TestEndSampleValidationCondition
		{
            get
            {
                return null;
            }
		}

		protected override Condition TestRegionSamplesValidationCondition
		{
			get { return null; }
		}
	}
}
