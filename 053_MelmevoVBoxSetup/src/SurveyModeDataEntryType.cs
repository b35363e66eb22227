namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Which Data Entry Type
    /// </summary>
    public enum SurveyModeDataEntryType
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        
        /// <summary>
        /// Get coordinates from defined file.
        /// </summary>
        LoadFromFile = 1,

        /// <summary>
        /// Get coordinates from the live position of the unit.
        /// </summary>
        LivePosition = 2,

        /// <summary>
        /// Get coordinates from the user manually entered coordinates.
        /// </summary>
        EnterManually = 3,

        /// <summary>
        /// Get coordinates from exisiting coordinate sample type.
        /// </summary>
        Special = 4
    }
}
