using System.Windows;

namespace Melmevo.WPF.Controls
{
    public partial class MelmevoDataGrid
    {
        /// <summary>
        /// The row item the user picked while the grid selects cells (its rows are shown selected
        /// without a row selection), bindable like SelectedItem.
        /// </summary>
        public static readonly DependencyProperty SelectedItem2Property =
            DependencyProperty.Register(nameof(SelectedItem2), typeof(object), typeof(MelmevoDataGrid), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public object SelectedItem2
        {
            get => GetValue(SelectedItem2Property);
            set => SetValue(SelectedItem2Property, value);
        }
    }
}
