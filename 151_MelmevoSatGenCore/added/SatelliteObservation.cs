namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// A satellite as seen from the scenario's start point at a time: its look angles (radians), whether it
    /// is rising and above the elevation cutoff, and whether the user checked it.
    /// </summary>
    public class SatelliteObservation
    {
        public SatelliteObservation(SatelliteData satellite, double azimuth, double elevation, double elevationDifference, bool isVisible, bool isChecked)
        {
            Satellite = satellite;
            Azimuth = azimuth;
            Elevation = elevation;
            ElevationDifference = elevationDifference;
            IsVisible = isVisible;
            IsChecked = isChecked;
        }

        public SatelliteData Satellite { get; }

        public int Prn => Satellite.Prn;

        /// <summary>Whether the user selected the satellite.</summary>
        public bool Selected => Satellite.Selected;

        public double Azimuth { get; }

        public double Elevation { get; }

        /// <summary>The change of elevation over the next timeline interval.</summary>
        public double ElevationDifference { get; }

        /// <summary>True when the elevation grows.</summary>
        public bool IsAscending => ElevationDifference > 0;

        /// <summary>True when above the elevation cutoff.</summary>
        public bool IsVisible { get; }

        public bool IsChecked { get; set; }

        /// <summary>
        /// The satellite's health code as its almanac gives it (0 healthy). The look angles are computed from
        /// positions, which carry no health, so it stays 0 unless the caller sets it.
        /// </summary>
        public int Health { get; set; }
    }
}
