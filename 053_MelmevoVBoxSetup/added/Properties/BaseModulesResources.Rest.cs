namespace Melmevo.VBox.Setup.Properties
{
    /// <summary>
    /// Strings the module files (RCF files, units' sub types) name beside the others.
    /// </summary>
    public partial class BaseModulesResources
    {
        /// <summary>The description a unit's sub type has when it is the unit's plain variant.</summary>
        public static string Default => ResourceManager.GetString("Default", resourceCulture);
    }
}
