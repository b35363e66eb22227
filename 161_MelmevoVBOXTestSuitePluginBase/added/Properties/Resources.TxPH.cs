namespace Melmevo.VBOXTestSuite.PluginBase.Properties
{
    // The TxPH plug-in's settings check (shift start times and temperatures left empty).
    public partial class Resources
    {
        public static string ValidationEmptyMandatoryFields => ResourceManager.GetString("ValidationEmptyMandatoryFields", Culture);
    }
}
