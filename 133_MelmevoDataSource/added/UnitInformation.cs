namespace Melmevo.DataSource
{
    /// <summary>
    /// The identity a unit reports: its type code, sub-type character and serial number. A null
    /// value means the unit has not reported it.
    /// </summary>
    public class UnitInformation
    {
        public byte? UnitType { get; set; }

        public char? SubType { get; set; }

        public int? SerialNumber { get; set; }
    }
}
