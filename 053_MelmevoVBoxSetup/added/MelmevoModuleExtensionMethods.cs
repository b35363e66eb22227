namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The unit checks of <see cref="ModuleExtensionMethods"/> on a connected module, by its unit
    /// type and sub type.
    /// </summary>
    public static class MelmevoModuleExtensionMethods
    {
        public static bool IsVBox3iV3(this MelmevoModule module) =>
            ModuleExtensionMethods.IsVBox3iV3(module.UnitType, (char)module.SubType);

        public static bool IsVBox3iAdas(this MelmevoModule module, Vb3iFirmware firmware = Vb3iFirmware.Unspecified) =>
            ModuleExtensionMethods.IsVbox3iAdas(module.UnitType, (char)module.SubType, firmware);
    }
}
