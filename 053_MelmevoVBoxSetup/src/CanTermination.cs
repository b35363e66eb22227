using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// An enumeration for the termination resistors on the VBox 3i series.
    /// </summary>
    [System.Flags]
    public enum CanTermination
    {
        // the VBOX 4 module's (091) names: the same values as below where they mean the same, new values otherwise (README)
        _120Ω = On,
        _60Ω = 0xFE,

        /// <summary>
        /// Off
        /// </summary>
        [LocalizableDescription("Off", typeof(BaseModulesResources))]
        Off = 0,

        /// <summary>
        /// Can
        /// </summary>
        [LocalizableDescription("CanTermination_Can", typeof(BaseModulesResources))]
        Can = 1,

        /// <summary>
        /// Serial
        /// </summary>
        [LocalizableDescription("CanTermination_Rs232", typeof(BaseModulesResources))]
        Rs232 = 2,

        /// <summary>
        /// Can2 module
        /// </summary>
        [LocalizableDescription("CanTermination_Can2", typeof(BaseModulesResources))]
        Can2 = 16,

        /// <summary>
        /// VCI2 Keypad module
        /// </summary>
        [LocalizableDescription("CanTermination_Vci2", typeof(BaseModulesResources))]
        Vci2 = 32,

        /// <summary>
        /// On
        /// </summary>
        [LocalizableDescription("CanTermination_On", typeof(BaseModulesResources))]
        On = 0xFF,

        // Names the module files of other generations use for the same terminations.
        None = Off,
        Disabled = Off,
        Ch1Can = Can,
        CanOutTerminated = Can,
        CanInTerminated = Can2,
        CanHubInTerminated = Can2,
        Ch2Vci = Vci2,
        CanVciTerminated = Vci2,
        Termination120Ohms = Can,

        // the VBOX 3i robot module's terminations: the standard one and the second port's
        Normal = Can,
        Fei = Can2,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        Enabled = Can,
        Terminated = Can,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        VBox = Can,
        J11_32_Ohms = 64,

    }
}
