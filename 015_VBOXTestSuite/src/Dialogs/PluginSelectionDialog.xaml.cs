/*
 * Code-behind for a plugin list window: a double-click on the list runs the DataContext view
 * model's OK command, but only when that command reports it can execute.
 */
using System.Windows;
using System.Windows.Input;

namespace VBOXTestSuite.Dialogs
{
    public partial class PluginSelectionDialog : Window
    {
        public PluginSelectionDialog()
        {
            this.InitializeComponent();
        }

        private void PluginsListBox_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var vm = (PluginSelectionDialogViewModel)this.DataContext;

            if (vm.OKCommand.CanExecute(null))
            {
                vm.OKCommand.Execute(null);
            }
        }
    }
}
