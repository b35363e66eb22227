using System;

namespace Melmevo.Core.Updater
{
    /// <summary>
    /// A plug-in that the software updater can check: its product code and installed version.
    /// </summary>
    public interface IUpdaterCompatiblePlugin
    {
        string PluginID { get; }

        Version Version { get; }
    }
}
