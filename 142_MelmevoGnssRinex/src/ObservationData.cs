namespace Melmevo.Gnss.Rinex;

/// <summary>
/// Header values and records read from an observation file; every member is settable and none is
/// filled in by default.
/// </summary>
public class ObservationData
{
    /// <summary>
    /// Program name
    /// </summary>
    public string GeneratingProgram { get; set; }

    /// <summary>
    /// Run by
    /// </summary>
    public string RunBy { get; set; }

    /// <summary>
    /// The time at which the file were created
    /// </summary>
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// Observer of the file
    /// </summary>
    public string Observer { get; set; }

    /// <summary>
    /// Agency that produced the observations, stored as read from the header.
    /// </summary>
    public string Agency { get; set; }

    /// <summary>
    /// Marker Name
    /// </summary>
    public string MarkerName { get; set; }

    /// <summary>
    /// Recorder Id
    /// </summary>
    public string RecorderId { get; set; }

    /// <summary>
    /// Recorder Type
    /// </summary>
    public string RecorderType { get; set; }

    /// <summary>
    /// Recorder Version
    /// </summary>
    public string RecorderVersion { get; set; }

    /// <summary>
    /// Approximate X, Y, Z
    /// </summary>
    public Tuple<double, double, double> ApproximatePosition { get; set; }

    /// <summary>
    /// Antenna Id
    /// </summary>
    public string AntennaId { get; set; }

    /// <summary>
    /// Antenna Type
    /// </summary>
    public string AntennaType { get; set; }

    /// <summary>
    /// The delta x, y, z from antenna
    /// </summary>
    public Tuple<double, double, double> AntennaDelta { get; set; }

    /// <summary>
    /// Wavelenth Factor L1 (Optional)
    /// </summary>
    public int WavelengthFactorL1 { get; set; }
    
    /// <summary>
    /// Wavelength Factor L2 (Optional)
    /// </summary>
    public int WavelengthFactorL2 { get; set; }

    /// <summary>
    /// ObservationTypes
    /// </summary>
    public IEnumerable<Tuple<ObservationType, int>> ObservationTypes { get; set; }

    /// <summary>
    /// The time of the first observation
    /// </summary>
    public DateTime FirstObservationTime { get; set; }

    /// <summary>
    /// The time of the last observation
    /// </summary>
    public DateTime LastObservationTime { get; set; }

    /// <summary>
    /// (Optional) The list of satellites, with the Prn number, Number of Observations and Signal Strength Indicator (SSI) if present for that satellite 
    /// </summary>
    public Tuple<SatelliteSystem, int, int[]>[] Satellites { get; set; }

    /// <summary>
    /// ObservationDataRecord
    /// </summary>
    public List<ObservationDataRecord> Records { get; set; }

    /// <summary>
    /// The comment within the file
    /// </summary>
    public string Comment { get; set; }

    /// <summary>
    /// Observation interval as stored in the header; zero when it is not set.
    /// </summary>
    public double Interval { get; set; }
}
