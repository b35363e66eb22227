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
        EnableWithGnss = 2
    }
}
