using System.Collections.Generic;
using System.Linq;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class PluginServiceBase
    {
        /// <summary>
        /// The channels of a session that the plug-in reads besides those of its test; none
        /// unless the plug-in needs some.
        /// </summary>
        protected virtual IEnumerable<SessionChannelInfo> GetRequiredChannelsForData(SessionBase session, PluginViewModelBase plugin)
        {
            return Enumerable.Empty<SessionChannelInfo>();
        }
    }
}
