using System.Linq;
using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    public partial class TimeEventRenamedMessage
    {
        /// <summary>The plug-in in which the event was renamed, when the sender names it.</summary>
        public object Sender { get; set; }

        public string TimeEventKey => ConcernedTimeEvent?.Key;

        public string NewCaption => ConcernedTimeEvent?.Caption;
    }

    public partial class GraphPositionChangedByUserMessage
    {
        /// <summary>The time the cursor was moved to (of the first session).</summary>
        public double? NewStartUtcTime => EventArgs?.Positions?.FirstOrDefault()?.Time;

        /// <summary>The end of the range the cursor marks, or its time when it marks none.</summary>
        public double? NewEndUtcTime
        {
            get
            {
                var position = EventArgs?.Positions?.FirstOrDefault();
                return position == null ? null : (double?)(position.ExactHigherEndTime.HasValue ? (double)position.ExactHigherEndTime.Value : position.Time);
            }
        }
    }

    public partial class MapPositionChangedByUserMessage
    {
        public double? NewStartUtcTime => EventArgs?.Time;

        public double? NewEndUtcTime => EventArgs == null ? null : (double?)(EventArgs.ExactHigherEndTime.HasValue ? (double)EventArgs.ExactHigherEndTime.Value : EventArgs.Time);
    }

    public partial class PluginLevelSessionColourChangedMessage
    {
        public Color OldColour => EventArgs?.OldColor ?? default(Color);
    }
}
