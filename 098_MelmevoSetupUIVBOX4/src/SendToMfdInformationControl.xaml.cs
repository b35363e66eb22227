/*
 * Information panel whose hyperlink sends the string "ChannelsSetupControl" on the default MVVM
 * Light messenger to any recipient registered for string messages.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;

namespace Melmevo.SetupUI.VBOX4;
public partial class SendToMfdInformationControl : UserControl
{
    public SendToMfdInformationControl()
    {
        InitializeComponent();
    }

    private void ChannelSetupHyperlink_Click(object sender, RoutedEventArgs e)
    {
        Messenger.Default.Send("ChannelsSetupControl");
    }
}
