/*
 * View model and window code-behind for a cursor selection dialog. The view model wraps the
 * CursorDefinition given to it, offers every CursorDefinition.Type value with its name for
 * display, and provides OK and Cancel commands that close the dialog through DialogService with a
 * true or false result. The definition is held by reference, so edits made through
 * CurrentCursorDefinition change the caller's object, and Cancel does not undo them here.
 */
using Melmevo.Core;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    /// <summary>
    /// Links this view model to the CusorSelectionDialog window type for the dialog service.
    /// </summary>
    [DialogView(typeof(CusorSelectionDialog))]
    public class CursorSelectionDialogViewModel
    {
        #region Data

        /// <summary>
        /// Returned unchanged by CurrentCursorDefinition; it may be null if the caller passed null.
        /// </summary>
        private CursorDefinition currentCursorDefinition;

        /// <summary>
        /// Stays null until AvailableCursorDefinitions is first read, then is reused.
        /// </summary>
        private Dictionary<CursorDefinition.Type, string> availableCursorTypes;

        #region Commands

        private MelmevoCommand cancelCommand;

        private MelmevoCommand okCommand;

        #endregion

        #endregion

        #region Construction

        public CursorSelectionDialogViewModel(CursorDefinition currentCursorDefinition)
        {
            this.currentCursorDefinition = currentCursorDefinition;
        }

        #endregion

        #region Properties

        public Dictionary<CursorDefinition.Type, string> AvailableCursorDefinitions
        {
            get
            {
                if (this.availableCursorTypes == null)
                {
                    // Each enum value maps to its own name, giving the keys Cross, Circle,
                    // Triangle and Square with the values "Cross", "Circle", "Triangle" and
                    // "Square". Enum values are distinct, so ToDictionary meets no duplicate keys.
                    this.availableCursorTypes = Enum.GetValues(typeof(CursorDefinition.Type)).Cast<CursorDefinition.Type>().ToDictionary(c => c, d => d.ToString());
                }

                return this.availableCursorTypes;
            }
        }

        public CursorDefinition CurrentCursorDefinition
        {
            get
            {
                return this.currentCursorDefinition;
            }
        }
        #endregion

        #region Commands

        public MelmevoCommand CancelCommand
        {
            get
            {
                if (this.cancelCommand == null)
                {
                    // Built on first access and reused afterwards, so bindings always receive the
                    // same command object.
                    this.cancelCommand = new Melmevo.Core.Win.MelmevoCommand(this.OnClose, this.CanClose);
                }

                return this.cancelCommand;
            }
        }

        private bool CanClose(object parameter)
        {
            return true;
        }

        private void OnClose(object parameter)
        {
            // A false result tells the dialog's caller that the user cancelled.
            DialogService.MyInstance.CloseDialog(this, false);
        }

        public MelmevoCommand OKCommand
        {
            get
            {
                if (this.okCommand == null)
                {
                    this.okCommand = new Melmevo.Core.Win.MelmevoCommand(this.OnOK, this.CanOK);
                }

                return this.okCommand;
            }
        }

        private bool CanOK(object parameter)
        {
            return true;
        }

        private void OnOK(object parameter)
        {
            // A true result tells the dialog's caller that the user accepted.
            DialogService.MyInstance.CloseDialog(this, true);
        }
        #endregion
    }

    /// <summary>
    /// Interaction logic for CusorSelectionDialog.xaml
    /// </summary>
    public partial class CusorSelectionDialog : Window
    {
        public CusorSelectionDialog()
        {
            InitializeComponent();
        }
    }
}
