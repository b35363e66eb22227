namespace Melmevo.SatGen.Properties
{
    /// <summary>
    /// The strings of ScriptExamples.resx (the names the code reads; the texts are not in the tree).
    /// </summary>
    internal static class ScriptExamples
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new global::System.Resources.ResourceManager("Melmevo.SatGen.Properties.ScriptExamples", typeof(ScriptExamples).Assembly);

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string Acceleration => ResourceManager.GetString("Acceleration", Culture);

        internal static string AirportTakeoff => ResourceManager.GetString("AirportTakeoff", Culture);

        internal static string Circle => ResourceManager.GetString("Circle", Culture);

        internal static string CircleAroundASetPoint => ResourceManager.GetString("CircleAroundASetPoint", Culture);

        internal static string ConstantAcceleration => ResourceManager.GetString("ConstantAcceleration", Culture);

        internal static string EquatorCircle => ResourceManager.GetString("EquatorCircle", Culture);

        internal static string FigureOfEight => ResourceManager.GetString("FigureOfEight", Culture);

        internal static string New => ResourceManager.GetString("New", Culture);

        internal static string NorthPoleCircle => ResourceManager.GetString("NorthPoleCircle", Culture);

        internal static string Rocket => ResourceManager.GetString("Rocket", Culture);

        internal static string SouthPoleCircle => ResourceManager.GetString("SouthPoleCircle", Culture);

        internal static string Square => ResourceManager.GetString("Square", Culture);

        internal static string SquareWithStopsUsingRepeatCommand => ResourceManager.GetString("SquareWithStopsUsingRepeatCommand", Culture);
    }
}
