namespace Melmevo.Core.Updater
{
    /// <summary>
    /// An offline help content update found in the update catalogue.
    /// </summary>
    public class OfflineHelpContentInstallationEntity
    {
    }
}
