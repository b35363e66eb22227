/*
 * Code-behind for the recent-configurations list: clicking a row asks for that file to be loaded,
 * and its delete button asks for it to be removed after a Yes/No confirmation. Both requests go
 * out as RecentFileActionMessage through the default messenger, so the control itself neither
 * opens files nor edits the list.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FileRoutines;
using Microsoft.Win32;
using Melmevo.VBox.Setup;
using Melmevo.VBox.Setup.Properties;
using GalaSoft.MvvmLight.Messaging;

namespace Melmevo.SetupUI.VBOX3iv2
{
    public partial class RecentConfigurationsControl : UserControl
    {
        #region Initialisation

        public RecentConfigurationsControl()
        {
            InitializeComponent();
        }

        #endregion

        // Used for loading the file when the user clicks
        private void Grid_MouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            // The row's data context must be a RecentFile; anything else is ignored.
            RecentFile recentFileInfo = (sender as Grid).DataContext as RecentFile;

            if (recentFileInfo != null) Messenger.Default.Send(new RecentFileActionMessage(recentFileInfo, RecentFileAction.Load));
        }

        // Used to remove the file from the recent list
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            RecentFile recentFileInfo = (sender as Button).DataContext as RecentFile;

            if (recentFileInfo != null)
            {
                // The prompt shows only the file name, not its folder; answering No sends nothing.
                if (MessageBox.Show(String.Format(Melmevo.SetupUI.VBOX3iv2.Properties.Resources.RemoveFileFromList, Path.GetFileName(recentFileInfo.FileName)), Melmevo.SetupUI.VBOX3iv2.Properties.Resources.Confirmation, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    Messenger.Default.Send(new RecentFileActionMessage(recentFileInfo, RecentFileAction.Delete));
            }
        }
    }
}
