/*
 * Window code-behind whose internal constructor first chains to the parameterless one, so the
 * markup loads before the given view model becomes the DataContext.
 */
using System.Windows;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Interaction logic for DynamicsControl.xaml
    /// </summary>
    public partial class DynamicsControl : Window
    {
        public DynamicsControl()
        {
            this.InitializeComponent();
        }

        internal DynamicsControl(DynamicsViewModel viewModel)
            : this()
        {
            this.DataContext = viewModel;
        }
    }
}
