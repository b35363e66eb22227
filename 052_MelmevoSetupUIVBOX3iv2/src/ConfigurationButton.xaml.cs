/*
 * User control whose code-behind only loads its XAML-defined layout in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Command;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    public partial class ConfigurationButton : UserControl
    {
        public ConfigurationButton()
        {
            this.InitializeComponent();
        }
    }
}
