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
    }
}
