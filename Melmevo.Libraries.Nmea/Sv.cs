namespace Melmevo.Libraries.Nmea
{
    /// <summary>One satellite in view, as a GSV sentence reports it.</summary>
    public class Sv
    {
        public int Prn { get; set; }

        public int Elevation { get; set; }

        public int Azimuth { get; set; }

        public int Snr { get; set; }

        public bool UsedInSolution { get; set; }
    }
}
