/*
 * User control whose button click broadcasts a message through the default MVVM Light messenger;
 * it has no other logic.
 */
#pragma warning disable CS1591

namespace Melmevo.SetupUI.VBOX3iv2
{
    using System.Windows;
    using System.Windows.Controls;
    using GalaSoft.MvvmLight.Messaging;
    using Melmevo.WPF.Controls;

    /// <summary>
    /// Interaction logic for StaticTargetsOverviewControl.xaml
    /// </summary>
    public partial class StaticTargetsOverviewControl : UserControl
    {
        public StaticTargetsOverviewControl()
        {
            this.InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Sent without a token, so only recipients registered for AdasVisualiserTabItem
            // without a token receive this default value.
            Messenger.Default.Send(default(AdasVisualiserTabItem));
        }
    }
}
