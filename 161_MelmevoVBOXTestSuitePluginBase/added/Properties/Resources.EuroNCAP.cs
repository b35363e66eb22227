namespace Melmevo.VBOXTestSuite.PluginBase.Properties
{
    // The text the Euro NCAP plug-in's results show in a column whose channel the session lacks.
    public partial class Resources
    {
        public static string NotApplicableColumnValue => ResourceManager.GetString("NotApplicableColumnValue", Culture);
    }
}
