namespace Melmevo.DataSource
{
    /// <summary>
    /// The identity a unit reports: its type code, sub-type character and serial number. A null
    /// value means the unit has not reported it. Serializable: the VBox Setup host's add-ins hand it
    /// from one application domain to another in an ObjectHandle.
    /// </summary>
    [System.Serializable]
    public class UnitInformation
    {
        public byte? UnitType { get; set; }

        public char? SubType { get; set; }

        public int? SerialNumber { get; set; }

        public byte? FirmwareVersion { get; set; }

        public Melmevo.Core.GpsEngineType GpsEngine { get; set; }

        /// <summary>
        /// The name of the VB3i S variant the unit reports, empty for other units.
        /// </summary>
        public string Vb3isVariant { get; set; }
    }
}
