namespace Melmevo.VBox.Setup
{
    using System.Linq;
    using System.Text;

    /// <summary>
    /// The unit's version text as its settings memory holds it (the speed sensor variant's holds
    /// "VB3SS"), read from the model the base made from the unit's settings.
    /// </summary>
    public partial class VBox3
    {
        public string VersionString =>
            this.model == null ? string.Empty : Encoding.ASCII.GetString(this.model.eeprom.EepromVersionString.Select(b => (byte)b).ToArray()).TrimEnd('\0');
    }
}
