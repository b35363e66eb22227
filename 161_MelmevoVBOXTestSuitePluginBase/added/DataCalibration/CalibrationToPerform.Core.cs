using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Melmevo.TestConditions;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.DataCalibration
{
    /// <summary>
    /// The calibration's statuses as the manager names them: the data stable with every run
    /// needed complete is the engine's calibrated status, waiting for stable data its
    /// calibration in progress.
    /// </summary>
    internal static class CalibrationStatusEnum
    {
        public const TestStatus DataStableAllRequiredRunsComplete = TestStatus.Calibrated;
        public const TestStatus AwaitingDataStable = TestStatus.PerformingCalibration;
    }

    public partial class CalibrationToPerform
    {
        /// <summary>
        /// A calibration that a plug-in of the host asks for, with the channels it calibrates, its
        /// place in the order and its title. A calibration that alternates direction has two runs
        /// (one each way), any other one.
        /// </summary>
        public CalibrationToPerform(string hostid, Calibration calibration, List<CalibrationChannel> channelsToCalibrate, int order, string calibrationTitle)
        {
            this.hostid = hostid;
            this.calibration = calibration;
            this.channelsToCalibrate = channelsToCalibrate ?? new List<CalibrationChannel>();
            this.order = order;
            this.calibrationTitle = calibrationTitle;
            this.calibrationText = calibrationTitle;
            this.biDirectional = calibration is IBiDirectional;
            this.totalRuns = biDirectional ? 2 : 1;
        }

        /// <summary>
        /// A gauge of the calibration was shown: a target gauge among them is the one whose target
        /// follows the calibration's target speed.
        /// </summary>
        internal void Gauge_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is DashboardControlShell shell && shell.DashboardControl is LinearTargetGauge gauge)
            {
                targetGauge = gauge;
                AdjustTargetSpeed();
            }
        }
    }
}
