namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class PluginLevelSessionInfo
    {
        /// <summary>The session's log rate in hertz, 0 without a session.</summary>
        public double LogRate => Session?.LogRate ?? 0;
    }
}
