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

        // the VBOX 3i v2 setup UI's (052) names: the same values as above where they mean the same, new ones otherwise (README)
        VehiclePoint = Vehicle,
    }
}
