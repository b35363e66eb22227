using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.DataSource.Win;

namespace Melmevo.VBOXTestSuite.LateralAquaplaneTest
{
    /// <summary>
    /// Run conditions for the lateral aquaplane test, built from the marked gates and the settings;
    /// each property is read again whenever the base class asks for it.
    /// </summary>
    public class LatAquaplaneCondition:TestConditionBase<LatAquaplaneSettings,LatAquaplaneSessionData>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LatAquaplaneCondition"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="sessionData">The session data.</param>
        public LatAquaplaneCondition(LatAquaplaneSettings settings, LatAquaplaneSessionData sessionData)
            : base(settings, sessionData)
        {
        }

        /// <summary>
        /// Gets the condition which determines the end of the currently active test run
        /// </summary>
        protected override Condition EndCondition
        {
            get
            {
                // The end condition is chosen by this flag: either the end-of-bath gate or a
                // trigger on the distance since the start against TestEndsAtDistance.
                if (MySettings.TestEndsAtEndOfWaterBath == true)
                {
                    GateSettings gateSettings4 = MySettings.Gates.FirstOrDefault(c => c.Key == LatAquaplaneSettings.Gate3Key);
                    // When the end-of-bath gate has not been marked yet, no end condition is
                    // returned rather than one built on a missing gate.
                    if (gateSettings4 == null)
                    {
                        return null;
                    }

                    return new OrCondition(new Collection<IEvaluatesToBoolean> { gateSettings4.SplitCondition });
                }
                // The trigger compares the distance since the start with TestEndsAtDistance (m).
                return new OrCondition(new Collection<IEvaluatesToBoolean> { new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance), TriggerCondition.GreaterThan, MySettings.TestEndsAtDistance) });
            }
        }

        /// <summary>
        /// Not used.
        /// </summary>
        protected override Condition PreEndCondition
        {
            get { return null; }
        }

        /// <summary>
        /// Not used.
        /// </summary>
        protected override Condition PreStartCondition
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the condition when the test run is to be reset.
        /// </summary>
        protected override Condition ResetCondition
        {
            get
            {
                // The reset condition uses the StartOfTest gate, so crossing that gate again
                // resets the current run.
                GateSettings gateSettings1 = MySettings.Gates.FirstOrDefault(c => c.Key == LatAquaplaneSettings.Gate1Key);
                if (gateSettings1 == null)
                {
                    // Without a marked StartOfTest gate there is no reset condition.
                    return null;
                }

                return new OrCondition(new Collection<IEvaluatesToBoolean> { gateSettings1.SplitCondition });
            }
        }

        /// <summary>
        /// Gets the condition which determines the start of the test run.
        /// </summary>
        protected override Condition StartCondition
        {
            get
            {
                // The run starts on the StartOfBath gate, not on the StartOfTest gate.
                GateSettings gateSettings2 = MySettings.Gates.FirstOrDefault(c => c.Key == LatAquaplaneSettings.Gate2Key);
                if (gateSettings2 == null)
                {
                    // Without a marked StartOfBath gate there is no start condition, so no run can
                    // start.
                    return null;
                }

                return new OrCondition(new Collection<IEvaluatesToBoolean> { gateSettings2.SplitCondition });
            }
        }

        /// <summary>
        /// Not used.
        /// </summary>
        protected override Condition TestEndSampleValidationCondition
        {
            get { return null; }
        }

        /// <summary>
        /// Not used.
        /// </summary>
        protected override Condition TestRegionSamplesValidationCondition
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the distance from start condition to test start.
        /// </summary>
        protected override double DistanceFromStartConditionToStartOfTest
        {
            get
            {
                // The start offset is passed through unchanged; zero means the test starts at the
                // start condition itself.
                return MySettings.StartOffset;
            }
        }
    }
}
