using System.Collections.Generic;
using Melmevo.DataSource;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    public partial class ParsedData
    {
        /// <summary>
        /// Channels worked out from the standard ones after loading, one entry per data line.
        /// </summary>
        public class CalculatedDataSet
        {
            public List<DistanceMetres> DistanceMetres { get; set; }
            public List<TimeSeconds> ElapsedTimeSeconds { get; set; }
            public List<AccelerationG> CombinedAcceleration { get; set; }
            public List<AccelerationG> LateralAcceleration { get; set; }
            public List<AccelerationG> LongitudinalAcceleration { get; set; }
        }
    }
}
