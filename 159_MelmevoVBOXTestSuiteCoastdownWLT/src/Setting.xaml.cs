/*
 * WPF UserControl code-behind; its constructor does nothing beyond building the XAML layout with
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.CoastdownWLTPTest;

public partial class Setting : UserControl
{
    public Setting()
    {
        InitializeComponent();
    }
}
