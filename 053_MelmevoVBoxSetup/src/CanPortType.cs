namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;

    /// <summary>
    /// Determines the Can port type.
    /// </summary>
    public enum CanPortType
    {
        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        CanOneFD = CanFd1,
        CanTwoFD = CanFd2,
        VCI1 = Vci1,
        Vci3 = 15,
        Vci4 = 16,
        /// <summary>
        /// Melmevos old module.
        /// </summary>
        [LocalizableDescription("CanHubPortType_Can", typeof(Properties.BaseModulesResources))]
        Can = 0,

        /// <summary>
        /// the new module.
        /// </summary>
        [LocalizableDescription("CanHubPortType_Can1", typeof(Properties.BaseModulesResources))]
        Can1 = 1,

        /// <summary>
        /// the new module.
        /// </summary>
        [LocalizableDescription("CanHubPortType_Can2", typeof(Properties.BaseModulesResources))]
        Can2 = 2,

        /// <summary>
        /// VCI Module One.
        /// </summary>
        [LocalizableDescription("CanHubPortType_Vci1", typeof(Properties.BaseModulesResources))]
        Vci1 = 3,

        /// <summary>
        /// VCI Module Two.
        /// </summary>
        [LocalizableDescription("CanHubPortType_Vci2", typeof(Properties.BaseModulesResources))]
        Vci2 = 4,

        /// <summary>
        /// Melmevo New Can FD Module 1.
        /// </summary>
        [LocalizableDescription("CanHubPortType_CanFd1", typeof(Properties.BaseModulesResources))]
        CanFd1 = 5,

        /// <summary>
        /// Melmevo New Can FD Module 2.
        /// </summary>
        [LocalizableDescription("CanHubPortType_CanFd2", typeof(Properties.BaseModulesResources))]
        CanFd2 = 6,

        // the VBOX 3i v3 module's (050) CAN hub ports: new values after the ones above (README)
        In = 7,
        Out = 8,
        CanOut = 9,
        VehiclePort = 10,
        BarePort = 11,
        Dsp03 = 12,
        Dsp03Humminbird = 13,
        LogToy = 14,

        // the VBOX 3i v2 setup UI's (052) names: the same values as above where they mean the same, new ones otherwise (README)
        Cx = 17,
        Cy = 18,
        // the VBOX 4 setup UI's (098) names: the same values where they mean the same, new values otherwise (README)
        CanFD1 = CanFd1,
        CanFD2 = CanFd2,
        Rs232 = 19,
        Internal = 20,
        External = 21,
        CanFd = 22,
        MelmevoCanFdPort = 23,
    }
}
