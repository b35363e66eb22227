using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Geodetics;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    /// <summary>
    /// Raised when a data file load ends; ParsedData is null for a cancelled or failed load.
    /// </summary>
    public class LoadCompleteEventArgs : EventArgs
    {
        public LoadCompleteEventArgs(ParsedData parsedData)
        {
            ParsedData = parsedData;
        }

        public ParsedData ParsedData { get; }

        /// <summary>
        /// The positions of a circuit file, in file order (its latitude and longitude in minutes
        /// as degrees); null when the load failed or the file has no positions.
        /// </summary>
        public List<Geodetic> CirFileData
        {
            get
            {
                var latitudes = ParsedData?.Data?.LatitudeMinutes;
                var longitudes = ParsedData?.Data?.LongitudeMinutes;
                if (latitudes == null || longitudes == null)
                {
                    return null;
                }
                return latitudes.Zip(longitudes, (lat, lon) => Geodetic.FromDegrees((double)lat / 60, (double)lon / 60, 0)).ToList();
            }
        }
    }
}
