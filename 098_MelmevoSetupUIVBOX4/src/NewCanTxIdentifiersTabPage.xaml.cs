/*
 * Code-behind for a tab holding two animated expanders, where opening either one collapses the
 * other so that at most one stays open after a user expands one.
 */
using QuaneniaSoftware.Windows.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for NewCanTxIdentifiersTabPage.xaml
    /// </summary>
    public partial class NewCanTxIdentifiersTabPage : UserControl
    {
        public NewCanTxIdentifiersTabPage()
        {
            InitializeComponent();
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            // Nothing happens if the sender is some other control or either named expander is
            // still unassigned.
            if(sender is AnimatedExpander expanded && motorolaCanExpander != null && intelCanExpander != null)
            {
                if(expanded == motorolaCanExpander)
                {
                    intelCanExpander.IsExpanded = false;
                }
                else if(expanded == intelCanExpander)
                {
                    motorolaCanExpander.IsExpanded = false;
                }
            }
        }
    }
}
