using Melmevo.MapsLibrary.Model;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.MapsLibrary
{
    /// <summary>
    /// An helper providing the different methods for <see cref="Marker"/> object.
    /// </summary>
    public static class MarkersHelper
    {
        /// <summary>
        /// Generate marker number from system time.
        /// </summary>
        /// <returns>Returns marker number.</returns>
        public static long GenerateMarkerNum()
        {
            // One tick is 100 ns of local clock time, so later calls give larger numbers unless
            // the clock moves back.
            return System.DateTime.Now.Ticks;
        }

        /// <summary>
        /// Generate marker name from id value passed in case of marker mode, otherwise will use the waypoint name.
        /// </summary>
        /// <param name="id">Id either marker or waypoint.</param>
        /// <param name="defaultWPName">Waypoint name.</param>
        /// <returns>Returns the marker name.</returns>
        public static string GenerateMarkerName(int id, string defaultWPName)
        {
            // Id 0 gives the bare name, with null turned into "". Otherwise the id is appended
            // after a space, e.g. ("WP", 3) gives "WP 3".
            return id == 0? defaultWPName ?? "" : $"{defaultWPName} {id}";
        }

        /// <summary>
        /// Generate marker ID from marker collection passed.
        /// </summary>
        /// <param name="trajectoryMode">Trajectory Mode either marker or waypoint mode.</param>
        /// <param name="markers">Input markers.</param>
        /// <returns>Returns the marker ID.</returns>
        public static int GenerateMarkerID(TrajectoryMode trajectoryMode, IEnumerable<Marker> markers)
        {
            // Marker mode always yields 0. Waypoint mode yields the highest MarkerID plus 1, so an
            // empty list gives 1 and IDs {2, 5} give 6.
            return trajectoryMode == TrajectoryMode.Marker? 0 : (markers.OrderByDescending(m => m.MarkerID)?.FirstOrDefault()?.MarkerID ?? 0) + 1;
        }
    }
}
