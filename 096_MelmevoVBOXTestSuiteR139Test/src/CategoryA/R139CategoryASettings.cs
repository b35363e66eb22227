/*
 * Declares Category A settings as an R139Settings subclass with no added members. The Category A
 * session data casts to it, and the Category A test condition is typed on it.
 */
using System.Xml.Serialization;
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Resources = Melmevo.VBOXTestSuite.R139Test.Properties.Resources;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.R139Test.CategoryA
{
    public class R139CategoryASettings : R139Settings
    {
    }
}
