/*
 * Code-behind for a WPF settings view whose DataGrid generates its own columns. OnColumnCreation
 * adjusts each generated column from the bound property's descriptor, using three styles that are
 * built once per control and shared by all its columns.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
    /// <summary>
    /// Interaction logic for Setting.xaml
    /// </summary>
    public partial class Setting : UserControl
    {
        readonly Style alignRight = new Style(typeof(DataGridCell))
        {
            Setters = { new Setter { Property = TextBlock.TextAlignmentProperty, Value = TextAlignment.Right } }
        };
        readonly Style alignCentre = new Style(typeof(DataGridCell))
        {
            Setters = { new Setter { Property = TextBlock.TextAlignmentProperty, Value = TextAlignment.Center } }
        };
        readonly Style header = new Style(typeof(DataGridColumnHeader))
        {
            Setters = { new Setter { Property = HorizontalContentAlignmentProperty, Value = HorizontalAlignment.Center } }
        };
        public Setting()
        {
            InitializeComponent();
        }

        #region Event Handlers
        void OnColumnCreation(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            var descriptor = e.PropertyDescriptor as System.ComponentModel.PropertyDescriptor;

            if (descriptor != null)
            {
                e.Column.Header = descriptor.DisplayName;
                e.Column.HeaderStyle = header;
                // Properties marked as not browsable still get a column, but it is hidden.
                e.Column.Visibility = descriptor.IsBrowsable ? Visibility.Visible : Visibility.Hidden;
                var alignProperty = new AlignmentAttribute(TextAlignment.Right);
                var column = e.Column as DataGridTextColumn;

                // Columns other than text columns keep only the header, header style and
                // visibility set above.
                if (column == null) return;

                // Checked with AttributeCollection.Contains against an AlignmentAttribute built
                // for right alignment. Matching columns also get a format with one decimal, a
                // minus sign for negatives and an empty cell for zero, so 3.14 shows as "3.1", -2
                // as "-2.0" and 0 as blank.
                if (descriptor.Attributes.Contains(alignProperty))
                {
                    column.CellStyle = alignRight;
                    column.Binding.StringFormat = "0.0;-0.0;''";
                }
                else
                {
                    column.CellStyle = alignCentre;
                }
            }
        }
        
        private void SettingPanel_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion
    }  
}
