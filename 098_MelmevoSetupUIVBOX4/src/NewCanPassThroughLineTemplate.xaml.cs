/*
 * Code-behind for a pass-through line template that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    public partial class NewCanPassThroughLineTemplate
    {
        public NewCanPassThroughLineTemplate()
        {
            InitializeComponent();
        }
    }
}
