/*
 * Persists application settings unless plugin test mode is on, in which case the call does
 * nothing.
 */
using System.Configuration;
using Melmevo.VBOXTestSuite.PluginBase;

namespace VBOXTestSuite.Persistence;

internal static class SettingsHelper
{
    public static void Save(ApplicationSettingsBase settings)
    {
        if (!PluginViewModelBase.IsInTestMode)
        {
            settings.Save();
        }
    }
}
