namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// What was done to the ADAS lines, sent as text with the "AdasLines" token.
    /// </summary>
    public enum LinesOperations
    {
        Delete,
    }
}
