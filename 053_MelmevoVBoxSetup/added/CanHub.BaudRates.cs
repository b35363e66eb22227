namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The hub's two bus rates under the names its change notifications use (BaudRateIn and
    /// BaudRateOut), which the modules compare against.
    /// </summary>
    public partial class CanHub
    {
        public DefaultBaudRate BaudRateIn => this.CanIn.BaudRate;

        public DefaultBaudRate BaudRateOut => this.CanOut.BaudRate;
    }
}
