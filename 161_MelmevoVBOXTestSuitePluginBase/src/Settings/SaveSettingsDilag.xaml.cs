/*
 * Dialog view model that passes its OK and Cancel buttons through to the calling plugin's
 * save-settings commands. Each button is enabled only when the matching plugin command's
 * CanExecute allows it. Running a button first closes this dialog through the dialog service, with
 * true for OK or false for Cancel, and then runs the plugin command with the same parameter.
 */
using Melmevo.BasicSettings;
using Melmevo.Core.Win;
using Melmevo.FileRoutines;
using Melmevo.Libraries.Common;
using Melmevo.Libraries.Common.Annotations;
using Melmevo.WPF.Utilities;
using MelmevoCommand = Melmevo.Core.MelmevoCommand;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    /// <summary>
    /// Interaction logic for SaveSettingsDialog.xaml
    /// </summary>
    [DialogView(typeof(SaveSettingsDialog))]
    public class SaveSettingsDialogViewModel
    {
        private PluginViewModelBase callingPlugin;
        private MelmevoCommand okCommand;
        private MelmevoCommand cancelCommand;

        public SaveSettingsDialogViewModel(PluginViewModelBase callingPlugin)
        {
            this.callingPlugin = callingPlugin;
        }

        public PluginViewModelBase CallingPlugin
        {
            get { return callingPlugin; }
        }

        #region Commands

        public MelmevoCommand OKCommand
        {
            get
            {
                // The command is built on first access and cached, so bindings get one instance.
                // Its CanOK reads callingPlugin, which the constructor stores without any null
                // check.
                return okCommand ?? (okCommand = new Melmevo.Core.Win.MelmevoCommand(this.OK, this.CanOK));
            }
        }

        private bool CanOK(object parameter)
        {
            return callingPlugin.SaveSettingsOKCommand.CanExecute(parameter);
        }

        private void OK(object parameter)
        {
            // The dialog is closed with a true result before the plugin's OK command runs, so that
            // command's work happens after the dialog is gone. Cancel below follows the same
            // order.
            DialogService.MyInstance.CloseDialog(this, true);
            callingPlugin.SaveSettingsOKCommand.Execute(parameter);
        }

        public MelmevoCommand CancelCommand
        {
            get
            {
                return cancelCommand ?? (cancelCommand = new Melmevo.Core.Win.MelmevoCommand(this.Cancel, this.CanCancel));
            }
        }

        private bool CanCancel(object parameter)
        {
            return callingPlugin.SaveSettingsCancelCommand.CanExecute(parameter);
        }

        private void Cancel(object parameter)
        {
            DialogService.MyInstance.CloseDialog(this, false);
            callingPlugin.SaveSettingsCancelCommand.Execute(parameter);
        }

        #endregion
    }
}
