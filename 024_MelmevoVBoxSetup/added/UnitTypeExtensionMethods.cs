namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The unit checks of <see cref="ModuleExtensionMethods"/> on a unit type as its callers hold
    /// it: the byte a unit reports, or the same number as a short.
    /// </summary>
    public static class UnitTypeExtensionMethods
    {
        public static bool IsVBox3iV3(this byte unitType, char subType) =>
            ModuleExtensionMethods.IsVBox3iV3(unitType, subType);

        public static bool IsVbox3iAdas(this byte unitType, char subType, Vb3iFirmware firmware = Vb3iFirmware.Unspecified) =>
            ModuleExtensionMethods.IsVbox3iAdas(unitType, subType, firmware);

        public static bool IsVBox3iV3(this short unitType, char subType) =>
            ModuleExtensionMethods.IsVBox3iV3(unitType, subType);

        public static bool IsVbox3iAdas(this short unitType, char subType, Vb3iFirmware firmware = Vb3iFirmware.Unspecified) =>
            ModuleExtensionMethods.IsVbox3iAdas(unitType, subType, firmware);
    }
}
