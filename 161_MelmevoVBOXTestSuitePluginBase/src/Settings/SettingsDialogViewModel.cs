using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.WPF.Utilities;
using MelmevoCommand = Melmevo.Core.MelmevoCommand;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    /// <summary>
    /// View Model for settings dialog
    /// </summary>
    [DialogView(typeof(SettingsDialog))]
    public class SettingsDialogViewModel
    {
        private UserControl content;
        private SettingsBase mysettings;
        private MelmevoCommand okCommand;
        private MelmevoCommand cancelCommand;
        /// <summary>
        /// Warning texts already shown by this dialog instance. The same warning text stops OK only
        /// once. Matching is by exact string.
        /// </summary>
        private readonly List<string> warnedAbout = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsDialogViewModel"/> class.
        /// </summary>
        /// <param name="settings">Settings UI element</param>
        public SettingsDialogViewModel(SettingsBase settings)
        {
            mysettings = settings;

            // Outside a WPF application no page is built, and Content stays null.
            if (Helper.IsNotWpfApplication)
            {
                return;
            }

            var settingClass = settings.GetType();
            // Expects a type named "Setting" in the settings class's own namespace and assembly.
            // If none exists, GetType gives null and CreateInstance throws. If the type is not a
            // UserControl, the next line throws.
            content = Activator.CreateInstance(settingClass.Assembly.GetType(settingClass.Namespace + ".Setting")) as UserControl;
            // The page binds straight to the settings instance passed in, not to a copy.
            content.DataContext = settings;
        }

        /// <summary>
        /// Gets the content.
        /// </summary>
        public UserControl Content => content;

        /// <summary>
        /// Gets the Ok command.
        /// </summary>
        public MelmevoCommand OKCommand
        {
            get
            {
                // Created on first access, and the same instance is returned after that.
                return okCommand ?? (okCommand = new Melmevo.Core.Win.MelmevoCommand(OK, CanOK));
            }
        }

        /// <summary>
        /// Determine if OK command can execute.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        /// <returns>Can command execute.</returns>
        private bool CanOK(object parameter)
        {
            return true;
        }

        /// <summary>
        /// OK command handler.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        private void OK(object parameter)
        {
            // Runs on every OK press, before the error and warning checks.
            mysettings.RefreshConfigurationValidity();

            // A non-empty error keeps the dialog open on every press until the error goes away.
            var errorMessage = mysettings.ValidateOnConfigurationChange();
            if (!string.IsNullOrEmpty(errorMessage))
            {
                MessageBoxHelper.ShowMessage(errorMessage, Resources.Validation, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }

            var warning = mysettings.WarningsOnConfigurationChange();
            // A new warning text blocks closing once. Pressing OK again with the same text skips
            // it and closes. A different text blocks again.
            if (!string.IsNullOrEmpty(warning) && !warnedAbout.Contains(warning))
            {
                warnedAbout.Add(warning);
                MessageBoxHelper.ShowMessage(warning, Resources.Validation, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            // A true result means the settings were accepted.
            DialogService.MyInstance.CloseDialog(this, true);
        }

        /// <summary>
        /// Gets the Cancel command.
        /// </summary>
        public MelmevoCommand CancelCommand
        {
            get
            {
                return cancelCommand ?? (cancelCommand = new Melmevo.Core.Win.MelmevoCommand(Cancel, CanCancel));
            }
        }

        /// <summary>
        /// Determine if Cancel command can execute.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        /// <returns>Can command execute.</returns>
        private bool CanCancel(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Cancel command handler.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        private void Cancel(object parameter)
        {
            // Only closes with a false result. Nothing the page changed on the settings object is
            // undone here.
            DialogService.MyInstance.CloseDialog(this, false);
        }
    }
}
