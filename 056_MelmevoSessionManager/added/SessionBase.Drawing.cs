using System.Collections.Generic;
using System.Drawing;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// How the session is drawn on a map: the outline of its vehicle and of the other vehicles it carries,
    /// their colours, and the style and thickness of its position trace.
    /// </summary>
    public abstract partial class SessionBase
    {
        /// <summary>
        /// True once a scan of the session has run to its end (set by the session's service); a session
        /// still being read or received is drawn as incomplete.
        /// </summary>
        public bool IsLoaded { get; internal set; }

        /// <summary>
        /// The name of the unit the session was logged with.
        /// </summary>
        public string MelmevoName => this.UnitCaption;

        /// <summary>
        /// The outline of the main vehicle, null while no vehicle dimensions are set.
        /// </summary>
        public List<VehiclePoint> VehiclePoints { get; set; }

        /// <summary>
        /// The fill colour of the main vehicle, null for the session's own colour.
        /// </summary>
        public Color? VehicleColour { get; set; }

        /// <summary>
        /// The outline, colour, trace style and segment of each other vehicle, by its name.
        /// </summary>
        public Dictionary<string, (List<VehiclePoint> vehiclePoints, Color? vehicleColour, PositionTraceStyle? positionTraceStyle, int segmentId)> OtherVehiclePoints { get; set; } = new Dictionary<string, (List<VehiclePoint> vehiclePoints, Color? vehicleColour, PositionTraceStyle? positionTraceStyle, int segmentId)>();

        /// <summary>
        /// The line style of the main vehicle's position trace.
        /// </summary>
        public PositionTraceStyle TraceStyle { get; set; }

        /// <summary>
        /// The thickness of the main vehicle's position trace.
        /// </summary>
        public int TraceThickness { get; set; } = 1;
    }
}
