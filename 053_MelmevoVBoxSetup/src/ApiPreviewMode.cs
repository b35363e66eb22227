namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Determines the API Preview Mode.
    /// </summary>
    public enum ApiPreviewMode
    {
        /// <summary>
        /// Api disabled.
        /// </summary>
        Disabled = 0,

        /// <summary>
        /// API enabled.
        /// </summary>
        Enabled = 1,

        /// <summary>
        /// API enabled with GNSS.
        /// </summary>
        EnableWithGnss = 2,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        Off = Disabled,
        RealTime = Enabled,
        ApiPlotter = 3,
        PlotterOnly = 4,

        // the VBOX 3i v2 setup UI's (052) names: the same values as above where they mean the same, new ones otherwise (README)
        None = Disabled,
        VBOXII = 5,
        WriteCalibration = 6,

        // the VBOX 4 setup UI's (098) names: one preview sample, and previews until turned off (README)
        Single = 7,
        Continuous = 8,
    }
}
