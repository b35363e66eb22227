namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The VBOX Micro keeps no advanced logging conditions in its settings memory (its log options
    /// are the log rate and the stationary condition, written as they change), so there is
    /// nothing to gather before the image is written.
    /// </summary>
    public partial class ViewModel
    {
        public void GetAdvancedLoggingDataForEeprom()
        {
        }
    }
}
