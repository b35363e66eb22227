namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Defines the possible modes for the operation of the Start/Stop button
    /// </summary>
    public enum LocalDatumSurveyMode
    {
        /// <summary>
        /// The button has not been pressed once, the origin and track direction are not set
        /// </summary>
        NotSet = 0,

        /// <summary>
        /// The origin needs to be set
        /// </summary>
        SetDatum,

        /// <summary>
        /// The track direction has been set, the survey can be stoped
        /// </summary>
        SetTrackDirection,

        /// <summary>
        /// The track direction has been set, but the survey has been stopped early
        /// </summary>
        EarlyCompletion,

        /// <summary>
        /// The survey has been stopped and the unit has been updated (Survey Complete)
        /// </summary>
        Done
    }

    /// <summary>
    /// Defines the origin type for the local coordinate survey
    /// </summary>
    public enum LocalDatumSurveyType
    {
        /// <summary>
        /// The default value for the local datum dialog which uses the GPS position
        /// </summary>
        Robot,

        /// <summary>
        /// Uses the position defined in the Local Coordinate or Entered Local Coordinate matrices
        /// </summary>
        LocalCoordinate
    }
}
