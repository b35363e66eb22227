/*
 * Dialog view model that edits a session data object through a UserControl found by naming
 * convention next to that object's type. OK validates through the data object and closes with true
 * only when names are unique; otherwise it shows a message and keeps the dialog open. Cancel
 * closes with false. Left/right navigation goes straight to the data object, while Load and Save
 * pick a .vbses file with the Win32 file dialogs and pass its path to the data object's own
 * methods.
 */
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.Libraries.Common.Annotations;
using Melmevo.WPF.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using MelmevoCommand = Melmevo.Core.MelmevoCommand;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    /// <summary>
    /// Interaction logic for SessionDataDialog.xaml
    /// </summary>
    [DialogView(typeof(SessionDataDialog))]
    public class SessionDataViewModel
    {
        /// <summary>
        /// The extension has no leading dot. Load and Save both build their filter from it, giving
        /// "(*.vbses)|*.vbses", which shows and matches only that extension.
        /// </summary>
        internal const string SessionFileExtension = "vbses";

        SessionDataBase data;

        UserControl content;

        private MelmevoCommand okCommand;

        private MelmevoCommand cancelCommand;

        private MelmevoCommand moveLeftCommand;

        private MelmevoCommand moveRightCommand;

        private MelmevoCommand loadCommand;
        private MelmevoCommand saveCommand;

        /// <summary>
        /// The view is the type named SessionData in the namespace and assembly of data's runtime
        /// type, so for data of type A.B.MySession it looks up A.B.SessionData. If no such type
        /// exists, the lookup gives null and CreateInstance throws. If the type is not a
        /// UserControl, the cast yields null and setting DataContext throws.
        /// </summary>
        public SessionDataViewModel(SessionDataBase data)
        {
            var type = data.GetType();
            var assembly = type.Assembly;
            var sessionDataTypeName = type.Namespace + ".SessionData";
            var shouldBeUserControlAtThisPoint = assembly.GetType(sessionDataTypeName);

            var control = (UserControl)(Activator.CreateInstance(shouldBeUserControlAtThisPoint) as UserControl);
            content = control;

            // The view and the commands below work on this one data instance.
            content.DataContext = data;
            this.data = data;
        }

        public UserControl Content
        {
            get { return content; }
        }

        public bool HasLeftRightNavigation
        {
            get
            {
                return data.HasLeftRightNavigation;
            }
        }

        #region Commands

        public MelmevoCommand OKCommand
        {
            get
            {
                return okCommand ?? (okCommand = new Melmevo.Core.Win.MelmevoCommand(this.OK, this.CanOK));
            }
        }

        private bool CanOK(object parameter)
        {
            return true;
        }

        private void OK(object parameter)
        {
            bool namesUnique;
            bool hasAtLeastOneComparisonChannel;
            bool atLeastOneValidTableChannel;
            // The returned text holds the error details, and the dialog stays open when
            // namesUnique is false.
            var errors = data.ValidateMain(data?.PluginVM?.MySetting, out namesUnique, out hasAtLeastOneComparisonChannel, out atLeastOneValidTableChannel);
            if (!namesUnique)
            {
                // The message prefers the validation text and falls back to the generic
                // invalid-session message when that text is null or empty.
                MessageBoxHelper.ShowMessage(
                    (!string.IsNullOrEmpty(errors) ? errors : Properties.Resources.SessionDataInvalidMessage),
                    Properties.Resources.SessionDataValidation,
                    MessageBoxButton.OK,
                    MessageBoxImage.None,
                    MessageBoxResult.OK);
                return;
            }

            DialogService.MyInstance.CloseDialog(this, true);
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
            return true;
        }

        private void Cancel(object parameter)
        {
            DialogService.MyInstance.CloseDialog(this, false);
        }

        public MelmevoCommand MoveLeftCommand
        {
            get
            {
                // The command is created once on first access. Both execute and can-execute go to
                // the data object, so enabling and moving are decided there.
                return moveLeftCommand ?? (moveLeftCommand = new Melmevo.Core.Win.MelmevoCommand(data.OnMoveLeft, data.CanMoveLeft));
            }
        }

        public MelmevoCommand MoveRightCommand
        {
            get
            {
                return moveRightCommand ?? (moveRightCommand = new Melmevo.Core.Win.MelmevoCommand(data.OnMoveRight, data.CanMoveRight));
            }
        }

        
        public MelmevoCommand LoadCommand
        {
            get
            {
                return loadCommand ?? (loadCommand = new Melmevo.Core.Win.MelmevoCommand(Load, CanLoad));
            }
        }

        private void Load(object parameter)
        {
            var dlg = new OpenFileDialog
            {
                Filter = $"(*.{SessionFileExtension})|*.{SessionFileExtension}"
            };
            // ShowDialog returns a nullable bool, so only an explicit OK goes on to load;
            // cancelling or closing the dialog leaves data untouched.
            if (dlg.ShowDialog() == true)
            {
                data.LoadSessionDataFromFile(dlg.FileName, false, true);
            }
        }

        private bool CanLoad(object parameter)
        {
            return true;
        }

        public MelmevoCommand SaveCommand
        {
            get
            {
                return saveCommand ?? (saveCommand = new Melmevo.Core.Win.MelmevoCommand(Save, CanSave));
            }
        }

        private void Save(object parameter)
        {
            var dlg = new SaveFileDialog
            {
                Filter = $"(*.{SessionFileExtension})|*.{SessionFileExtension}"
            };
            if (dlg.ShowDialog() == true)
            {
                data.SaveSessionDataToFile(dlg.FileName, false);
            }
        }


        private bool CanSave(object parameter)
        {
            return true;
        }


        #endregion Commands
    }
}
