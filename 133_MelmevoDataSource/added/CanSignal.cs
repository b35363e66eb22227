using Melmevo.Utilities;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A named CAN signal with its units.
    /// </summary>
    public class CanSignal : BasePropertyChanged
    {
        /// <summary>
        /// The value of a raw 32-bit channel word as sent by the unit (the bits of a single-precision
        /// number), as invariant-culture text.
        /// </summary>
        public static string ConvertMelmevoUnits(int raw) =>
            System.BitConverter.ToSingle(System.BitConverter.GetBytes(raw), 0).ToString("R", System.Globalization.CultureInfo.InvariantCulture);

        public string Name { get; set; } = string.Empty;

        public string Units { get; set; } = string.Empty;

        public override string ToString() => this.Name;
    }
}
