namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The output configuration starts and stops the test mode through the two-argument form of
    /// <see cref="IOutputConfigure"/>; this module's own form takes no GPS flag (its test mode
    /// leaves the GPS engine running), so the flag is not used.
    /// </summary>
    public partial class ViewModel
    {
        public bool StartStopTestMode(bool startTest, bool stopGpsRequired)
        {
            return StartStopTestMode(startTest);
        }
    }
}
