/*
 * Holds the GPS engine object and returns the engine type, a revision string through an out
 * parameter, and extra per-engine information strings.
 */
using Melmevo.Comms.Serial;
using Melmevo.Core;
using System.Collections.Generic;

namespace Melmevo.VBox.Setup
{
    public interface IGpsEngine
    {
        GpsEngine Gps { get; set; }

        List<string> GetExtraGpsEngineInformation(GpsEngineNumber gpsEngineNumber);

        GpsEngineType GetGpsRevision(out string gpsRevision);
    }
}
