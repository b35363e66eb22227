using System;
using System.IO;
using System.Linq;
using System.Windows;
using Melmevo.DataSource;
using ObraLix.ViewModels;

namespace ObraLix
{
    /// <summary>
    /// The program's start. With the "/debug" switch the update steps are logged to
    /// ObraLix.log in the temporary folder.
    /// </summary>
    public partial class App : Application
    {
        internal StreamWriter debugFile;

        /// <summary>
        /// Lets the user accept an upgrade file that does not match the connected unit.
        /// </summary>
        internal bool AllowAnyUpgradeFileInAnyUnit { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            Str.MainVM = new MainViewModel();
            if (e.Args.Any(a => string.Equals(a, "/debug", StringComparison.OrdinalIgnoreCase)))
            {
                debugFile = new StreamWriter(Path.Combine(Path.GetTempPath(), "ObraLix.log"), true) { AutoFlush = true };
            }
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            debugFile?.Dispose();
            base.OnExit(e);
        }

        internal void DebugFileWriteLine(string line)
        {
            debugFile?.WriteLine("{0:HH:mm:ss.fff} {1}", DateTime.Now, line);
        }

        internal void DebugFileWriteStartOfUpgrade(string fileName, UnitInformation unitInfo)
        {
            DebugFileWriteLine(string.Format("Upgrade {0} into unit type {1}, subtype {2}, serial {3}",
                fileName, unitInfo.UnitType, unitInfo.SubType, unitInfo.SerialNumber));
        }
    }
}
