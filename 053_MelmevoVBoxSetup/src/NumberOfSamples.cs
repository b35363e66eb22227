namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Number Of Samples
    /// </summary>
    public enum NumberOfSamples
    {
        /// <summary>
        /// One
        /// </summary>
        One = 1,
        /// <summary>
        /// Three
        /// </summary>
        Three = 3
    }
}
