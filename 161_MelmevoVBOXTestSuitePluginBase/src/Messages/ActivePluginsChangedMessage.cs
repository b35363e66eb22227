/*
 * Message carrying a host ID and the lists of plugin view models that were closed and added.
 */
using System.Collections.Generic;

namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    public class ActivePluginsChangedMessage
    {
        public string HostID { get; set; }

        public List<PluginViewModelBase> PluginsClosed { get; set; }

        public List<PluginViewModelBase> PluginsAdded { get; set; }



    }
}
