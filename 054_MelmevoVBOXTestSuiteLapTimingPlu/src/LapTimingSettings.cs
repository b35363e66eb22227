/*
 * Defines the two gates a lap timing test captures: a green start/finish line and a red
 * rectangular finish. It can also replace the configured gates with a single gate built from a
 * split point.
 */
namespace Melmevo.VBOXTestSuite.LapTimingPlugin
{
    using System.Collections.Generic;
    using System.Windows.Media;
    using DataSource;
    using Properties;
    using PluginBase;
    using PluginBase.Settings;

    /// <summary>
    /// Class for settings in lap timing test
    /// </summary>
    public class LapTimingSettings : SettingsBase
    {
        /// <inheritdoc/>
        /// <returns>title of settings</returns>
        protected override HeadingTitle HeadingWithParameters => null;

        /// <inheritdoc/>
        /// <returns>gate infos</returns>
        protected override IEnumerable<GateInfo> GatesToBeCaptured
        {
            get
            {
                // The key "Gate_StartFinish" is the form AddStartFinish produces for a split point
                // named "Start / Finish".
                yield return new GateInfo("Gate" + "_StartFinish", Resources.Settings_GateStartFinish, true, Colors.Green);
                yield return new GateInfo("Gate" + "_Finish", Resources.Settings_GateFinish, true, Colors.Red, false, GateInfo.GateType.Rectangle);
            }
        }

        public void AddStartFinish(SplitPoint splitPoint)
        {
            // Clears first, so the split point's gate becomes the only configured gate.
            this.Gates.Clear();
            this.Gates.Add(new GateSettings(splitPoint.GateWidth, splitPoint)
            {
                Caption = splitPoint.Name,
                GateColor = Colors.Green,
                Key = "Gate" + "_" + splitPoint.Name.Replace(" ", string.Empty).Replace("/", string.Empty)
            });
        }
    }
}
