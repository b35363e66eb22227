using Melmevo.Core;

namespace Melmevo.Libraries.Adas
{
    /// <summary>
    /// Describes the type of a lane.
    /// </summary>
    public enum LaneType
    {
        /// <summary>
        /// An ordinary lane.
        /// </summary>
        [LocalizableDescription("LaneType_Lane", typeof(Properties.Resources))]
        Lane,

        /// <summary>
        /// A stop line, measured with its own separation modes.
        /// </summary>
        [LocalizableDescription("LaneType_StopLine", typeof(Properties.Resources))]
        StopLine,

        // The File Processor plug-ins' names for a lane line (018) and a solid bay line (058).
        LaneLine = Lane,
        Solid = Lane,
    }
}
