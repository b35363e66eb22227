/*
 * Declares a Category A SessionData that derives from the R139 namespace's SessionData and adds no
 * members.
 */
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Resources = Melmevo.VBOXTestSuite.R139Test.Properties.Resources;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.R139Test.CategoryA
{
	public class SessionData : Melmevo.VBOXTestSuite.R139Test.SessionData
	{
	}
}
