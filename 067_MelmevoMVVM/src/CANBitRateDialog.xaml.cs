/*
 * A modal window that closes with a positive dialog result, either when its OK button is clicked
 * or when the lazily created SuccessAndClose action is invoked. It also keeps the selected row of
 * its results grid scrolled into view.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Melmevo.WPF.Controls;

namespace Melmevo.MVVM
{
    /// <summary>
    /// Interaction logic for CANBitRateDialog.xaml
    /// </summary>
    public partial class CANBitRateDialog : Window
    {
        public CANBitRateDialog()
        {
            InitializeComponent();
            // Each change of cell selection brings the newly selected item into view.
            ResultsDataGrid.SelectedCellsChanged += OnSelectedCellsChanged;
        }

        private void OnSelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // When the selection is cleared, SelectedItem is null and there is nothing to scroll
            // to.
            if (ResultsDataGrid.SelectedItem != null)
            {
                ResultsDataGrid.ScrollIntoView(ResultsDataGrid.SelectedItem);
            }
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private Action<object> successAndClose;

        public Action<object> SuccessAndClose
        {
            get
            {
                // The delegate is built on the first get and the same instance is returned
                // afterwards. Its parameter is ignored.
                LazyInitializer.EnsureInitialized<Action<object>>(ref successAndClose, () => new Action<object>(param =>
                {
                    DialogResult = true;
                    Close();
                }));
                return successAndClose;
            }
        }
    }
}
