/*
 * WPF UserControl code-behind whose constructor only loads the control's XAML-defined content
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.CoastdownWLTPTest;

public partial class SessionData : UserControl
{
    public SessionData()
    {
        InitializeComponent();
    }
}
