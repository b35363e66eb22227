using System.Windows;
using System.Windows.Controls;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// The suite's data grid. Each column can carry a tag (the ColumnTag attached property),
    /// which the result grids use to keep the binding path of the column.
    /// </summary>
    public partial class MelmevoDataGrid : DataGrid
    {
        public static readonly DependencyProperty ColumnTagProperty =
            DependencyProperty.RegisterAttached("ColumnTag", typeof(object), typeof(MelmevoDataGrid), new PropertyMetadata(null));

        public static object GetColumnTag(DependencyObject column)
        {
            return column.GetValue(ColumnTagProperty);
        }

        public static void SetColumnTag(DependencyObject column, object value)
        {
            column.SetValue(ColumnTagProperty, value);
        }
    }
}
