namespace Melmevo.SetupUI.VBOX3iv2.Properties
{
    /// <summary>
    /// The setup UI's strings (AdasResources.resx), read in the current UI culture: the names its files use.
    /// </summary>
    internal class AdasResources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Melmevo.SetupUI.VBOX3iv2.Properties.AdasResources", typeof(AdasResources).Assembly));

        internal static global::System.Globalization.CultureInfo Culture { get; set; }
        internal static string LinePointsDescription => ResourceManager.GetString("LinePointsDescription", Culture);
        internal static string MultipleRoadLines => ResourceManager.GetString("MultipleRoadLines", Culture);
        internal static string OneLinePointDescription => ResourceManager.GetString("OneLinePointDescription", Culture);
        internal static string OneRoadLine => ResourceManager.GetString("OneRoadLine", Culture);
        internal static string OneVehiclePointDescription => ResourceManager.GetString("OneVehiclePointDescription", Culture);
        internal static string VehiclePointsDescription => ResourceManager.GetString("VehiclePointsDescription", Culture);
        internal static string WarningImuIntegrationIsEnabled => ResourceManager.GetString("WarningImuIntegrationIsEnabled", Culture);
    }
}
