/*
 * Adds the acceleration test's service hooks: after deserialization it rebuilds missing settings
 * from the plugin's loose fields, and it creates the report header.
 */
using System.Runtime.Serialization;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.AccelerationTest
{
    public class AccelTestService : TestServiceBase<AccelerationTestViewModel, AccelTestResult, AccelLineTestResult>
    {
        protected override void OnDeserialized(AccelerationTestViewModel plugin, StreamingContext context)
        {
            if (plugin.MySetting == null)
            {
                AccelSettings setting = new();

                setting.SetStartSpeedFromPersistance(plugin.startSpeed);
                setting.EndDistance = plugin.endDistance;
                setting.EndSpeed = plugin.endSpeed;
                setting.EndConditionType = plugin.endConditionType;
                setting.OneFtRollOut = plugin.oneFtRollOut;

                // Settings are replaced before base.OnDeserialized runs, so the base step sees the
                // rebuilt AccelSettings.
                plugin.OverWriteSettings(setting);
            }
            base.OnDeserialized(plugin, context);
        }

        protected override ReportHeaderBase FetchReportHeader(AccelerationTestViewModel plugin)
        {
            // The title is passed as a delegate, so HeadingWithParametersToDisplay is read
            // whenever the header calls it and not once here; the cast throws if MySetting is not
            // an AccelSettings.
            return new ReportHeader(GetSessionDataList<AccelTestSessionData>(plugin), (AccelSettings)plugin.MySetting, () => plugin.HeadingWithParametersToDisplay);
        }
    }
}
