namespace ObraLix
{
    /// <summary>
    /// One data record of an STR (hex record) file: its bytes, the 16-bit record address, the
    /// extended segment offset in force when it was read, and a linear offset added to the address.
    /// </summary>
    internal struct StrData
    {
        internal byte[] Data;
        internal byte DataLength;
        internal uint Address;
        internal uint Offset;
        internal uint LinearOffset;
    }
}
