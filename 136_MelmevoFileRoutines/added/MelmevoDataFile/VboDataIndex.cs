using System.Collections.Generic;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    /// <summary>
    /// Column (or channel) index of each standard channel in a data file; -1 when the file does not
    /// hold it. Multipliers turn the file's units into the stored ones.
    /// </summary>
    internal class VboDataIndex
    {
        internal int sats = -1;
        internal int utcTime = -1;
        internal int latitude = -1;
        internal int longitude = -1;
        internal int speed = -1;
        internal double speedMultiplier = 1.0;
        internal int heading = -1;
        internal int height = -1;
        internal int verticalVelocity = -1;
        internal double verticalVelocityMultiplier = 1.0;
        internal int speedQuality = -1;
        internal double speedQualityMultiplier = 1.0;
        internal int event1time = -1;
        internal int gpsSats = -1;
        internal int glonassSats = -1;
        internal int gpsLongAcc = -1;
        internal int gpsLatAcc = -1;
        internal int solutionType = -1;
        internal int aviFile = -1;
        internal int aviSyncTime = -1;
        internal List<int> can = new List<int>();
    }
}
