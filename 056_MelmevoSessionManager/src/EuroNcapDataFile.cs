/*
 * Holds an exported data set: test description fields for the whole file and a list of runs. Each
 * run has its own metadata, channel descriptions and a jagged array of values, and
 * EuroNCAPDataHelper converts the set to and from JSON.
 */
using Melmevo.SessionManager;
using System.Collections.Generic;

namespace Melmevo.SessionManager
{
    public class EuroNcapDataFile
    {
        /// <summary>
        /// New instances default to version 2.0, and a value read from JSON replaces it.
        /// </summary>
        public string FormatVersion { get; set; } = "2.0";
        public string ExportDate { get; set; }
        public string ExportSource { get; set; }
        public int DataRateHz { get; set; }

        public string Scenario { get; set; }

        public string TypeOfTest { get; set; }

        public string Subtype { get; set; }
        public int? ImpactLocationPercent { get; set; }
        public string ImpactSide { get; set; }
        public string LaneDepartureSide { get; set; }
        public string DriverState { get; set; }
        public string NameTob2 { get; set; }

        public RobustnessLayer RobustnessLayer { get; set; }

        /// <summary>
        /// Runs and Channels start as empty lists, so callers can add to them at once.
        /// </summary>
        public List<EuroNcapRun> Runs { get; set; } = new List<EuroNcapRun>();
    }

    public class EuroNcapRun
    {
        public string Description { get; set; }
        public string Date { get; set; }
        public int Points { get; set; }
        public double StartTimeSecondsOfDay { get; set; }
        /// <summary>
        /// Nullable fields left unset are written as JSON null under the helper's default
        /// serializer settings.
        /// </summary>
        public double? TestEndSeconds { get; set; }
        public double? VutDesiredSpeedKph { get; set; }
        public double? TargetDesiredSpeedKph { get; set; }
        public double? TargetDesiredAccelMps2 { get; set; }
        public double? TargetHeadingDeg { get; set; }

        public List<EuroNcapChannel> Channels { get; set; } = new List<EuroNcapChannel>();

        public double[][] Data { get; set; }

        public string Timestamp { get; set; }
    }
}
