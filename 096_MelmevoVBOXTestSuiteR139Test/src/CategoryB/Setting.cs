/*
 * Declares a Category B Setting that derives from the R139 namespace's Setting and adds no members
 * of its own.
 */
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Resources = Melmevo.VBOXTestSuite.R139Test.Properties.Resources;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.R139Test.CategoryB
{
	public class Setting : Melmevo.VBOXTestSuite.R139Test.Setting
	{
	}
}
