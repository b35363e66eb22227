/*
 * Gives the WPF text column a string ColumnGroup dependency property with a null default,
 * registered under this type's own identifier so it is distinct from the sibling columns'
 * registrations.
 */
namespace Melmevo.WPF.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Used to add an extra dependency properties to the datagrid text column.
    /// </summary>
    public class MelmevoDataGridTextColumn : DataGridTextColumn, IMelmevoDataGridColumn
    {
        /// <summary>
        /// The column group property
        /// </summary>
        public static readonly DependencyProperty ColumnGroupProperty = DependencyProperty.Register("ColumnGroup", typeof(string), typeof(MelmevoDataGridTextColumn), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the column group.
        /// </summary>
        /// <value>
        /// The column group.
        /// </value>
        public string ColumnGroup
        {
            // Unwraps the stored object with a cast, which passes null through for an unset group.
            get { return (string)this.GetValue(ColumnGroupProperty); }
            set { this.SetValue(ColumnGroupProperty, value); }
        }
    }
}
