using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// An external CAN module as the unit lists it in its settings memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CanModulesDefinition
    {
    }

    /// <summary>
    /// The settings of one channel of an external CAN module as the unit stores them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CanModuleConfigurationDefinition
    {
    }

    /// <summary>
    /// The parts of a CAN module channel's configuration that are read or written together.
    /// </summary>
    public enum CanModuleConfigBits
    {
    }
}
