/*
 * Pairs an address with a byte array taken once from the sequence by ToArray; null data throws.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.FileRoutines;

public struct RcfMemoryDump
{
    public readonly int Address;
    public readonly byte[] Data;

    public RcfMemoryDump(int address, IEnumerable<byte> data)
    {
        Address = address;
        Data = data.ToArray();
    }
}
