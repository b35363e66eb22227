/*
 * Wraps a DashboardDataType built from a key and caption, plus a flag saying whether the gauge
 * depends on the selected test run; both are fixed at construction and exposed read-only.
 */
using Melmevo.Core;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.DashBoard
{
    public partial class CustomGaugeInfo
    {
        private DashboardDataType dataType;
        private bool selectedTestRunBased;

        /// <summary>
        /// This overload never sets the test-run flag, so it stays false.
        /// </summary>
        public CustomGaugeInfo(string key, ResourceMapper Caption)
        {
            dataType = new DashboardDataType(key, Caption, null, false, false);
        }

        public CustomGaugeInfo(string key, ResourceMapper Caption, bool wholeNumber, bool selectedTestRunBased = false)
        {
            dataType = new DashboardDataType(key, Caption, null, wholeNumber, ParameterUnitType.Regular, false, 0);
            this.selectedTestRunBased = selectedTestRunBased;
        }

        /// <summary>
        /// Only this overload sets Category to PluginDefined; the other two leave Category
        /// untouched.
        /// </summary>
        public CustomGaugeInfo(string key, ResourceMapper Caption, ParameterUnitType unitType, bool selectedTestRunBased = false)
        {
            dataType = new DashboardDataType(key, Caption, null, false, unitType, false, 0);
            dataType.Category = eGaugeCategory.PluginDefined.ToString();
            this.selectedTestRunBased = selectedTestRunBased;
        }

        public bool SelectedTestRunBased => selectedTestRunBased;

        public DashboardDataType DataType => dataType;
    }
}
