using Melmevo.Utilities;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A named CAN signal with its units.
    /// </summary>
    public class CanSignal : BasePropertyChanged
    {
        public string Name { get; set; } = string.Empty;

        public string Units { get; set; } = string.Empty;

        public override string ToString() => this.Name;
    }
}
