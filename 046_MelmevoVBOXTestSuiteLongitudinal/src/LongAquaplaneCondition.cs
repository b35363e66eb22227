/*
 * Builds the trigger conditions that frame one measured run, using gates from the settings. A pass
 * of the StartOfTest gate resets, a pass of the StartOfBath gate starts the run, and the run ends
 * at the EndOfBath gate or when wheel slip goes past the configured threshold. A missing gate
 * makes the matching property return null. The pre-start, pre-end and both validation conditions
 * are always null.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.LongitudinalAquaplaneTest
{
    public class LongAquaplaneCondition : TestConditionBase<LongAquaplaneSettings, LongAquaplaneSessionData>
    {
        public LongAquaplaneCondition(
            LongAquaplaneSettings settings,
            LongAquaplaneSessionData sessionData)
            : base(settings, sessionData)
        {
        }

        /// <summary>
        /// Ends the run on the EndOfBath gate or on slip. If that gate is missing, the whole
        /// property is null, so a configured slip threshold alone never ends a run.
        /// </summary>
        protected override Condition EndCondition
        {
            get
            {
                GateSettings gate = MySettings.Gates.FirstOrDefault(c => c.Key == "EndOfBath");
                if (gate == null)
                {
                    return null;
                }

                // The gate's split condition is always the first entry. The slip condition is
                // added only when GetWheelSlipConditions returns one.
                Collection<IEvaluatesToBoolean> endConditions = new Collection<IEvaluatesToBoolean>() { gate.SplitCondition };

                //  Stop test if wheel slip is above threshold
                Condition wheelSlipConditions = GetWheelSlipConditions();
                if (wheelSlipConditions != null)
                {
                    endConditions.Add(wheelSlipConditions);
                }

                // Either entry alone is enough to end the run.
                return new OrCondition(endConditions);
            }
        }

        protected override Condition PreEndCondition => null;

        protected override Condition PreStartCondition => null;

        /// <summary>
        /// Uses the StartOfTest gate, which is also the start gate of the pre-validation condition.
        /// </summary>
        protected override Condition ResetCondition
        {
            get
            {
                GateSettings gate = MySettings.Gates.FirstOrDefault(c => c.Key == "StartOfTest");
                if (gate == null)
                {
                    return null;
                }

                return new OrCondition(new Collection<IEvaluatesToBoolean>() { gate.SplitCondition });
            }
        }

        /// <summary>
        /// The measured region begins where the pre-validation region ends, at the StartOfBath
        /// gate.
        /// </summary>
        protected override Condition StartCondition
        {
            get
            {
                GateSettings gate = MySettings.Gates.FirstOrDefault(c => c.Key == "StartOfBath");
                if (gate == null)
                {
                    return null;
                }

                return new OrCondition(new Collection<IEvaluatesToBoolean>() { gate.SplitCondition });
            }
        }

        protected override Condition TestEndSampleValidationCondition => null;

        protected override Condition TestRegionSamplesValidationCondition => null;

        /// <summary>
        /// Creates a condition to stop the test if the wheel slips (that are included in the test)
        /// exceed the wheel slip threshold in magnitude
        /// </summary>
        private Condition GetWheelSlipConditions()
        {
            // A threshold of exactly zero turns slip-based ending off completely.
            if (MySettings.SlipThreshold == 0)
                return null;

            // Returns null when no wheel has a non-empty channel that is also included. The end
            // condition is then the gate alone.
            if ((MySettings.FLWheelChannel == null || MySettings.FLWheelChannel.IsEmpty || !MySettings.IncludeFLWheel) &&
                (MySettings.FRWheelChannel == null || MySettings.FRWheelChannel.IsEmpty || !MySettings.IncludeFRWheel) &&
                (MySettings.RLWheelChannel == null || MySettings.RLWheelChannel.IsEmpty || !MySettings.IncludeRLWheel) &&
                (MySettings.RRWheelChannel == null || MySettings.RRWheelChannel.IsEmpty || !MySettings.IncludeRRWheel))
            {
                return null;
            }

            Collection<IEvaluatesToBoolean> conditions = new Collection<IEvaluatesToBoolean>();

            if (MySettings.FLWheelChannel != null && !MySettings.FLWheelChannel.IsEmpty && MySettings.IncludeFLWheel)
            {
                // The configured channel only decides whether this wheel takes part. The condition
                // itself reads a channel named FL_Slip, in percent.
                MelmevoChannel flWheelChannel = new MelmevoChannel("FL_Slip", 0d, "%");
                Collection<IEvaluatesToBoolean> flConditions = new Collection<IEvaluatesToBoolean>();
                // Math.Abs makes the sign of the threshold irrelevant. A threshold of 10 or -10
                // both trigger at slip 12 or -12, but not at 9 or -9.
                flConditions.Add(new TestCondition(flWheelChannel, TriggerCondition.GreaterThanOrEqual, Math.Abs(MySettings.SlipThreshold), true));
                flConditions.Add(new TestCondition(flWheelChannel, TriggerCondition.LessThanOrEqual, -Math.Abs(MySettings.SlipThreshold), true));
                conditions.Add(new OrCondition(flConditions));
            }

            if (MySettings.FRWheelChannel != null && !MySettings.FRWheelChannel.IsEmpty && MySettings.IncludeFRWheel)
            {
                MelmevoChannel frWheelChannel = new MelmevoChannel("FR_Slip", 0d, "%");
                Collection<IEvaluatesToBoolean> frConditions = new Collection<IEvaluatesToBoolean>();
                frConditions.Add(new TestCondition(frWheelChannel, TriggerCondition.GreaterThanOrEqual, Math.Abs(MySettings.SlipThreshold), true));
                frConditions.Add(new TestCondition(frWheelChannel, TriggerCondition.LessThanOrEqual, -Math.Abs(MySettings.SlipThreshold), true));
                conditions.Add(new OrCondition(frConditions));
            }

            if (MySettings.RLWheelChannel != null && !MySettings.RLWheelChannel.IsEmpty && MySettings.IncludeRLWheel)
            {
                MelmevoChannel rlWheelChannel = new MelmevoChannel("RL_Slip", 0d, "%");
                Collection<IEvaluatesToBoolean> rlConditions = new Collection<IEvaluatesToBoolean>();
                rlConditions.Add(new TestCondition(rlWheelChannel, TriggerCondition.GreaterThanOrEqual, Math.Abs(MySettings.SlipThreshold), true));
                rlConditions.Add(new TestCondition(rlWheelChannel, TriggerCondition.LessThanOrEqual, -Math.Abs(MySettings.SlipThreshold), true));
                conditions.Add(new OrCondition(rlConditions));
            }

            if (MySettings.RRWheelChannel != null && !MySettings.RRWheelChannel.IsEmpty && MySettings.IncludeRRWheel)
            {
                MelmevoChannel rrWheelChannel = new MelmevoChannel("RR_Slip", 0d, "%");
                Collection<IEvaluatesToBoolean> rrConditions = new Collection<IEvaluatesToBoolean>();
                rrConditions.Add(new TestCondition(rrWheelChannel, TriggerCondition.GreaterThanOrEqual, Math.Abs(MySettings.SlipThreshold), true));
                rrConditions.Add(new TestCondition(rrWheelChannel, TriggerCondition.LessThanOrEqual, -Math.Abs(MySettings.SlipThreshold), true));
                conditions.Add(new OrCondition(rrConditions));
            }

            if (conditions.Count == 0)
            {
                return null;
            }

            // With AllWheels, every included wheel must be outside the band at the same moment;
            // otherwise any one wheel is enough. For example, with threshold 10, FL at 15 and RR
            // at 3, the run ends only when AllWheels is false.
            if (MySettings.AllWheels)
            {
                return new AndCondition(conditions);
            }

            return new OrCondition(conditions);
        }
    }
}
