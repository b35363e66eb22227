namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Steps of the local datum survey: the datum is set before the track direction.
    /// </summary>
    public enum LocalDatumSurveyMode
    {
        /// <summary>
        /// Default state before a survey step has been chosen.
        /// </summary>
        NotSet,

        /// <summary>
        /// Use the Setup_Survey_Datum message to survey the current position. It may take up to 30 seconds for the position to be accurately surveyed. 
        /// </summary>
        SetDatum,

        /// <summary>
        /// Use the Setup_Survey_TrackDirection message to survey the next position. 
        /// Setting the direction will throw an error until the datum has been set.
        /// </summary>
        SetTrackDirection,

        /// <summary>
        /// This command can be sent immediately after the datum has been set, thus avoiding the two second wait.
        /// </summary>
        EarlyCompletion,

        /// <summary>
        /// Only to be used when there is a logic error
        /// </summary>
        Done,

        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        Heading = SetTrackDirection,
        DatumExited = 5,
        TrackDirectionExited = 6,
        Finished = Done,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        SetHeading = SetTrackDirection,
    }
}
