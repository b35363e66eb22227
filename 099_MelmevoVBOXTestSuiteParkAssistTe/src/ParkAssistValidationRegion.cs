/*
 * Defines the park-assist test region for a session. The region starts when the "StartOfApproach"
 * gate's split condition fires. It ends once TimeSinceStationary exceeds the configured end value.
 * Without that gate, the start condition and the region key are both null. Every pre-start,
 * pre-end, reset and sample-validation condition is null.
 */
using System;
using System.Linq;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Libraries.Adas;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.ParkAssistTest
{
    public class ParkAssistValidationRegion : TestConditionBase<ParkAssistSettiings>
    {
        public ParkAssistValidationRegion(ParkAssistSettiings settings, SessionDataBase session) : base(settings, session) { }

        protected override Condition StartCondition
        {
            get
            {
                // Only the first gate with this key is used; any later duplicates are ignored.
                var startGate = MySettings.Gates.FirstOrDefault(c => c.Key == "StartOfApproach");
                if (startGate != null)
                {
                    return new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>()
                    {
                        startGate.SplitCondition
                    });
                }
                return null;
            }
        }

        /// <summary>
        /// Math.Max keeps the threshold positive; for example, an EndOnVal of 0 or -1 becomes
        /// 0.0001, so the vehicle must have been stationary for some positive time before the
        /// region ends.
        /// </summary>
        protected override Condition EndCondition => new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>()                {

                    new TestCondition(new MelmevoChannel(ParkAssistTestViewModel.TimeSinceStationaryChannel, 0, "s"),
                    TestConditions.TriggerCondition.GreaterThan,
                    Math.Max(MySettings.EndOnVal,0.0001),
                    true
                    )
                });
        

        protected override string ValidationRegionKey
        {
            get
            {
                // Mirrors the StartCondition check, so a region key exists exactly when a start
                // condition does.
                if (MySettings.Gates.Any(c => c.Key == "StartOfApproach")) return "Approach";
                return null;
            }
        }

        protected override string ValidationRegionCaption => Properties.Resources.Approach;

        protected override Condition PreEndCondition => null;

        protected override Condition PreStartCondition => null;

        protected override Condition ResetCondition => null;

        protected override Condition TestRegionSamplesValidationCondition => null;

        protected override Condition TestEndSampleValidationCondition => null;
        
    }
}
