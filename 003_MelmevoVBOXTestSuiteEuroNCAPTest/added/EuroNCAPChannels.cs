namespace Melmevo.VBOXTestSuite.EuroNCAPTest
{
    /// <summary>
    /// The names of the channels of the subject and target vehicles that the Euro NCAP results
    /// read by name (nameof), as the conditions name them.
    /// </summary>
    public enum EuroNCAPChannels
    {
        /// <summary>The range from the subject vehicle to the target (m).</summary>
        SourceTargetRange,
    }
}
