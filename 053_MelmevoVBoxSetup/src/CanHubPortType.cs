namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;
    using Melmevo.VBox.Setup.Properties;

    /// <summary>CAN Hub CAN/VCI port type</summary>
    public enum CanHubPortType
    {
        /// <summary>
        /// CAN 1 port
        /// </summary>
        [LocalizableDescription(nameof(BaseModulesResources.CanHubPortType_Can1), typeof(BaseModulesResources))]
        Can1,

        /// <summary>
        /// CAN 2 port
        /// </summary>
        [LocalizableDescription(nameof(BaseModulesResources.CanHubPortType_Can2), typeof(BaseModulesResources))]
        Can2,

        /// <summary>
        /// VCI 1 port
        /// </summary>
        [LocalizableDescription(nameof(BaseModulesResources.CanHubPortType_Vci1), typeof(BaseModulesResources))]
        Vci1,

        /// <summary>
        /// VCI 2 port
        /// </summary>
        [LocalizableDescription(nameof(BaseModulesResources.CanHubPortType_Vci2), typeof(BaseModulesResources))]
        Vci2,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        In = 4,
        Out = 5,
        CanOut = 6,
        VehiclePort = 7,
        BarePort = 8,
        Dsp03 = 9,
        Dsp03Humminbird = 10,
        LogToy = 11,
    }
}
