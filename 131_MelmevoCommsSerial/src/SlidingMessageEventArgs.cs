using Melmevo.Comms.Serial.Properties;
using System;

namespace Melmevo.Comms.Serial
{
	/// <summary>
	/// Event arguments used when a Message has been detected.
	/// </summary>
	internal class SlidingMessageEventArgs : EventArgs
	{
		#region Fields

		/// <summary>
		/// The title of the message.
		/// </summary>
		internal readonly string Title;

		/// <summary>
		/// The message text.
		/// </summary>
		internal readonly string Text;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SlidingMessageEventArgs"/> class.
		/// </summary>
		/// <param name="title">The title of the message.</param>
		/// <param name="text">The message text.</param>
		internal SlidingMessageEventArgs(string title, string text)
		{
			// Title and text are stored as passed, with no null or empty check, so listeners
			// should allow for either.
			this.Title = title;
			this.Text = text;
		}

		#endregion Constructors
	}
}
