namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Explicit values 0 and 1 keep the numbers fixed if members are reordered.
    /// </summary>
    public enum LocalDatumSurveyType
    {
        Robot = 0,
        LocalCoordinate = 1,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        LocalCoordinates = LocalCoordinate,
    }
}
