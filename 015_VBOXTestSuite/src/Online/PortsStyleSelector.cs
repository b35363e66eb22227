/*
 * Picks a list item style by the item's type: ports, the channel-name refresh option and the CAN
 * data option each get their own style.
 */
using System.Windows;
using System.Windows.Controls;

namespace VBOXTestSuite.Online
{
    public class PortsStyleSelector : StyleSelector
    {
        public Style PortStyle { get; set; }
        public Style SeparatorStyle { get; set; }
        public Style OnlineConnectionModeStyle { get; set; }
        public Style CANConnectionModeStyle { get; set; }
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is Port)
                return PortStyle;
            if (item is ChannelNameRefreshOption)
                return OnlineConnectionModeStyle;
            if (item is ConnectForCanDataOption)
                return CANConnectionModeStyle;
            
            // Any other item, null included, gets SeparatorStyle.
            return SeparatorStyle;
        }
    }
}
