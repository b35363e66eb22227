/*
 * Immutable description of one kind of time event: an id, a caption and a colour, optionally with
 * whether several events of the type may exist and two button image strings.
 */
using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.PluginBase
{
	public class TimeEventType
	{
		public TimeEventType(string timeEventTypeId, string timeEventTypeCaption, Color color)
		{
			TimeEventTypeId = timeEventTypeId;
			TimeEventTypeCaption = timeEventTypeCaption;
			EventColor = color;
		}

		public TimeEventType(string timeEventTypeId, string timeEventTypeCaption, Color color, bool allowMultipleEvents, string timeEventImageInButton16, string timeEventImageInButton32)
		: this(timeEventTypeId, timeEventTypeCaption, color)
		{
			TimeEventImageInButton16 = timeEventImageInButton16;
			TimeEventImageInButton32 = timeEventImageInButton32;
			AllowMultipleTimeEvents = allowMultipleEvents;
		}

		public string TimeEventTypeId { get; }
		public string TimeEventTypeCaption { get; }
		public Color EventColor { get; }
		/// <summary>
		/// Defaults to true, so the three-argument constructor allows multiple events and leaves
		/// both image properties null.
		/// </summary>
		public bool AllowMultipleTimeEvents { get; } = true;
		public string TimeEventImageInButton16 { get; }
		public string TimeEventImageInButton32 { get; }
	}
}
