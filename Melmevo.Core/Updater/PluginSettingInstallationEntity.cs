namespace Melmevo.Core.Updater
{
    /// <summary>
    /// A plug-in settings update found in the update catalogue.
    /// </summary>
    public class PluginSettingInstallationEntity
    {
    }
}
