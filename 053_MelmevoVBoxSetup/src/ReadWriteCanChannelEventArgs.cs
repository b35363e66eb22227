/*
 * Carries a read or write request for one CAN channel, with an optional config bit that is null
 * when the request does not name one.
 */
using System;

using Melmevo.Comms.Serial;

namespace Melmevo.VBox.Setup
{
	public class ReadWriteCanChannelEventArgs : EventArgs
	{
		internal readonly int Channel;
		internal readonly CanModuleConfigBits? ConfigBit;
		internal readonly ReadWriteConfig ReadWrite;

		internal ReadWriteCanChannelEventArgs(ReadWriteConfig readWrite, int channel,
			CanModuleConfigBits? configBit = null)
		{
			ReadWrite = readWrite;
			Channel = channel;
			ConfigBit = configBit;
		}
	}
}
