/*
 * When the tab item turns from hidden to shown, the settings tab is selected. A visibility value
 * that is not a bool counts as false, and a change from shown to hidden does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for ImuControl.xaml
    /// </summary>
    public partial class ImuControl : UserControl
    {
        public ImuControl()
        {
            InitializeComponent();
        }

        private void TabItem_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool oldValue = e.OldValue is bool ? (bool)e.OldValue : false;
            bool newValue = e.NewValue is bool ? (bool)e.NewValue : false;
            if(!oldValue && newValue)
            {
                SettingsTabItem.IsSelected = true;
            }
        }
    }
}
