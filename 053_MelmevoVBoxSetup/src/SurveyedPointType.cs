namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The type of a surveyed point
    /// </summary>
    public enum SurveyedPointType
    {
        /// <summary>
        /// Vehicle Type
        /// </summary>
        Vehicle = 0,

        /// <summary>
        /// Line Reference Type used for circuit
        /// </summary>
        LineReference = 1,
    }
}
