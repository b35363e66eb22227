/*
 * Backs the options dialog, which edits unit formats, the update check, and settings shared by all
 * plugins, then saves them only on OK. The constructor keeps the UnitAndFormatOptions object it is
 * given. It also takes a clone of the stored plugin settings, or a new default object, so edits do
 * not reach the saved instance until OK. Most bound properties read and write that
 * AllPluginSettings copy and raise PropertyChanged only on change. OK applies the units and plugin
 * settings, writes them with the update flag into Settings.Default, saves, and closes with true.
 * Cancel closes with false and saves nothing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using VBOXTestSuite.Persistence;
using Infralution.Localization.Wpf;

using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Utilities;

namespace VBOXTestSuite.Dialogs
{
    using System.Collections.Generic;
    using Properties;

    [DialogViewAttribute(typeof(OptionsDialog))]
    public class OptionsDialogViewModel : INotifyPropertyChanged
    {
        private MelmevoCommand cancelCommand;
        private MelmevoCommand okCommand;
        private UnitAndFormatOptions unitAndFormatOptions;
        private bool autocheckUpdates;
        private UserLevelSettingsForAllPlugins allPluginSettings;
        /// <summary>
        /// Stays false unless OK runs; it then holds whatever unitAndFormatOptions.Apply()
        /// returned.
        /// </summary>
        private bool unitsChanged = false;

        public OptionsDialogViewModel(UnitAndFormatOptions unitAndFormatOptions)
        {
            this.unitAndFormatOptions = unitAndFormatOptions;
            autocheckUpdates = Settings.Default.AutoCheckUpdates;
            // A null stored value means no plugin settings were saved yet, so a fresh default
            // object is used instead.
            allPluginSettings = Settings.Default.AllPluginsCommonSetting;
            if (allPluginSettings == null)
            {
                allPluginSettings = new UserLevelSettingsForAllPlugins();
            }
            else
            {
                // A clone is edited so that Cancel leaves the object in Settings.Default
                // untouched.
                allPluginSettings = allPluginSettings.Clone();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool DisableGpuAcceleration
        {
            get
            {
                return AllPluginSettings.DisableGpuAcceleration;
            }

            set
            {
                if (AllPluginSettings.DisableGpuAcceleration != value)
                {
                    AllPluginSettings.DisableGpuAcceleration = value;
                    PropertyChanged.Raise(this, nameof(DisableGpuAcceleration));
                    // The information box appears on every real change of the flag, in either
                    // direction, after the binding has been notified.
                    MessageBoxHelper.ShowMessage(VBOXTestSuite.Properties.Resources.VideoPlayBackGPUAccelInfo, VBOXTestSuite.Properties.Resources.Options, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
                }
            }
        }

        /// <summary>
        /// The check compares the exact culture name, so any other culture, including other English
        /// ones such as en-US, makes the option visible.
        /// </summary>
        public bool ShowReportsInEnglishOnlyVisible
        {
            // Always visible for non-english
            get { return CultureManager.UICulture.Name != "en-GB"; }
        }

        public bool ShowReportsInEnglishOnly
        {
            get
            {
                return AllPluginSettings.ShowReportsInEnglishOnly;
            }

            set
            {
                if (AllPluginSettings.ShowReportsInEnglishOnly != value)
                {
                    AllPluginSettings.ShowReportsInEnglishOnly = value;
                    PropertyChanged.Raise(this, nameof(ShowReportsInEnglishOnly));
                }
            }
        }

        public int OnlineModeMapTrailingInMinutes
        {
            get
            {
                return AllPluginSettings.OnlineModeMapTrailingInMinutes;
            }

            set
            {
                if (AllPluginSettings.OnlineModeMapTrailingInMinutes != value)
                {
                    AllPluginSettings.OnlineModeMapTrailingInMinutes = value;
                    PropertyChanged.Raise(this, nameof(OnlineModeMapTrailingInMinutes));
                }
            }
        }

        /// <summary>
        /// These three properties show one nullable bool as three radio options: true is SkipStart,
        /// null is Warn and false is ShowAll. Each setter reacts only to true, so clearing one
        /// option never changes the stored value; the newly chosen option sets it. All three names
        /// are raised so every bound control refreshes.
        /// </summary>
        public bool IsStartRecordValidationEnabledForVbb_SkipStart
        {
            get
            {
                return AllPluginSettings.IsStartRecordValidationEnabledForVbb == true;
            }

            set
            {
                if (value && AllPluginSettings.IsStartRecordValidationEnabledForVbb != true)
                {
                    AllPluginSettings.IsStartRecordValidationEnabledForVbb = true;
                    PropertyChanged.Raise(this, nameof(IsStartRecordValidationEnabledForVbb_SkipStart));
                    PropertyChanged.Raise(this, nameof(IsStartRecordValidationEnabledForVbb_Warn));
                    PropertyChanged.Raise(this, nameof(IsStartRecordValidationEnabledForVbb_ShowAll));
                }
            }
        }

        public bool IsStartRecordValidationEnabledForVbb_ShowAll
        {
            get
            {
                return AllPluginSettings.IsStartRecordValidationEnabledForVbb == false;
            }

            set
            {
                if (value && AllPluginSettings.IsStartRecordValidationEnabledForVbb != false)
                {
                    AllPluginSettings.IsStartRecordValidationEnabledForVbb = false;
                    PropertyChanged.Raise(this, nameof(IsStartRecordValidationEnabledForVbb_ShowAll));
                    PropertyChanged.Raise(this, nameof(IsStartRecordValidationEnabledForVbb_Warn));
                    PropertyChanged.Raise(this, nameof(IsStartRecordValidationEnabledForVbb_SkipStart));
                }
            }
        }

        public bool IsStartRecordValidationEnabledForVbb_Warn
        {
            get
            {
                return AllPluginSettings.IsStartRecordValidationEnabledForVbb == null;
            }

            set
            {
                // HasValue means the stored value is true or false, so a change to null (Warn) is
                // needed.
                if (value && AllPluginSettings.IsStartRecordValidationEnabledForVbb.HasValue)
                {
                    AllPluginSettings.IsStartRecordValidationEnabledForVbb = null;
                    PropertyChanged.Raise(this, nameof(IsStartRecordValidationEnabledForVbb_Warn));
                    PropertyChanged.Raise(this, nameof(IsStartRecordValidationEnabledForVbb_ShowAll));
                    PropertyChanged.Raise(this, nameof(IsStartRecordValidationEnabledForVbb_SkipStart));
                }
            }
        }

        public MelmevoCommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    cancelCommand = new Melmevo.Core.Win.MelmevoCommand(Cancel, CanCancel);
                }
                return cancelCommand;
            }
        }

        public UnitAndFormatOptions UnitAndFormatOptions
        {
            get
            {
                return unitAndFormatOptions;
            }
        }

        public UserLevelSettingsForAllPlugins AllPluginSettings
        {
            get
            {
                return allPluginSettings;
            }
        }

        /// <summary>
        /// Every read builds a new dictionary that maps each enum value to its localized text for a
        /// unit combo box. The same pattern is repeated for each unit type below.
        /// </summary>
        public Dictionary<System.Enum, string> AccelerationOptions => Enum.GetValues(typeof(AccelerationUnit)).Cast<System.Enum>().ToDictionary(c => c, c => c.LocalisedString());
        public Dictionary<System.Enum, string> AngleOptions => Enum.GetValues(typeof(AngleUnit)).Cast<System.Enum>().ToDictionary(c => c, c => c.LocalisedString());
        public Dictionary<System.Enum, string> LatLongUnitOptions => Enum.GetValues(typeof(LatLongUnit)).Cast<System.Enum>().ToDictionary(c => c, c => c.LocalisedString());
        public Dictionary<System.Enum, string> DistanceOptions => Enum.GetValues(typeof(DistanceUnit)).Cast<System.Enum>().ToDictionary(c => c, c => c.LocalisedString());
        public Dictionary<System.Enum, string> SpeedOptions => Enum.GetValues(typeof(SpeedUnit)).Cast<System.Enum>().ToDictionary(c => c, c => c.LocalisedString());
        public Dictionary<System.Enum, string> PressureOptions => Enum.GetValues(typeof(PressureUnit)).Cast<System.Enum>().ToDictionary(c => c, c => c.LocalisedString());
        /// <summary>
        /// UsTonne and UkTonne are left out of the mass choices, so the dictionary holds every
        /// other MassUnit value.
        /// </summary>
        public Dictionary<System.Enum, string> MassOptions => Enum.GetValues(typeof(MassUnit)).Cast<System.Enum>().Where(d => (MassUnit)d != MassUnit.UsTonne && ((MassUnit)d != MassUnit.UkTonne)).ToDictionary(c => c, c => c.LocalisedString());
        public Dictionary<System.Enum, string> TemperatureOptions => Enum.GetValues(typeof(TemperatureUnit)).Cast<System.Enum>().ToDictionary(c => c, c => c.LocalisedString());

        public MelmevoCommand OKCommand
        {
            get
            {
                if (okCommand == null)
                {
                    okCommand = new Melmevo.Core.Win.MelmevoCommand(OK, CanOK);
                }
                return okCommand;
            }
        }

        public bool AutoCheckUpdates
        {
            // Seeded from Settings.Default in the constructor and written back only by OK.
            get { return autocheckUpdates; }

            set
            {
                if (autocheckUpdates != value)
                {
                    if (autocheckUpdates != value)
                    {
                        autocheckUpdates = value;
                        PropertyChanged.Raise(this, nameof(AutoCheckUpdates));
                    }
                }
            }
        }

        /// <summary>
        /// Lets code in the same assembly see, after the dialog closes, whether OK applied any unit
        /// change. It stays false after Cancel.
        /// </summary>
        internal bool UnitsChanged
        {
            get { return unitsChanged; }
        }

        private bool CanCancel(object parameter)
        {
            return true;
        }

        private bool CanOK(object parameter)
        {
            return true;
        }

        private void Cancel(object parameter)
        {
            // Closes with false without touching Settings.Default, so nothing edited here is
            // stored.
            DialogService.MyInstance.CloseDialog(this, false);
        }

        private void OK(object parameter)
        {
            // Both Apply calls run before anything is stored, and the unit result is kept for
            // UnitsChanged.
            unitsChanged = unitAndFormatOptions.Apply();
            AllPluginSettings.Apply();
            Settings.Default.UnitFormatOptions = unitAndFormatOptions;
            Settings.Default.AutoCheckUpdates = autocheckUpdates;
            Settings.Default.AllPluginsCommonSetting = AllPluginSettings;
            // Save runs after all three assignments, so a single write stores them together. The
            // dialog closes only after that.
            Settings.Default.Save();
            DialogService.MyInstance.CloseDialog(this, true);
        }
    }
}
