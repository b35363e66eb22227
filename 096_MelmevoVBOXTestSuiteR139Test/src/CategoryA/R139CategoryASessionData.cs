/*
 * Adds a Category A check in front of the R139 session validation. When VehicleWeight exceeds 2500
 * and neither brake pressure channel is set, it returns a warning and leaves saving, test runs and
 * reports allowed. In every other case the base validation decides.
 */
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Resources = Melmevo.VBOXTestSuite.R139Test.Properties.Resources;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
namespace Melmevo.VBOXTestSuite.R139Test.CategoryA
{
    public class R139CategoryASessionData : R139SessionData
    {
		protected override string Validate(SettingsBase settings, out bool allowToSave, out bool isValidForTestToRun, out bool isValidForReportToRun)
		{
			R139CategoryASettings setting = settings as R139CategoryASettings;
			// Example: a weight of 2600 with both pressure channels null or empty returns the
			// warning and skips base validation. A weight of exactly 2500, or either channel set,
			// goes to base.
			if (VehicleWeight > 2500)
			{
				if (setting.BrakePressureChannel1 == null || setting.BrakePressureChannel1.IsEmpty)
				{
					if (setting.BrakePressureChannel2 == null || setting.BrakePressureChannel2.IsEmpty)
					{
						allowToSave = true;
						isValidForTestToRun = true;
						isValidForReportToRun = true;
						return Resources.HeavyVehiclePressureChannelWarning;
					}
				}
			}
			return base.Validate(settings,out allowToSave,out isValidForTestToRun,out isValidForReportToRun);
		}
	}
}
