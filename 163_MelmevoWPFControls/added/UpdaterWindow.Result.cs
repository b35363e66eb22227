using System;
using Melmevo.Core.Updater;

namespace Melmevo.WPF.Controls
{
    public partial class UpdaterWindow
    {
        /// <summary>
        /// The updater for a program's update check: its updates, settings and help pages.
        /// </summary>
        public UpdaterWindow(CheckForUpdates.Result result, Action shuttingDown)
            : this(result.Software, result.Settings, result.HelpPages, shuttingDown)
        {
        }
    }
}
