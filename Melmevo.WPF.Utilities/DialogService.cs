using System;
using System.Linq;
using System.Windows;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Opens the window named by a view model's DialogView attribute, with the view model as its
    /// DataContext, and closes it again from the view model.
    /// </summary>
    public class DialogService
    {
        private static DialogService myInstance;

        public static DialogService MyInstance
        {
            get { return myInstance ?? (myInstance = new DialogService()); }
        }

        /// <summary>
        /// Shows the dialog of <paramref name="viewModel"/> modally, owned by the window of
        /// <paramref name="ownerViewModel"/> (or the main window), and returns its result.
        /// </summary>
        public bool? ShowDialog(object ownerViewModel, object viewModel)
        {
            var attribute = (DialogViewAttribute)Attribute.GetCustomAttribute(viewModel.GetType(), typeof(DialogViewAttribute));
            if (attribute == null)
            {
                throw new InvalidOperationException(viewModel.GetType().Name + " has no DialogView attribute.");
            }

            var window = (Window)Activator.CreateInstance(attribute.ViewType);
            window.DataContext = viewModel;
            Window owner = FindWindow(ownerViewModel) ?? Application.Current?.MainWindow;
            if (owner != null && owner != window && owner.IsLoaded)
            {
                window.Owner = owner;
            }
            return window.ShowDialog();
        }

        /// <summary>
        /// Closes the dialog shown for <paramref name="viewModel"/> (or the dialog window itself)
        /// with the given result.
        /// </summary>
        public void CloseDialog(object viewModel, bool? dialogResult)
        {
            Window window = FindWindow(viewModel);
            if (window == null)
            {
                return;
            }
            try
            {
                // Setting the result closes a window shown with ShowDialog.
                window.DialogResult = dialogResult;
                return;
            }
            catch (InvalidOperationException)
            {
                // Not shown as a dialog: closed below.
            }
            window.Close();
        }

        public MessageBoxResult ShowMessageBox(object ownerViewModel, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Window owner = FindWindow(ownerViewModel) ?? Application.Current?.MainWindow;
            return owner != null && owner.IsLoaded
                ? MessageBox.Show(owner, messageBoxText, caption, button, icon)
                : MessageBox.Show(messageBoxText, caption, button, icon);
        }

        private static Window FindWindow(object viewModelOrView)
        {
            if (viewModelOrView == null)
            {
                return null;
            }
            if (viewModelOrView is DependencyObject element)
            {
                Window window = element as Window ?? Window.GetWindow(element);
                if (window != null)
                {
                    return window;
                }
            }
            return Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => ReferenceEquals(w.DataContext, viewModelOrView));
        }
    }
}
