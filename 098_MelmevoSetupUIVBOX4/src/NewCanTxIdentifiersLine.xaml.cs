/*
 * Code-behind for a transmit identifiers line whose constructor only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    ///     Interaction logic for NewCanTxIdentifiersLine.xaml.
    /// </summary>
    public partial class NewCanTxIdentifiersLine
    {
        public NewCanTxIdentifiersLine()
        {
            InitializeComponent();
        }
    }
}
