/*
 * Code-behind for a WPF user control whose constructor only builds the content declared in its
 * XAML markup.
 */
namespace Melmevo.SetupUI.ADC03
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ChannelsPage.xaml
    /// </summary>
    public partial class ChannelsPage : UserControl
    {
        public ChannelsPage()
        {
            this.InitializeComponent();
        }
    }
}
