namespace ObraLix.Properties
{
    /// <summary>
    /// Strings the views use that the generated class lacks.
    /// </summary>
    public partial class Resources
    {
        public static string VipsRadioBoard => ResourceManager.GetString("VipsRadioBoard", resourceCulture);

        public static string MicroBeacon => ResourceManager.GetString("MicroBeacon", resourceCulture);
    }
}
