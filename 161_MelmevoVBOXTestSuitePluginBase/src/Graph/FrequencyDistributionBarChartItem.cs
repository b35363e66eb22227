/*
 * Holds one bar's data: a caption, its frequency, and a numeric key for sorting captions.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    public class FrequencyDistributionBarChartItem
    {
        public string Caption { get; set; }

        public double Frequency { get; set; }

        public double SortOrderForCaption { get; set; }

    }
}
