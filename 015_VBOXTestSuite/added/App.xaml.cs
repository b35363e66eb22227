namespace VBOXTestSuite
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;

    /// <summary>
    /// The program's start: opens the host window over its view model, which composes the test
    /// plug-ins of the Plugins folder through MEF; the window's load runs the software registration
    /// check (Melmevo.Licensing) and the start-up sequence. A second start with a data file hands the
    /// file to the running program (the window's WndProc reads it) and ends.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>The folder beside the program that holds the test plug-in assemblies.</summary>
        public const string PluginFolderName = "Plugins";

        private const int HwndBroadcast = 0xffff;

        /// <summary>The window message that tells the running program to open the file named in <see cref="InterProcessCommunicationVboFileToOpenPath"/>.</summary>
        public static readonly int WM_OPENVBOFILE = RegisterWindowMessage("WM_OPENVBOFILE");

        /// <summary>Held while the hand-over file is written or read; its creation tells whether the program already runs.</summary>
        public static Mutex VBTS_Mutex;

        /// <summary>The hand-over file that holds the path of the data file to open.</summary>
        public static readonly string InterProcessCommunicationVboFileToOpenPath = Path.Combine(Path.GetTempPath(), "VBTS_VboFileToOpen.txt");

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            string fileName = e.Args.Length > 0 ? e.Args[0] : null;
            VBTS_Mutex = new Mutex(false, "VBTS_Mutex", out bool firstInstance);
            if (!firstInstance && fileName != null)
            {
                VBTS_Mutex.WaitOne();
                File.WriteAllText(InterProcessCommunicationVboFileToOpenPath, fileName);
                VBTS_Mutex.ReleaseMutex();
                PostMessage((IntPtr)HwndBroadcast, WM_OPENVBOFILE, IntPtr.Zero, IntPtr.Zero);
                this.Shutdown();
                return;
            }

            var window = new HostWindow { DataContext = new HostWindowViewModel(fileName) };
            this.MainWindow = window;
            window.Show();
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegisterWindowMessage(string message);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
