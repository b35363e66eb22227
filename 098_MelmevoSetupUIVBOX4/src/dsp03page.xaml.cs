using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for Dsp03Page.xaml
    /// </summary>
    public partial class Dsp03Page : UserControl
    {
        public Dsp03Page()
        {
            // Only builds the elements declared in Dsp03Page.xaml.
            this.InitializeComponent();
        }
    }
}
