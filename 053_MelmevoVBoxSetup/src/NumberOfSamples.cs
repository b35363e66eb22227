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
        Three = 3,

        // the VBOX III's and the VBOX3i robot module's names
        SingleSample = One,
        OneSample = One,
    }
}
