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
    }
}
