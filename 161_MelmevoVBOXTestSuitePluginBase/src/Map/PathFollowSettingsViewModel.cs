/*
 * Backs a dialog for editing path-follow settings: the constructor takes a clone of the parent map
 * area's settings, and every edit goes to that clone, which is exposed through Settings. The
 * colour command round-trips the predict-ahead colour through a Windows Forms colour picker. Close
 * and OK both ask the shared dialog service to close this view model's dialog, passing false and
 * true respectively as the dialog result.
 */
using System;
using System.Windows.Forms;
using Melmevo.Core;
using Melmevo.WPF.Utilities;
namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    [DialogView(typeof(PathFollowSettingsDialog))]
    public class PathFollowSettingsViewModel
    {
        private MapAreaViewModel parent;
        private PathFollowSettings settings;

        private MelmevoCommand changeColourCommand;
        private MelmevoCommand closeCommand;
        private MelmevoCommand okCommand;

        public PathFollowSettingsViewModel(MapAreaViewModel parent)
        {
            this.parent = parent;
            // Editing a clone means nothing in this class changes the parent's pathFollowSettings
            // object.
            this.settings = parent.pathFollowSettings.Clone();
        }

        public PathFollowSettings Settings { get { return this.settings; } }

        #region Change Colour Command
        /// <summary>
        /// Created lazily on first access and then cached, so every binding gets the same command
        /// instance; the same pattern is used for CloseCommand and OKCommand.
        /// </summary>
        public MelmevoCommand ChangeColourCommand
        {
            get
            {
                if (this.changeColourCommand == null)
                {
                    this.changeColourCommand = new Melmevo.Core.Win.MelmevoCommand(ChangeColour, CanChangeColour);
                }
                return this.changeColourCommand;
            }
        }

        private bool CanChangeColour(object parameter)
        {
            return true;
        }

        private void ChangeColour(Object parameter)
        {
            System.Windows.Forms.ColorDialog colorDialog = new System.Windows.Forms.ColorDialog();
            // The Windows Forms picker works with System.Drawing.Color, so the WPF colour is
            // copied channel by channel with alpha kept.
            colorDialog.Color = System.Drawing.Color.FromArgb(this.settings.PredictAheadColor.A, this.settings.PredictAheadColor.R, this.settings.PredictAheadColor.G, this.settings.PredictAheadColor.B);

            // If the picker is cancelled, the stored colour is left unchanged.
            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The chosen colour is converted back to a WPF colour, again channel by channel.
                this.settings.PredictAheadColor = System.Windows.Media.Color.FromArgb(colorDialog.Color.A, colorDialog.Color.R, colorDialog.Color.G, colorDialog.Color.B);
            }
        }
        #endregion

        #region CloseCommand
        public MelmevoCommand CloseCommand
        {
            get
            {
                if (this.closeCommand == null)
                {
                    this.closeCommand = new Melmevo.Core.Win.MelmevoCommand(OnClose, CanClose);
                }
                return this.closeCommand;
            }
        }


        private bool CanClose(object parameter)
        {
            return true;
        }

        private void OnClose(Object parameter)
        {
            // Passes false as the dialog result.
            DialogService.MyInstance.CloseDialog(this, false);
        }

        #endregion

        #region OKCommand
        public MelmevoCommand OKCommand
        {
            get
            {
                if (this.okCommand == null)
                {
                    this.okCommand = new Melmevo.Core.Win.MelmevoCommand(OnOK, CanOK);
                }
                return this.okCommand;
            }
        }


        private bool CanOK(object parameter)
        {
            return true;
        }

        private void OnOK(Object parameter)
        {
            // Passes true as the dialog result, which is the only difference from OnClose.
            DialogService.MyInstance.CloseDialog(this, true);
        }
        #endregion
    }
}
