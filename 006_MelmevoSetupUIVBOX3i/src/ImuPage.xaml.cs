/*
 * Code-behind for a WPF user control that adds no logic of its own; the constructor only loads the
 * content declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Melmevo.MVVM;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3i
{
    /// <summary>
    /// Interaction logic for ImuPage.xaml
    /// </summary>
    public partial class ImuPage : UserControl
    {
        public ImuPage()
        {
            InitializeComponent();
        }
    }
}
