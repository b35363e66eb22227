/*
 * Lists the kinds of dashboard gauge, from channel values to plug-in-defined ones.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.DashBoard
{
    public enum eGaugeCategory
    {
        Channel,
        TestResult,
        CountDown,
        OverallTestBased,
        ValueSince,
        PluginDefined
    }
}
