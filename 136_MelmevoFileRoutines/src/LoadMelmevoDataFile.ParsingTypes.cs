/*
 * Holds the lookup and scratch structures used while parsing data files: channel layouts for DBN
 * records, column positions for VBO records, a holder for one decoded sample, and a helper that
 * switches the current thread's decimal separator. The index classes mark absent channels with -1,
 * so parsing code can tell a missing channel from one at index zero.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using Melmevo.DataTypes;
using Melmevo.DataTypes.CAN;
using System.Collections.Concurrent;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Describes one channel in a DBN record by its index, position and size; index -1 marks a
    /// channel that is not present.
    /// </summary>
    internal struct dbnChannelData
    {
        internal int index;
        internal int size;
        internal int position;

        internal dbnChannelData(int index, int Position, int size)
        {
            this.index = index;
            this.position = Position;
            this.size = size;
        }
    }

    internal class dbnDataIndex
    {
        internal dbnChannelData Satellites = new dbnChannelData(-1, 0, 0);
        internal dbnChannelData utcTime = new dbnChannelData(-1, 0, 0);
        internal dbnChannelData latitude = new dbnChannelData(-1, 0, 0);
        internal dbnChannelData longitude = new dbnChannelData(-1, 0, 0);
        internal dbnChannelData speed = new dbnChannelData(-1, 0, 0);
        internal dbnChannelData heading = new dbnChannelData(-1, 0, 0);
        internal dbnChannelData height = new dbnChannelData(-1, 0, 0);
        internal dbnChannelData verticalVelocity = new dbnChannelData(-1, 0, 0);
        internal dbnChannelData yaw = new dbnChannelData(-1, 0, 0);
        internal dbnChannelData slip = new dbnChannelData(-1, 0, 0);
        internal dbnChannelData checksum = new dbnChannelData(-1, 0, 0);
        internal dbnChannelData[] can;
        internal int DataSize;

        /// <summary>
        /// A new struct array holds all-zero elements, which would read as present channels at
        /// index 0, so each of the 32 CAN slots is reset to index -1.
        /// </summary>
        internal dbnDataIndex()
        {
            can = new dbnChannelData[32];

            for (int i = 0; i < can.GetLength(0); i++)
            {
                can[i].index = -1;
                can[i].position = 0;
                can[i].size = 0;
            }
        }
    }

    internal class temporaryStorage
    {
        internal satellites Satellites;
        internal status statusFlags;
        internal time UTC;
        internal latitude Latitude;
        internal longitude Longitude;
        internal speed Speed;
        internal heading Heading;
        internal distance Height;
        internal speed VerticalVelocity;
        internal Acceleration GPSAcceleration;
        internal triggerEventTime TriggerEventTime;
        internal solutionType SolutionType;
        internal int aviFileIndex;
        internal int aviSyncTime;
        internal canData[] CAN;

        /// <summary>
        /// Only the CAN array is sized here, with its length taken from the caller's channel count;
        /// the other fields keep their defaults.
        /// </summary>
        internal temporaryStorage(int canChannelCount)
        {
            CAN = new canData[canChannelCount];
        }
    }

    /// <summary>
    /// Column positions for VBO data, where -1 means the column was not found; the two multipliers
    /// start at a neutral 1.0.
    /// </summary>
    internal class vboDataIndex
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
        internal int event1time = -1;
        internal int gpsSats = -1;
        internal int glonassSats = -1;
        internal int gpsLongAcc = -1;
        internal int gpsLatAcc = -1;
        internal int solutionType = -1;
        internal int aviFile = -1;
        internal int aviSyncTime = -1;
        internal List<int> can;
        internal int CAN01Yaw = -1;
        internal int CAN01Latacc = -1;

        internal vboDataIndex()
        {
            can = new List<int>();
        }
    }

    public static class CheckCulture
    {
        private static System.Globalization.CultureInfo defaultCulture =
            new System.Globalization.CultureInfo(System.Windows.Forms.Application.CurrentCulture.Name);
        /// <summary>
        /// Sets the current thread's decimal separator to the first '.' or ',' found in s and
        /// returns true; with neither, it returns false and leaves the culture alone. For example
        /// "1,234.5" picks ',' because it comes first.
        /// </summary>
        public static bool IsOK(string s)
        {
            bool found = false;
            foreach (char c in s)
            {
                if (c == '.' || c == ',')
                {
                    System.Globalization.CultureInfo customCulture;
                    customCulture = new System.Globalization.CultureInfo(System.Windows.Forms.Application.CurrentCulture.Name);
                    customCulture.NumberFormat.NumberDecimalSeparator = c.ToString();
                    System.Threading.Thread.CurrentThread.CurrentCulture = customCulture;
                    found = true;
                    break;
                }
            }
            return found;
        }
        /// <summary>
        /// Restores the culture captured from Application.CurrentCulture when the class was
        /// initialized; like IsOK, it changes only the calling thread.
        /// </summary>
        public static void ResetDefaultCulture()
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = defaultCulture;
        }
    }
}
