// Stand-in for the CANUSB adapter driver wrapper (Lawicel.CANUSB). No adapter is ever attached: none
// is listed, opening gives no handle and every call on a handle fails.
using System.Text;

namespace Lawicel
{
    public static class CANUSB
    {
        /// <summary>Result of every call made without an adapter.</summary>
        public const int ErrorNoAdapter = -1;

        public delegate void CANMsgCallbackDef(ref CANMsgCallback msg);

        public struct CANMsg
        {
            public uint id;
            public uint timestamp;
            public byte flags;
            public byte len;
            public ulong data;
        }

        public struct CANMsgCallback
        {
            public uint id;
            public uint timestamp;
            public byte flags;
            public byte len;
            public ulong data;
        }

        /// <summary>Number of adapters found: none.</summary>
        public static int canusb_getFirstAdapter(StringBuilder serialNumber, int size) { return 0; }

        public static int canusb_getNextAdapter(StringBuilder serialNumber, int size) { return ErrorNoAdapter; }

        /// <summary>Handle of the opened adapter: 0, as no adapter can be opened.</summary>
        public static uint canusb_Open(string serialNumber, string bitrate, uint acceptanceCode, uint acceptanceMask, uint flags) { return 0; }

        public static int canusb_Close(uint handle) { return ErrorNoAdapter; }

        public static int canusb_Status(uint handle) { return ErrorNoAdapter; }

        public static int canusb_Write(uint handle, ref CANMsg msg) { return ErrorNoAdapter; }

        public static int canusb_VersionInfo(uint handle, StringBuilder versionInfo) { return ErrorNoAdapter; }

        public static int canusb_setReceiveCallBack(uint handle, CANMsgCallbackDef callback) { return ErrorNoAdapter; }
    }
}
