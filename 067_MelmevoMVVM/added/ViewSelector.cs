using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Melmevo.MVVM
{
    /// <summary>
    /// Shows the view of its data context (ModuleSetup's <c>View</c>: the connected module's
    /// view), or <see cref="DefaultView"/> while there is none.
    /// </summary>
    public class ViewSelector : ContentControl
    {
        public static readonly DependencyProperty DefaultViewProperty =
            DependencyProperty.Register("DefaultView", typeof(object), typeof(ViewSelector), new FrameworkPropertyMetadata(null, OnDefaultViewChanged));

        public ViewSelector()
        {
            this.BindContent();
        }

        /// <summary>The view shown while the data context has no view.</summary>
        public object DefaultView
        {
            get { return GetValue(DefaultViewProperty); }
            set { SetValue(DefaultViewProperty, value); }
        }

        private static void OnDefaultViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ViewSelector)d).BindContent();
        }

        private void BindContent()
        {
            this.SetBinding(ContentProperty, new Binding("View") { TargetNullValue = this.DefaultView, FallbackValue = this.DefaultView });
        }
    }
}
