/*
 * Code-behind whose button click broadcasts the PlotAdas tab item on the default messenger, where
 * OverviewControl's tab handler, when registered, switches the visualiser to that tab.
 */
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for RemoteVboxTargetSettingsOverviewControl.xaml
    /// </summary>
    public partial class RemoteVboxTargetSettingsOverviewControl : UserControl
    {
        public RemoteVboxTargetSettingsOverviewControl()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(WPF.Controls.AdasVisualiserTabItem.PlotAdas);
        }
    }
}
