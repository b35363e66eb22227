/*
 * Code-behind for a CAN tab page with two button handlers. Adding a signal waits until the
 * dispatcher is idle, then focuses and selects the text in the broadcast-name text box. Editing a
 * custom bitrate first runs the button's command, then opens a modal bitrate dialog bound to the
 * page's Module.CustomBaudRateViewModel.
 */
using Melmevo.DataSource;
using Melmevo.MVVM;
using Melmevo.VBox.Setup;
using Melmevo.WPF.Utilities;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using static Melmevo.WPF.Utilities.Extensions;

namespace Melmevo.SetupUI.CAN02
{
    /// <summary>
    /// Interaction logic for IncomingCanTabPage.xaml.
    /// </summary>
    public partial class IncomingCanTabPage : UserControl
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="IncomingCanTabPage" /> class.
        /// </summary>
        public IncomingCanTabPage()
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region Button events

        /// <summary>
        /// Handles the on add signal click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void OnAddSignalClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button button))
            {
                return;
            }

            // Queued at ApplicationIdle so the search runs after pending layout work, letting it
            // find a text box that is not yet in the visual tree at click time.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Searches descendants at any depth and takes the first match by name; if none
                // exists, nothing is focused.
                var textBox = this.FindVisualChildren<TextBox>(int.MaxValue).Where(t => t.Name == "BroadcastNameTextBox").FirstOrDefault();
                if (textBox != null)
                {
                    textBox.Focus();
                    textBox.SelectAll();
                }
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        #endregion Button events

        private void OnEditCustomBitrateButtonClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is System.Windows.Controls.Button button))
            {
                return;
            }

            // The command runs with a null parameter, and only when it reports it can execute.
            var command = button.Command;
            if (command != null)
            {
                if (command.CanExecute(null))
                {
                    command.Execute(null);
                }
            }

            var dialog = new CANBitRateDialog();
            // The path is resolved against the page's DataContext, so the dialog edits that nested
            // view model rather than the page's own context.
            var bindingContext = new Binding("Module.CustomBaudRateViewModel");
            bindingContext.Source = this.DataContext;
            dialog.SetBinding(DataContextProperty, bindingContext);
            // The dialog is a separate window outside this visual tree, so the page's merged
            // dictionaries are copied to let it resolve the same resources.
            foreach (ResourceDictionary resource in this.Resources.MergedDictionaries)
            {
                dialog.Resources.MergedDictionaries.Add(resource);
            }

            // Owner is the nearest ancestor Window, and the dialog's result is not used.
            dialog.Owner = this.FindVisualParent<Window>();
            dialog.ShowDialog();
        }
    }
}
