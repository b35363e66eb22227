using System;
using System.Collections.ObjectModel;

namespace Melmevo.LabSat.UserControls
{
    /// <summary>The receiver fix that the GPS display shows.</summary>
    public interface IGpsData
    {
        int SatsInView { get; }

        int SatsInFix { get; }

        DateTime Time { get; }

        string Date { get; }

        double Speed { get; }

        double Heading { get; }

        int LatitudeDegs { get; }

        double LatitudeMins { get; }

        string LatitudeHemisphere { get; }

        int LongitudeDegs { get; }

        double LongitudeMins { get; }

        string LongitudeHemisphere { get; }

        double Altitude { get; }

        ObservableCollection<SpaceVehicle> SvInfos { get; }
    }
}
