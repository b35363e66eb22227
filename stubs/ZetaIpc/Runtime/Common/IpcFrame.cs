// Stands in for ZetaIpc (not served): the wire format of the stand-in. Each message is a 4-byte
// little-endian length followed by that many UTF-8 bytes; length -1 carries a null text.
using System.IO;
using System.Net;
using System.Text;

namespace ZetaIpc.Runtime.Common
{
    internal static class IpcFrame
    {
        public static void Write(Stream stream, string text)
        {
            var writer = new BinaryWriter(stream, Encoding.UTF8);
            if (text == null)
            {
                writer.Write(-1);
            }
            else
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                writer.Write(bytes.Length);
                writer.Write(bytes);
            }
            writer.Flush();
        }

        public static string Read(Stream stream)
        {
            var reader = new BinaryReader(stream, Encoding.UTF8);
            int length = reader.ReadInt32();
            if (length < 0)
                return null;
            var bytes = reader.ReadBytes(length);
            if (bytes.Length != length)
                throw new EndOfStreamException("IPC message cut short.");
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>Only the loopback address is used; a null host means 127.0.0.1.</summary>
        public static IPAddress Loopback(string host)
        {
            var address = host == null ? IPAddress.Loopback : IPAddress.Parse(host);
            if (!IPAddress.IsLoopback(address))
                throw new System.ArgumentException("Only loopback addresses are allowed: " + host, nameof(host));
            return address;
        }
    }
}
