// Stands in for Caliburn.Micro's WPF platform library (Bootstrapper<TRootModel>): only the members the
// suite calls. View models and notification come from the served Caliburn.Micro.Core.
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    /// <summary>
    /// Created as an application resource; on start-up shows the view of <typeparamref name="TRootModel"/>.
    /// </summary>
    public class Bootstrapper<TRootModel>
    {
        public Bootstrapper()
        {
            Application = Application.Current;
            if (Application != null)
            {
                Application.Startup += OnStartup;
            }
        }

        /// <summary>
        /// The application this bootstrapper runs in.
        /// </summary>
        protected Application Application { get; set; }

        /// <summary>
        /// Creates the root view model and shows its view as the main window.
        /// </summary>
        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
            var viewModel = Activator.CreateInstance(typeof(TRootModel));
            var window = (Window)LocateViewFor(viewModel);
            window.DataContext = viewModel;
            BindActions(window, viewModel);
            Application.MainWindow = window;
            window.Show();
        }

        /// <summary>
        /// By convention Foo.ViewModels.BarViewModel is shown by Foo.Views.BarView.
        /// </summary>
        private static object LocateViewFor(object viewModel)
        {
            var modelType = viewModel.GetType();
            var viewName = modelType.FullName.Replace(".ViewModels.", ".Views.");
            viewName = viewName.Substring(0, viewName.Length - "Model".Length);
            var viewType = modelType.Assembly.GetType(viewName, true);
            return Activator.CreateInstance(viewType);
        }

        /// <summary>
        /// A button named after a method of the view model runs that method, and is enabled by the
        /// view model's Can{Name} property where there is one.
        /// </summary>
        private static void BindActions(FrameworkElement view, object viewModel)
        {
            foreach (var button in LogicalTree(view).OfType<ButtonBase>().Where(b => !string.IsNullOrEmpty(b.Name)))
            {
                var method = viewModel.GetType().GetMethod(button.Name, BindingFlags.Public | BindingFlags.Instance);
                if (method == null)
                {
                    continue;
                }

                var arguments = method.GetParameters().Select(p => p.HasDefaultValue ? p.DefaultValue : null).ToArray();
                button.Click += (s, a) => method.Invoke(viewModel, arguments);
                if (viewModel.GetType().GetProperty("Can" + button.Name) != null)
                {
                    button.SetBinding(UIElement.IsEnabledProperty, new Binding("Can" + button.Name));
                }
            }
        }

        private static System.Collections.Generic.IEnumerable<DependencyObject> LogicalTree(DependencyObject parent)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
            {
                yield return child;
                foreach (var descendant in LogicalTree(child))
                {
                    yield return descendant;
                }
            }
        }
    }
}
