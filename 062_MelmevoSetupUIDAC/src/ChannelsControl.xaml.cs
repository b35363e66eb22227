using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using Melmevo.MVVM;
using Melmevo.WPF.Utilities;

namespace Melmevo.SetupUI.DAC
{
    /// <summary>
    /// Interaction logic for ChannelsControl.xaml
    /// </summary>
    public partial class ChannelsControl : UserControl
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelsControl"/> class.
        /// </summary>
        public ChannelsControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Event handling
        /// <summary>
        /// Called when [add signal click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnAddSignalClick(object sender, RoutedEventArgs e)
        {
            // Only Button senders are handled; anything else does nothing.
            if (!(sender is Button))
            {
                return;
            }

            // Set the keyboard focus to the first child element that responds to this action.
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    // Deferred to idle priority so the newly added signal's editor has been
                    // created and laid out before the search; if the box is not found, focus is
                    // left alone.
                    var textBox = this.FindVisualChildren<TextBox>(int.MaxValue, false).Where(t => t.Name == "BroadcastNameTextBox").FirstOrDefault();
                    if (textBox != null)
                    {
                        textBox.Focus();
                        textBox.SelectAll();
                    }
                }),
                DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Called when [edit custom bitrate button click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnEditCustomBitrateButtonClick(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button == null)
            {
                return;
            }

            // The button's bound command runs first, before the dialog opens.
            System.Windows.Input.ICommand command = button.Command;
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }

            CANBitRateDialog dialog = new CANBitRateDialog();
            // The dialog's DataContext is bound to the view model's custom baud rate, so it
            // follows that value if the DataContext changes.
            Binding binding = new Binding("Module.CustomBaudRateViewModel");
            binding.Source = this.DataContext;
            dialog.SetBinding(FrameworkElement.DataContextProperty, binding);

            // Apply the merged dictionaries from this page to the dialog.
            foreach (ResourceDictionary dictionary in this.Resources.MergedDictionaries)
            {
                // A window does not inherit resources from this control, so the merged
                // dictionaries are copied to give the dialog the same styles.
                dialog.Resources.MergedDictionaries.Add(dictionary);
            }

            // Setting the owner keeps the modal dialog above and centred on the hosting window.
            dialog.Owner = Extensions.FindVisualParent<Window>(this, int.MaxValue);
            dialog.ShowDialog();
        }
        #endregion
    }
}
