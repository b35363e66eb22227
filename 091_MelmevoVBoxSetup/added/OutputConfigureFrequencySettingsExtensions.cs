namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The VBOX 4 image keeps the frequency output's speeds in km/h (hundredths, as the module
    /// passes them), never in knots: the four-value form the module calls.
    /// </summary>
    internal static class OutputConfigureFrequencySettingsExtensions
    {
        public static void LoadFromSettings(this OutputConfigureFrequencySettings settings, uint c1, uint c2, ushort minSpeed, ushort maxSpeed) =>
            settings.LoadFromSettings(c1, c2, minSpeed, maxSpeed, speedInKnots: false);
    }
}
