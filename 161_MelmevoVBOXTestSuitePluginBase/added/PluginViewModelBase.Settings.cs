using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// The plug-in's settings: taking them, editing them in the settings dialog and the
    /// validation messages that follow from them.
    /// </summary>
    public abstract partial class PluginViewModelBase
    {
        /// <summary>Takes the settings the plug-in works with; their Parent is this plug-in.</summary>
        public void OverWriteSettings(SettingsBase settings)
        {
            mySetting = settings;
            if (mySetting != null)
            {
                mySetting.Parent = this;
            }
            RaisePropertyChanged(nameof(MySetting));
        }

        /// <summary>Opens the settings dialog; accepted settings are taken (EditOK), others restored.</summary>
        public void Edit(object parameter)
        {
            if (mySetting == null)
            {
                return;
            }
            LoadCurrentValuesToPreviousEditValues();
            if (DialogService.MyInstance.ShowDialog(this, new SettingsDialogViewModel(mySetting)) == true)
            {
                EditOK(parameter);
            }
            else
            {
                mySetting.Restore();
            }
        }

        /// <summary>The settings as edited are accepted and the plug-in follows them.</summary>
        public void EditOK(object parameter)
        {
            mySetting?.Commit();
            RaiseConfigurationChanged(this, EventArgs.Empty, false);
        }

        /// <summary>Keeps the settings as they are, so that a cancelled edit can go back to them.</summary>
        public void LoadCurrentValuesToPreviousEditValues()
        {
            mySetting?.TakeSnapShot();
        }

        /// <summary>
        /// The configuration changed: the service refreshes the channels, the marks and the
        /// validation, and the host scans the sessions (the one named, else all) again through it.
        /// </summary>
        public void RaiseConfigurationChanged(object sender = null, EventArgs e = null, bool channelSmoothingLevelChanged = false)
        {
            GetService()?.OnConfigurationChangedMain(this, channelSmoothingLevelChanged);
            RefreshDataValidationMessage();
            RaisePropertyChanged(nameof(HeadingWithParametersToDisplay));
            WeakReferenceMessenger.Default.Send(new ConfigurationChangedMessage { Sender = this, HostID = HostId, EventArgs = new ConfigurationChangedEventArgs(sender as string) });
        }

        /// <summary>
        /// Validates the gates, areas and data that the settings dialog does not check against the
        /// channels available, and keeps the message (with its command) for the plug-in's banner.
        /// </summary>
        public void RefreshDataValidationMessage()
        {
            ValidationMessages.Clear();
            MelmevoCommand command = null;
            string commandCaption = null;
            bool highPriority = false;
            string message = mySetting?.ValidateDataAndSettingsNotEnteredThruSettingsDialog(
                AvailableChannels.Where(c => c.Channel != null).Select(c => c.Channel).ToList(),
                out command, out commandCaption, out highPriority);
            DataValidationMessage = message;
            if (!string.IsNullOrEmpty(message))
            {
                ValidationMessages.Add(new ValidationMessage(message, highPriority, command, commandCaption));
            }
            RaisePropertyChanged(nameof(DataValidationMessage));
            RaisePropertyChanged(nameof(DataInValid));
            RaisePropertyChanged(nameof(ValidationMessages));
        }

        public void RefreshGatesDataSource()
        {
            RaisePropertyChanged(nameof(GatesDataSource));
        }

        public void RefreshAvailableTimeEvents()
        {
            RaisePropertyChanged(nameof(AvailableTimeEvents));
        }

        /// <summary>The user's units changed: the settings and the result grids show values again.</summary>
        public void OnUnitsChanged()
        {
            mySetting?.RefreshPassConditionModes();
            foreach (var passCondition in mySetting?.PassConditions ?? Enumerable.Empty<PassCondition>())
            {
                passCondition.RefreshUnit();
            }
            RaisePropertyChanged(nameof(HeadingWithParametersToDisplay));
        }

        /// <summary>
        /// Each gate keeps the times at which the session's runs crossed it: the times of the
        /// runs' lines that its split condition gave.
        /// </summary>
        public void SetUtcTimesOnTheGate(IEnumerable<GateSettings> gates, string sessionKey)
        {
            if (gates == null || sessionKey == null || !(this is MultipleRunsTest.MultipleRunsTestViewModel test))
            {
                return;
            }
            var grid = test.ResultGrids.FirstOrDefault(c => c.SessionKey == sessionKey);
            foreach (var gate in gates)
            {
                gate.UtcTimes.RemoveAll(c => c.sessionKey == sessionKey);
                if (grid == null || gate.Key == null)
                {
                    continue;
                }
                foreach (var line in grid.ResultItems.SelectMany(r => r.LineResults).Where(l => l.IsBelongingToLineCondition(gate.Key)))
                {
                    gate.UtcTimes.Add((sessionKey, (TimeSeconds)(double)line.GetUtcTimeIncludingDay()));
                }
            }
        }
    }
}
