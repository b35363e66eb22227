/*
 * Code-behind for a WPF user control that adds no logic beyond loading its XAML-declared content
 * on construction.
 */
namespace Melmevo.SetupUI.ADC03
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : UserControl
    {
        public SettingsPage()
        {
            this.InitializeComponent();
        }
    }
}
