using System;

namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// Output types supported by SatGen.
    /// </summary>
    [Serializable()]
    public enum OutputDevice
    {
        /// <summary>
        /// Melmevo LabSat 1.
        /// </summary>
        LabSat1 = 1,
        /// <summary>
        /// Melmevo LabSat 2.
        /// </summary>
        LabSat2 = 2,
        /// <summary>
        /// Melmevo LabSat 3.
        /// </summary>
        LabSat3 = 3,
        /// <summary>
        /// Melmevo LabSat 4.
        /// </summary>
        LabSat4 = 4,
        /// <summary>
        /// Melmevo LabSat RT.
        /// </summary>
        LabSatRT = 11,
        /// <summary>
        /// Melmevo LabSat 4 RT.
        /// </summary>
        LabSat4RT = 12,

        /// <summary>
        /// Melmevo LabSat 3 Wideband.
        /// </summary>
        LabSat3W = 21,

        /// <summary>
        /// An NMEA output. 
        /// </summary>
        NMEA = 31,

        /// <summary>
        /// A KML output.
        /// </summary>
        KML = 35,

        /// <summary>
        /// A CSV output.
        /// </summary>
        CSV = 37,

        /// <summary>
        /// Melmevo TunnelSat.
        /// </summary>
        TunnelSat = 51,
    }
}
