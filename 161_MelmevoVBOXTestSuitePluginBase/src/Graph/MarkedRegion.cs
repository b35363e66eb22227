/*
 * Holds a session key with optional start and end times, all set once by the constructor and
 * exposed read-only; a null time leaves that end of the region unset.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    public class MarkedRegion
    {
        private string sessionKey;
        private double? startUtcTime;
        private double? endUtcTime;

        public MarkedRegion(string sessionKey, double? startUtcTime, double? endUtcTime)
        {
            this.sessionKey = sessionKey;
            this.startUtcTime = startUtcTime;
            this.endUtcTime = endUtcTime;
        }

        public string SessionKey => sessionKey;

        public double? StartUtcTime => startUtcTime;

        public double? EndUtcTime => endUtcTime;
    }
}
