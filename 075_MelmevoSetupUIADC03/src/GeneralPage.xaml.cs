/*
 * Code-behind for a WPF user control; its constructor only loads the layout its XAML markup
 * declares.
 */
namespace Melmevo.SetupUI.ADC03
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for GeneralPage.xaml
    /// </summary>
    public partial class GeneralPage : UserControl
    {
        public GeneralPage()
        {
            this.InitializeComponent();
        }
    }
}
