using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;

namespace Melmevo.SetupUI.VBOX3i
{
    /// <summary>
    /// Interaction logic for GeneralPage.xaml
    /// </summary>
    public partial class GeneralPage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public GeneralPage()
        {
            // Builds the nested GeneralControl and channel table, which inherit this page's
            // DataContext.
            this.InitializeComponent();
        }
    }
}
