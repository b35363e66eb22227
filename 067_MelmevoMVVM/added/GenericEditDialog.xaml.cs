using System.Windows;
using System.Windows.Input;

namespace Melmevo.MVVM
{
    /// <summary>
    /// The set-up program's window: shows its <see cref="View"/> (the connect view or the
    /// connected module's view) and the progress indicator that the views ask for through
    /// <see cref="GenericEditorCommands.ShowProgressBar"/>.
    /// </summary>
    public partial class GenericEditDialog : Window
    {
        public static readonly DependencyProperty ViewProperty =
            DependencyProperty.Register("View", typeof(object), typeof(GenericEditDialog), new FrameworkPropertyMetadata(null));

        public GenericEditDialog()
        {
            InitializeComponent();
        }

        /// <summary>The view shown in the dialog.</summary>
        public object View
        {
            get { return GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }

        private void OnShowProgressBarCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>The parameter "false" hides the indicator; anything else shows it.</summary>
        private void OnShowProgressBarExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            bool hide = string.Equals(e.Parameter as string, "false", System.StringComparison.OrdinalIgnoreCase);
            ProgressPanel.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
