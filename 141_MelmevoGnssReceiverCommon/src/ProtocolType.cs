/*
 * Flag enum of byte: Tcp and Udp bits, All sets every bit.
 */
using System;

namespace Melmevo.Gnss.Receiver.Common
{
    [Flags]
    public enum ProtocolType : byte
    {
        Tcp = 1,
        Udp = 2,
        All = 255
    }
}
