/*
 * Holds the code-behind for a stacked frame editor that only loads its markup.
 */
namespace Melmevo.WPF.Controls.CAN.Composite
{
    public partial class StackedDataFrameEditor : DataFrameControlBase
    {
        public StackedDataFrameEditor()
        {
            InitializeComponent();
        }
    }
}
