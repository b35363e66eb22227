/*
 * Runs the ISO/MME export as a fixed sequence on the UI thread: pick a folder, confirm overwriting
 * the fixed VBTSEuroNCAP.json file, show the context dialog, then copy the confirmed context into
 * an EuroNcapDataFile. The plugin's service then builds runs on a thread-pool task, and the file
 * is written only if at least one run was produced. Completion, an empty result and failures are
 * each reported through a message box marshalled onto the UI dispatcher. A missing plugin or a
 * cancelled dialog ends the flow without any message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using Melmevo.Core.Win;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase.Dialogs.IsoMmeExport;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.WPF.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase.IsoMmeExport
{
    // Orchestrates the ISO/MME export UI flow (folder picker, context dialog, background build)
    // so it can be shared by every plugin.
    public class IsoMmeExportService
    {
        /// <summary>
        /// Created eagerly; the private constructor leaves Instance as the only way to reach the
        /// service.
        /// </summary>
        private static readonly IsoMmeExportService instance = new IsoMmeExportService();

        public static IsoMmeExportService Instance => instance;

        private IsoMmeExportService()
        {
        }

        public void Execute(IsoMmeExportContext context)
        {
            // A null context or plugin returns before any dialog is shown.
            if (context?.Plugin == null)
            {
                return;
            }

            OpenFolderDialog folderDialog = new OpenFolderDialog
            {
                Title = Resources.IsoMmeExport_DialogTitle,
            };
            // ShowDialog returns a nullable bool, so a picker closed with either false or null
            // stops here.
            if (folderDialog.ShowDialog() != true)
            {
                return;
            }

            // The file name is fixed, so repeated exports to the same folder target the same file
            // and trigger the overwrite prompt below.
            string exportFilePath = Path.Combine(folderDialog.FolderName, "VBTSEuroNCAP.json");
            if (File.Exists(exportFilePath))
            {
                MessageBoxResult overwriteResult = MessageBoxHelper.ShowMessage(
                    Resources.IsoMmeExport_OverwritePrompt,
                    Resources.IsoMmeExport_DialogTitle,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question,
                    MessageBoxResult.OK);
                if (overwriteResult != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            // A plugin with no channel list still gets the dialog, just with an empty list.
            var channels = context.Plugin.AvailableChannels ?? new List<ChannelInfo>();
            IsoMmeExportDialogViewModel viewModel = new IsoMmeExportDialogViewModel(context, channels);
            var dialogResult = DialogService.MyInstance.ShowDialog(null, viewModel);
            if (dialogResult != true)
            {
                return;
            }

            // Must run before the data file is built, because it writes the dialog choices into
            // context, and both the property copies below and BuildIsoMmeRuns read them from
            // there.
            viewModel.ApplyToContext();

            // The "o" format gives an ISO 8601 round-trip timestamp, here in UTC.
            EuroNcapDataFile dataFile = new EuroNcapDataFile
            {
                ExportDate = DateTime.UtcNow.ToString("o"),
                ExportSource = $"VBTS {context.Plugin.GetType().Name}",
                DataRateHz = GetSessionDataRate(context.Plugin),
                Scenario = context.Scenario,
                TypeOfTest = context.TypeOfTest,
                Subtype = context.Subtype,
                ImpactLocationPercent = context.ImpactLocationPercent,
                ImpactSide = context.ImpactSide,
                NameTob2 = context.NameTob2,
                DriverState = context.DriverState,
                LaneDepartureSide = context.LaneDepartureSide,
                RobustnessLayer = context.RobustnessLayer,
            };

            // Checked on the UI thread, so the missing-service message appears before any
            // background work starts.
            PluginServiceBase service = context.Plugin.GetService();
            if (service == null)
            {
                MessageBoxHelper.ShowMessage(
                    Resources.IsoMmeExport_NoServiceAvailable,
                    Resources.IsoMmeExport_DialogTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.None,
                    MessageBoxResult.OK);
                return;
            }

            // The task is not awaited, so Execute returns while runs are built and written.
            // Exceptions from building or writing are caught inside the task and shown, rather
            // than being lost.
            Task.Run(() =>
            {
                try
                {
                    IEnumerable<EuroNcapRun> builtRuns = service.BuildIsoMmeRuns(context);
                    foreach (EuroNcapRun run in builtRuns)
                    {
                        dataFile.Runs.Add(run);
                    }

                    // An empty result writes nothing, so an existing file stays untouched even
                    // though overwriting it was confirmed.
                    if (dataFile.Runs.Count == 0)
                    {
                        ShowOnUi(() => MessageBoxHelper.ShowMessage(
                            Resources.IsoMmeExport_NoRunsToExport,
                            Resources.IsoMmeExport_DialogTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.None,
                            MessageBoxResult.OK));
                        return;
                    }

                    EuroNCAPDataHelper.Export(dataFile, exportFilePath);
                    ShowOnUi(() => MessageBoxHelper.ShowMessage(
                        Resources.IsoMmeExport_ExportComplete,
                        Resources.IsoMmeExport_DialogTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.None,
                        MessageBoxResult.OK));
                }
                catch (Exception exception)
                {
                    ShowOnUi(() => MessageBoxHelper.ShowMessage(
                        string.Format(Resources.IsoMmeExport_ExportFailed, exception.Message),
                        Resources.IsoMmeExport_DialogTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error,
                        MessageBoxResult.OK));
                }
            });
        }

        /// <summary>
        /// Uses the current session's log rate converted to int, or 100 when no session is open.
        /// </summary>
        private static int GetSessionDataRate(PluginViewModelBase plugin)
        {
            SessionBase session = plugin.CurrentSession;
            return session != null ? (int)session.LogRate : 100;
        }

        private static void ShowOnUi(Action action)
        {
            // Invoke is synchronous, so the background task waits here until the message box is
            // closed on the UI thread.
            Helper.ApplicationCurrentDispatcher.Invoke(action);
        }
    }
}
