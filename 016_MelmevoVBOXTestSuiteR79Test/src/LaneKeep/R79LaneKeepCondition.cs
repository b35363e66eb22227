/*
 * Builds the lane-keep test's trigger conditions from gates stored in the settings, looking each
 * gate up by its key. The test starts when the start gate's split condition fires while the speed
 * channel reads at least 2. It ends on the end gate, resets on the start gate alone, and marks a
 * named line when the curve gate is crossed. Each getter searches the gates again on every read,
 * so it always reflects the current settings. A getter returns null when its gate is not present.
 * The pre-start, pre-end and validation conditions are all null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.R79Test.LaneKeep
{
    public class R79LaneKeepCondition : TestConditionBase<R79LaneKeepSettings, R79LaneKeepSessionData>
    {
        #region Public Constructors

        public R79LaneKeepCondition(R79LaneKeepSettings settings, PluginBase.SessionDataBase sessionData) : base(settings, sessionData)
        {
        }

        #endregion

        #region protected Properties

        protected override Condition StartCondition
        {
            get
            {          
                // FirstOrDefault gives null when no gate has this key, and the getter then returns
                // null instead of building a condition.
                var splitStart = MySettings.Gates.FirstOrDefault(g => g.Key == "StartOfTestGate");
                // AndCondition needs both parts to hold: the start-gate split, wrapped in a
                // single-item OrCondition, and a speed of at least 2.
                return splitStart == null ? null : new AndCondition(
                    new Collection<IEvaluatesToBoolean>
                    {                            
                            new OrCondition(
                                new Collection<IEvaluatesToBoolean>
                                {
                                    splitStart.SplitCondition
                                }),

                                new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.GreaterThanOrEqual,
                                2, true)
                        });
            }
        }

        protected override Condition EndCondition
        {
            get
            {
                // With no "EndOfTestGate" key among the gates, no end condition exists and null is
                // returned.
                var splitEnd = MySettings.Gates.FirstOrDefault(g => g.Key == "EndOfTestGate");
                return splitEnd == null ? null : new OrCondition(
                    new Collection<IEvaluatesToBoolean>
                    {     
                            splitEnd.SplitCondition
                    });
            }
        }

        protected override Condition PreEndCondition => null;
        protected override Condition PreStartCondition => null;

        protected override Condition ResetCondition
        {
            get
            {
                var splitStart = MySettings.Gates.FirstOrDefault(g => g.Key == "StartOfTestGate");
                // This repeats the start gate's split but leaves out the speed check, so crossing
                // the start gate at any speed meets the reset condition.
                return splitStart == null ? null : new AndCondition(
                    new Collection<IEvaluatesToBoolean>
                    {
                        new OrCondition(
                        new Collection<IEvaluatesToBoolean>
                        {
                            splitStart.SplitCondition
                        })
                    });
            }
        }


        protected override IEnumerable<PreDefinedLineCondition> PreDefinedLineConditions
        {
            get
            {
                var startCurve = MySettings.Gates.FirstOrDefault(g => g.Key == "StartOfCurveGate");
                // The curve-start gate is reported as a line labelled "CurveStartedLineCrossed".
                // With no such gate, the whole sequence is null rather than empty.
                return startCurve == null ? null : new[]
                {
                    new PreDefinedLineCondition("CurveStartedLineCrossed", startCurve.SplitCondition, true)
                };
            }
        }


        protected override Condition TestRegionSamplesValidationCondition => null;

        protected override Condition TestEndSampleValidationCondition => null;

        #endregion
    }
}
