/*
 * Plain data holder for two base-unit bounds, a frequency value and a caption, all settable within
 * the assembly.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    internal class FrequencyDistributionItem
    {
        internal double FromValInBaseUnit { get; set; }

        internal double ToValInBaseUnit { get; set; }

        internal double FrequencyValue { get; set; }

        internal string Caption { get; set; }
    }
}
