/*
 * Exports the plugin's gates to a split file and imports split files back into gates, asking for a
 * file name in a dialog when none is given. Export turns each gate into a split point and saves
 * the list. A static completion event reports the result. Import loads split points through a
 * callback, which matches each point to a gate by caption or to a multiple gate and writes its two
 * coordinates. The callback then renames clashing captions, adjusts gate data against session
 * records, reports counts and refreshes the view model.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.Events;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase.CommonGraph;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using Resources = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources;

namespace Melmevo.VBOXTestSuite.PluginBase.Helpers
{
    internal class GateImportExport
    {
        private readonly SettingsBase settings;
        private readonly PluginViewModelBase viewModel;
        private const string ImportExportFileFilter = "Split Files (*.spl)|*.spl";

        public GateImportExport(SettingsBase settingsBase, PluginViewModelBase viewModelBase)
        {
            this.settings = settingsBase;
            this.viewModel = viewModelBase;
        }

        public void ExportGates(string filename = null)
        {
            if (string.IsNullOrEmpty(filename))
            {
                var saveFileDialog = new SaveFileDialog
                {
                    Filter = ImportExportFileFilter
                };
                var dialogResponse = saveFileDialog.ShowDialog();
                // A cancelled or closed dialog yields false or null, and both end the export
                // without saving anything.
                if (!dialogResponse.GetValueOrDefault())
                {
                    return;
                }

                filename = saveFileDialog.FileName;
            }

            // The event is static on SplitFile, so the handler unsubscribes itself in
            // ExportFinished. Without that, each later export would add another handler and show
            // one more message box.
            SplitFile.SaveComplete += this.ExportFinished;
            SplitFile.Save(this.settings.Gates.Select(g =>
            {
                // Only the text after the last underscore is checked. For example,
                // "Gate_StartFinish" becomes a StartFinish point, while "Gate_3" or a key with no
                // underscore and no such text becomes a Split.
                var lastKeyPart = g.Key.Split('_').Last();
                var splitType = lastKeyPart.IndexOf("StartFinish", StringComparison.InvariantCultureIgnoreCase) >= 0
                    ? SplitType.StartFinish
                    : SplitType.Split;

                // Missing coordinates are written as 0.0 instead of failing the export.
                return new SplitPoint(
                    splitType,
                    g.Caption,
                    g.LongitudeMinutes1 ?? 0.0,
                    g.LatiudeMinutes1 ?? 0.0,
                    g.LongitudeMinutes2 ?? 0.0,
                    g.LatiudeMinutes2 ?? 0.0,
                    null);
            }).ToList(), filename, true);
        }

        public void ImportGates(string filename = null)
        {
            if (string.IsNullOrEmpty(filename))
            {
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    Filter = ImportExportFileFilter,
                    CheckFileExists = true,
                    Multiselect = false
                };

                var dialogResponse = openFileDialog.ShowDialog();
                if (!dialogResponse.GetValueOrDefault())
                {
                    return;
                }

                filename = openFileDialog.FileName;
            }

            // The file is read by SplitFile, and ProcessLoadedSplits receives the result. Nothing
            // is changed here when the dialog is cancelled.
            SplitFile.Load(filename, this.ProcessLoadedSplits);
        }

        [SuppressMessage("ReSharper", "ConvertIfStatementToConditionalTernaryExpression", Justification = "Code is more readable this way.")]
        private void ExportFinished(object sender, SaveCompleteEventArgs e)
        {
            SplitFile.SaveComplete -= this.ExportFinished;
            // An empty error message picks the success text. Both texts are formatted with the
            // saved file's name.
            var message = string.Format(
                string.IsNullOrEmpty(e.ErrorMessage) ? Resources.ExportSuccess : Resources.ExportFail,
                e.TheFile.Name);
            DialogService.MyInstance.ShowMessageBox(
                this.viewModel,
                message,
                Resources.ExportGatesCaption,
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        private void ProcessLoadedSplits(SplitFile.LoadCompleteEventArgs e)
        {
            // A null list means the file held no usable splits, so the user is told and no gate is
            // touched.
            if (e.SplitPoints == null)
            {
                DialogService.MyInstance.ShowMessageBox(
                    this.viewModel,
                    string.Format(Resources.ImportNoSplitsFound, e.TheFile.Name),
                    Resources.ImportSplitsCaption,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            var availableGates = this.settings.GatesToBeCapturedMain.ToList();

            var failedGates = 0;
            var successGates = 0;

            // The selected map point is cleared while gates change and is put back after the
            // height adjustment below.
            var storedMapPoint = this.viewModel.MapVM.SelectedMapPoint;
            this.viewModel.MapVM.SelectedMapPoint = null;
            var isDistanceCapturedChanged = false;
            foreach (var sp in e.SplitPoints)
            {
                // Only a caption match sets isDistanceCapturedChanged. A point placed through the
                // multiple-gate fallback leaves that flag unchanged.
                var gateToUpdate = availableGates.FirstOrDefault(c => c.Caption == sp.Name);
                // if no gate has the given name, fall back to the first multiple gate
                if (gateToUpdate == null)
                {
                    gateToUpdate = availableGates.FirstOrDefault(g => g.MultipleGates);
                    if (gateToUpdate == null)
                    {
                        // With neither a caption match nor a multiple gate, the point is counted
                        // as failed and skipped.
                        failedGates++;
                        continue;
                    }
                }
                else
                {
                    isDistanceCapturedChanged = true;
                }

                // When MarkGate returns null, the point counts as neither a success nor a failure.
                var gate = this.viewModel.MarkGate(gateToUpdate.Key, true);
                if (gate != null)
                {
                    gate.SetFirstPoint(sp.LatitudeMinutes, sp.LongitudeMinutes, (DistanceMetres)0.0);
                    gate.SetSecondPoint(sp.LatitudeMinutesMinus10, sp.LongitudeMinutesMinus10, (DistanceMetres)0.0);
                    if (!string.IsNullOrEmpty(sp.Name))
                    {
                        var gateName = sp.Name;
                        var suffix = 0;
                        // Clashes with other gates get a numeric suffix. If "Split" and "Split1"
                        // are taken, the gate is named "Split2". The gate's own current caption
                        // never counts as a clash.
                        while (this.viewModel.Gates.Any(c => c.Caption == gateName && c != gate))
                        {
                            suffix++;
                            gateName = $"{sp.Name}{suffix}";
                        }

                        gate.Caption = gateName;
                    }

                    successGates++;
                }
            }

            // for all files, try to find the different height against a GPS height
            foreach (var sessionInfo in this.settings.Parent.SessionInfoList)
            {
                // Sessions are tried in order, and the loop stops at the first one for which
                // FixGateData reports success.
                if (OldGatesSettingsHeightHelper.Instance.FixGateData(sessionInfo.Session.GetAllRecords(), this.settings, out bool _))
                {
                    break;
                }
            }

            this.viewModel.MapVM.SelectedMapPoint = storedMapPoint;

            var message = string.Empty;
            // For example, 2 successes and 1 failure give the "many" success text, a line break,
            // then the "one" failure text.
            if (successGates > 0)
            {
                message = string.Format(
                    successGates == 1 ? Resources.ImportSuccessMessageOne : Resources.ImportSuccessMessageMany,
                    successGates);
            }

            if (failedGates > 0)
            {
                message += string.IsNullOrEmpty(message) ? string.Empty : Environment.NewLine;
                message += string.Format(
                    failedGates == 1 ? Resources.ImportFailMessageOne : Resources.ImportFailMessageMany,
                    failedGates);
            }

            DialogService.MyInstance.ShowMessageBox(
                this.viewModel,
                message,
                Resources.ImportSplitsCaption,
                MessageBoxButton.OK,
                MessageBoxImage.Information);

            this.viewModel.RefreshGatesDataSource();
            this.viewModel.RefreshDataValidationMessage();
            // A full configuration change is raised only when a gate was matched by caption and
            // sessions are loaded. Otherwise only the map gates and graph markers are refreshed.
            if (isDistanceCapturedChanged && this.viewModel.SessionInfoList.Count > 0)
            {
                this.viewModel.RaiseConfigurationChanged();
            }
            else
            {
                this.viewModel.MapVM.GatesChanged();
                this.viewModel.GraphVM.RefreshGateMarkers();
            }
        }
    }
}
