/*
 * Builds the run-detection conditions for an R117 test from the settings and session data. The
 * test starts when the wind speed check passes together with either a channel crossing or a gate.
 * It ends once distance covers the test distance plus both vehicle offsets. A run resets on a
 * rising heading change. Validation rejects samples whose wind channel exceeds the configured
 * maximum. Every condition is rebuilt on each property read, so it always reflects the current
 * settings.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.R117Test
{
	public class R117Condition : TestConditionBase<R117Settings, R117SessionData>
	{
		#region Constructor
		public R117Condition(R117Settings settings, R117SessionData sessionData)
			: base(settings, sessionData)
		{
		}
		#endregion Constructor

		#region Protected Properties

		/// <summary>
		/// Travelled distance must reach TestDistance plus the front and rear offsets. For example,
		/// with a front offset of 1.5 and a rear offset of 2.5 the run ends at 20 + 1.5 + 2.5 = 24.
		/// </summary>
		protected override Condition EndCondition
			=> 
			new OrCondition(new Collection<IEvaluatesToBoolean> { new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance), TriggerCondition.GreaterThanOrEqual, TestDistance + MySessionData.FrontOffset + MySessionData.RearOffset) }
			);

		protected override Condition PreEndCondition
			=> null;

		protected override Condition PreStartCondition
			=> null;

		/// <summary>
		/// Resets the run when heading change rises above 0.1.
		/// </summary>
		protected override Condition ResetCondition
			=> 
			new OrCondition(new Collection<IEvaluatesToBoolean> { new TestCondition(new MelmevoChannel("HeadingChange", 0d, "degrees"), TriggerCondition.ValueGreaterThanAndIncreasing, 0.1) }
			);

		protected override Condition StartCondition
		{
			get
			{
				//Wind speed check common to all condition types
				var windSpeedCheck = new AndCondition(new Collection<IEvaluatesToBoolean>
                { 
                    new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel2.WindSpeed),TriggerCondition.LessThanOrEqual, 2) 
                });

				// The wind speed check is built above but is discarded here when no start trigger
				// is configured.
				if (MySettings.StartOn == null)
					return null;

				Condition mainStartCondition = null;

				if (MySettings.StartOn.IsChannel())
				{
					Collection<IEvaluatesToBoolean> conditions;
					// For most channels the OR of a decreasing and an increasing test fires when
					// the value crosses StartOnVal in either direction. The braking trigger
					// channel instead uses always-true tests on Speed and GpsValid.
					if (MySettings.StartOn.Channel.StandardChannel2 != VBoxChannel2.BrakingTriggerAcceleration)
						conditions = new Collection<IEvaluatesToBoolean>
                        {
							new TestCondition(MySettings.StartOn.Channel.Channel, TriggerCondition.ValueDecreasing, MySettings.StartOnVal),
							new TestCondition(MySettings.StartOn.Channel.Channel, TriggerCondition.ValueIncreasing, MySettings.StartOnVal)
                        };
					else
					{
						static MelmevoChannel GetMelmevoChannel(VBoxChannel standardChannel) => new MelmevoChannel(string.Empty, 0, standardChannel);
						conditions = new Collection<IEvaluatesToBoolean>
                        {
							new TestCondition(GetMelmevoChannel(VBoxChannel.Speed), TriggerCondition.True, true),
							new TestCondition(GetMelmevoChannel(VBoxChannel.GpsValid), TriggerCondition.True, true)
                        };
					}

					mainStartCondition = new OrCondition(conditions);
				}
				else if (MySettings.StartOn.Gate != null)
				{
					// The gate's split condition always applies, and StartOn2 adds a second split
					// only when it is set and not empty. Either gate can start the run.
					Collection<IEvaluatesToBoolean> conditions = new Collection<IEvaluatesToBoolean>();
					conditions.Add(MySettings.StartOn.Gate.SplitCondition);
					if (MySettings.StartOn2 != null && !MySettings.StartOn2.IsEmpty)
						conditions.Add((IEvaluatesToBoolean)MySettings.StartOn2.SplitCondition);

					mainStartCondition = new OrCondition(conditions);
				}

				// A StartOn that is neither a channel nor a gate leaves mainStartCondition null,
				// so the property returns null instead of a wind-only condition.
				if (mainStartCondition != null)
				{
					// Both parts must hold: wind speed at or below 2 and the selected trigger.
					return new AndCondition(new Collection<IEvaluatesToBoolean>
					{
						{ windSpeedCheck },  // Pass wind speed check as a single element
						{ mainStartCondition } // Pass the original condition as the second element
					});
				}


				return null;
			}
		}	

		protected override Condition TestEndSampleValidationCondition
			=> null;

		protected override Condition TestRegionSamplesValidationCondition
		{
			get
			{
				var andCondition = new Collection<IEvaluatesToBoolean>();

				// The null-conditional comparison is false for both a null and an empty WindSpeed
				// channel, so no validation is added in either case.
				if (MySettings.WindSpeed?.IsEmpty == false)
				{
					double maxValue =  MySettings.MaxWindSpeed;

					andCondition.Add(new TestCondition(MySettings.WindSpeed.Channel, TriggerCondition.LessThanOrEqual, maxValue));
				}

				// With no wind channel configured there is nothing to validate, and null is
				// returned instead of an empty OR.
				if (!andCondition.Any())
					return null;

				return new OrCondition(andCondition);
			}
		}

		#endregion Protected Properties

		#region Public Properties

		protected override IEnumerable<PreDefinedLineCondition> PreDefinedLineConditions
		{
			get
			{
				// Yields exactly one predefined line, named LineAtMicrophone, built on the
				// Distance channel.
				yield return new PreDefinedLineCondition("LineAtMicrophone", new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance), 10, false, true), true);
			}
		}

		#endregion Public Properties

		/// <summary>
		/// Used by EndCondition as the base distance before the vehicle offsets are added.
		/// </summary>
		internal const double TestDistance = 20;
		/// <summary>
		/// For example, a start line offset of 5 and a front offset of 1.5 give 3.5 from the
		/// trigger point to the start of the test.
		/// </summary>
		protected override double DistanceFromStartConditionToStartOfTest => MySettings.StartLineOffset - MySessionData.FrontOffset;
	}
}
