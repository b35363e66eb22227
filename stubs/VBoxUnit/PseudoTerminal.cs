// Stand-in for the serial line of a VBOX unit: a Linux pseudo-terminal whose other end (the
// slave, /dev/pts/N) a program opens as its serial port, optionally under a serial device name
// (a link such as /dev/ttyUSB...) that the system's port list shows.
using System;
using System.Runtime.InteropServices;

namespace VBoxUnit
{
    internal sealed class PseudoTerminal : IDisposable
    {
        private const int O_RDWR = 2;
        private const int O_NOCTTY = 0x100;
        private const short POLLIN = 1;
        private const int TCSANOW = 0;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int Fd;
            public short Events;
            public short Revents;
        }

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] private static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern int poll([In, Out] PollFd[] fds, uint count, int timeout);
        [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int symlink(string target, string link);
        [DllImport("libc", SetLastError = true)] private static extern int unlink(string path);

        private readonly int master;
        private readonly int slave;
        private readonly string link;

        public PseudoTerminal(string linkName)
        {
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
            {
                throw new InvalidOperationException("No pseudo-terminal: error " + Marshal.GetLastWin32Error());
            }
            SlaveName = Marshal.PtrToStringAnsi(ptsname(master));

            // The slave stays open here too, so the line lives on between the program's opens, and
            // is raw: no echo, no line editing.
            slave = open(SlaveName, O_RDWR | O_NOCTTY);
            var termios = new byte[256];
            tcgetattr(slave, termios);
            cfmakeraw(termios);
            tcsetattr(slave, TCSANOW, termios);

            if (!string.IsNullOrEmpty(linkName))
            {
                unlink(linkName);
                if (symlink(SlaveName, linkName) != 0)
                {
                    throw new InvalidOperationException("Cannot make the port name " + linkName + ": error " + Marshal.GetLastWin32Error());
                }
                link = linkName;
            }
        }

        public string SlaveName { get; }

        /// <summary>The name a program opens: the link when one was made, else the slave.</summary>
        public string PortName => link ?? SlaveName;

        /// <summary>
        /// The bytes that arrived within the timeout; empty when none did.
        /// </summary>
        public byte[] Read(int timeoutMilliseconds)
        {
            var fds = new[] { new PollFd { Fd = master, Events = POLLIN } };
            if (poll(fds, 1, timeoutMilliseconds) <= 0 || (fds[0].Revents & POLLIN) == 0)
            {
                return new byte[0];
            }
            var buffer = new byte[4096];
            int count = (int)read(master, buffer, (IntPtr)buffer.Length);
            if (count <= 0)
            {
                return new byte[0];
            }
            Array.Resize(ref buffer, count);
            return buffer;
        }

        public void Write(byte[] data) => write(master, data, (IntPtr)data.Length);

        public void Dispose()
        {
            if (link != null)
            {
                unlink(link);
            }
            close(slave);
            close(master);
        }
    }
}
