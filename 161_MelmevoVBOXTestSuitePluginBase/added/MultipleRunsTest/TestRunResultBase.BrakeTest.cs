using System.Linq;
using Melmevo.TestConditions;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public partial class TestRunResultBase
    {
        // One corrector for each mode: each follows the corrected-distance settings as they change.
        private static CorrectedDistance correctedDistance;
        private static CorrectedDistance saeCorrectedDistance;

        /// <summary>
        /// A run has started at this line (null when the start has no line): the run takes what
        /// it needs from its start (the brake tests' start speed). Nothing in the base.
        /// </summary>
        protected internal virtual void InitialiseTest(LineResult? startLine)
        {
        }

        /// <summary>
        /// The run's distance corrected to the start speed that the corrected-distance settings ask
        /// for (the brake tests' corrected distance), from the run's start speed, distance and end
        /// speed; 0 before the run has a result.
        /// </summary>
        protected double GetCorrectedDistance()
        {
            if (testConditionResult == null)
            {
                return 0d;
            }

            bool sae = Plugin?.SaeStandardCorrectedDistance ?? false;
            var settings = (ICorrectedDistanceSettings)CorrectedDistanceSettings.Instance;
            CorrectedDistance corrector = sae
                ? saeCorrectedDistance ??= new CorrectedDistance(settings, true)
                : correctedDistance ??= new CorrectedDistance(settings, false);
            return corrector.GetCorrectedDistance(
                (double)testConditionResult.StartOfTest.SpeedKmh,
                (double)testConditionResult.DistanceTravelled,
                (double)testConditionResult.EndOfTest.SpeedKmh);
        }

        /// <summary>
        /// Marks the columns of a channel (each of its aggregates in the results grid) as failed.
        /// </summary>
        protected void AddFailedColumn(ChannelInfo channel)
        {
            if (channel == null || Parent == null)
            {
                return;
            }

            foreach (var column in Parent.GridColumns.Where(c => c.Channel != null && c.Channel.Equals(channel)))
            {
                failedColumns.Add(column.BindingPropertyName);
            }
        }
    }
}
