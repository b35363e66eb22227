/*
 * Code-behind for a WPF user control whose constructor only loads its layout, declared in XAML,
 * through InitializeComponent.
 */
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using Melmevo.Core;

namespace Melmevo.SetupUI.VB05_100SPS
{
    /// <summary>
    /// Interaction logic for SerialOutputControl.xaml
    /// </summary>
    public partial class SerialOutputControl : UserControl
    {
        public SerialOutputControl()
        {
            InitializeComponent();
        }
    }
}
