namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Explicit values 0 and 1 keep the numbers fixed if members are reordered.
    /// </summary>
    public enum LocalDatumSurveyType
    {
        Robot = 0,
        LocalCoordinate = 1
    }
}
