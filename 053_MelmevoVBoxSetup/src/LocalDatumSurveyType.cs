namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Explicit values 0 and 1 keep the numbers fixed if members are reordered.
    /// </summary>
    public enum LocalDatumSurveyType
    {
        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        Vehicle = 2,
        Hardware = 3,
        StartToFinish = 4,
        Robot = 0,
        LocalCoordinate = 1,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        LocalCoordinates = LocalCoordinate,
        // the VBOX 4 setup UI's (098) names: the survey of the target's origin in local co-ordinates
        SurveyTargetOrigin = LocalCoordinate,
    }
}
