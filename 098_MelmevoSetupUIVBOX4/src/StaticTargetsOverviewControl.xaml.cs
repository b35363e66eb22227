/*
 * Hosts the static-targets overview. Its button sends AdasVisualiserTabItem.TargetSettings through
 * the MVVM Light default messenger, and any recipient registered for that type acts on it.
 */
using GalaSoft.MvvmLight.Messaging;
using Melmevo.DataManger;
using Melmevo.VBox.Setup;
using Melmevo.WPF.Controls;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for StaticTargetsOverviewControl.xaml
    /// </summary>
    public partial class StaticTargetsOverviewControl : UserControl
    {
        public StaticTargetsOverviewControl()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(AdasVisualiserTabItem.TargetSettings);
        }
    }
}
