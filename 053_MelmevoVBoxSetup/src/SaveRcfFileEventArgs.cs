/*
 * Carries the file name for an RCF save and a callback that is called with the result once the
 * save completes.
 */
using System;

namespace Melmevo.VBox.Setup
{
	public class SaveRcfFileEventArgs : EventArgs
	{
		public readonly string FileName;
		public readonly Action<RcfFileEventArgs> OnSaveComplete;

		internal SaveRcfFileEventArgs(string filename, Action<RcfFileEventArgs> onSaveComplete)
		{
			FileName = filename;
			OnSaveComplete = onSaveComplete;
		}
	}
}
