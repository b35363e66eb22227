using System.Runtime.InteropServices;
using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A text field of 3 bytes in a unit's memory layout, read and written as a string: the text
    /// is cut or padded with zeros to the field, which it may fill ("100" is three digits).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 3)]
    public struct StringThreeBytes
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        private byte[] data;

        public string Data
        {
            get { return StructureFunctions.ByteArrayToString(data); }
            set { data = StructureFunctions.StringToByteArray(value, 3u, false); }
        }

        public override string ToString() => Data;
    }

    /// <summary>
    /// A text field of 5 bytes in a unit's memory layout, read and written as a string: the text
    /// is cut or padded with zeros to the field, which it may fill ("1.500" is five characters).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 5)]
    public struct StringFiveBytes
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        private byte[] data;

        public string Data
        {
            get { return StructureFunctions.ByteArrayToString(data); }
            set { data = StructureFunctions.StringToByteArray(value, 5u, false); }
        }

        public override string ToString() => Data;
    }

    /// <summary>
    /// A text field of 6 bytes in a unit's memory layout, read and written as a string: the text
    /// is cut or padded with zeros to the field, its last byte kept for the terminating zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 6)]
    public struct StringSixBytes
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        private byte[] data;

        public string Data
        {
            get { return StructureFunctions.ByteArrayToString(data); }
            set { data = StructureFunctions.StringToByteArray(value, 6u, true); }
        }

        public override string ToString() => Data;
    }

    /// <summary>
    /// A text field of 8 bytes in a unit's memory layout, read and written as a string: the text
    /// is cut or padded with zeros to the field, its last byte kept for the terminating zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 8)]
    public struct StringEightBytes
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        private byte[] data;

        public string Data
        {
            get { return StructureFunctions.ByteArrayToString(data); }
            set { data = StructureFunctions.StringToByteArray(value, 8u, true); }
        }

        public override string ToString() => Data;
    }

    /// <summary>
    /// A text field of 9 bytes in a unit's memory layout, read and written as a string: the text
    /// is cut or padded with zeros to the field, its last byte kept for the terminating zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 9)]
    public struct StringNineBytes
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        private byte[] data;

        public string Data
        {
            get { return StructureFunctions.ByteArrayToString(data); }
            set { data = StructureFunctions.StringToByteArray(value, 9u, true); }
        }

        public override string ToString() => Data;
    }

    /// <summary>
    /// A text field of 10 bytes in a unit's memory layout, read and written as a string: the text
    /// is cut or padded with zeros to the field, its last byte kept for the terminating zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 10)]
    public struct StringTenBytes
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        private byte[] data;

        public string Data
        {
            get { return StructureFunctions.ByteArrayToString(data); }
            set { data = StructureFunctions.StringToByteArray(value, 10u, true); }
        }

        public override string ToString() => Data;
    }

    /// <summary>
    /// A text field of 11 bytes in a unit's memory layout, read and written as a string: the text
    /// is cut or padded with zeros to the field, its last byte kept for the terminating zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 11)]
    public struct StringElevenBytes
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
        private byte[] data;

        public string Data
        {
            get { return StructureFunctions.ByteArrayToString(data); }
            set { data = StructureFunctions.StringToByteArray(value, 11u, true); }
        }

        public override string ToString() => Data;
    }

    /// <summary>
    /// A text field of 16 bytes in a unit's memory layout, read and written as a string: the text
    /// is cut or padded with zeros to the field, its last byte kept for the terminating zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 16)]
    public struct StringSixteenBytes
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        private byte[] data;

        public string Data
        {
            get { return StructureFunctions.ByteArrayToString(data); }
            set { data = StructureFunctions.StringToByteArray(value, 16u, true); }
        }

        public override string ToString() => Data;
    }
}
