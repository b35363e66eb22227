namespace Melmevo.SessionManager
{
    /// <summary>
    /// The strings of Properties.Resources that the files naming the Resources class of this
    /// namespace use.
    /// </summary>
    internal static class Resources
    {
        internal static string KalmanFilterStatusChannelCaption => Properties.Resources.ResourceManager.GetString(nameof(KalmanFilterStatusChannelCaption), Properties.Resources.Culture);
    }
}
