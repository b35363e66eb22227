/*
 * Window for the about screen, bound to the view model passed in.
 */
using System.Windows;

namespace Melmevo.SatGen
{
    public partial class AboutView : Window
    {
        public AboutView(AboutViewModel viewModel)
        {
            this.DataContext = viewModel;
            this.InitializeComponent();
        }
    }
}
