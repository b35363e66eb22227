/*
 * Code-behind that keeps the Motorola and Intel CAN expanders mutually exclusive: when either one
 * raises Expanded, the other is collapsed.
 */
using System.Windows;
using System.Windows.Controls;
using QuaneniaSoftware.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for NewCanTxIdentifiersTabPage.xaml
    /// </summary>
    public partial class NewCanTxIdentifiersTabPage : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NewCanTxIdentifiersTabPage"/> class.
        /// </summary>
        public NewCanTxIdentifiersTabPage()
        {
            this.InitializeComponent();
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            // Both named fields are null-checked, so the handler does nothing until both expanders
            // exist. A sender that is not an AnimatedExpander is ignored.
            if (sender is AnimatedExpander exp && this.motorolaCanExpander != null && this.intelCanExpander != null)
            {
                // The sender is matched by reference against the two named fields. An expanded
                // AnimatedExpander that is neither of them falls through both branches and changes
                // nothing.
                if (exp == this.motorolaCanExpander)
                {
                    ((Expander)this.intelCanExpander).IsExpanded = false;
                }
                else if (exp == this.intelCanExpander)
                {
                    ((Expander)this.motorolaCanExpander).IsExpanded = false;
                }
            }
        }
    }
}
