using Melmevo.DataSource;
using System;

namespace Melmevo.Comms.Serial
{
	/// <summary>
	/// Event arguments used when a Serial Message has been detected.
	/// </summary>
	public class VBoxSerialMessageEventArgs : EventArgs
	{
		#region Fields

		/// <summary>
		/// An array of 'Serial Messages'.
		/// </summary>
		public readonly VBoxSerialMessage[] Data;

		private static long MessageCount = 1;

		#endregion Fields

		#region Constructors

		// Required due to static constructor.
		// http://stackoverflow.com/questions/12703306/static-constructor-for-eventargs-subclass-not-thread-safe

		/// <summary>
		/// Initializes a new instance of the <see cref="VBoxSerialMessageEventArgs"/> class.
		/// </summary>
		/// <param name="data">An array of Serial Messages for the event argument.</param>
		internal VBoxSerialMessageEventArgs(VBoxSerialMessage[] data)
		{
			// The array is stored as given, not copied, so later changes by the caller show
			// through to listeners.
			this.Data = data;
		}

		#endregion Constructors
	}

	/// <summary>
	/// A class defining two VBoxData objects (VBoxData and CanData) to allow for serial message parsing.
	/// </summary>
	public class VBoxSerialMessage
	{
		#region Fields

		/// <summary>
		/// The latest VBoxData VBox message.
		/// </summary>
		public readonly VBoxData VBox;

		/// <summary>
		/// The latest VBoxData CAN message.
		/// </summary>
		public readonly CanData Can;

		/// <summary>
		/// Count for each package.
		/// </summary>
		public readonly long Count;

		/// <summary>
		/// Shared by all instances. It starts at 1, so the first message after a reset gets Count
		/// 1.
		/// </summary>
		private static long MessageCount = 1;

		#endregion Fields

		#region Constructors
		/// <summary>
		/// The next message created after this call is numbered 1 again.
		/// </summary>
		internal static void ResetMessageCount() => MessageCount = 1;
		/// <summary>
		/// Initializes a new instance of the <see cref="VBoxSerialMessage"/> class.
		/// </summary>
		/// <param name="vbox">A VBoxData object</param>
		/// <param name="can">A CanData object</param>
		internal VBoxSerialMessage(VBoxData vbox, CanData can)
		{
			this.VBox = vbox.Clone();
			this.Can = can.Clone();

			// Post-increment: this message takes the current count and the next one gets one more,
			// giving 1, 2, 3 after a reset.
			this.Count = MessageCount++;
		}

		#endregion Constructors
	}
}
