using System.Runtime.Serialization;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// A plug-in as the host window docks it: its view model, saved with the workspace.
    /// </summary>
    [DataContract]
    public class Dockable
    {
    }
}
