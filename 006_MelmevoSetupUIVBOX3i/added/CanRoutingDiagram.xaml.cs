namespace Melmevo.SetupUI.VBOX3i
{
    using System.Windows;
    using System.Windows.Controls;
    using Melmevo.VBox.Setup;

    /// <summary>
    /// The CAN settings page's routing diagram; the view is not in the tree, so this is its plainest form:
    /// the CAN bus configuration it shows, and the swap its page's Swap button calls.
    /// </summary>
    public partial class CanRoutingDiagram : UserControl
    {
        public static readonly DependencyProperty CanBusConfigurationProperty =
            DependencyProperty.Register("CanBusConfiguration", typeof(CanBusConfiguration), typeof(CanRoutingDiagram),
                new FrameworkPropertyMetadata(CanBusConfiguration.Can, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public CanRoutingDiagram()
        {
            this.InitializeComponent();
        }

        public CanBusConfiguration CanBusConfiguration
        {
            get => (CanBusConfiguration)GetValue(CanBusConfigurationProperty);
            set => SetValue(CanBusConfigurationProperty, value);
        }

        /// <summary>
        /// Changes the CAN bus connection to the opposite of the current connection.
        /// </summary>
        public void Swap()
        {
            if (CanBusConfiguration == CanBusConfiguration.Can)
                CanBusConfiguration = CanBusConfiguration.Rs232;
            else
                CanBusConfiguration = CanBusConfiguration.Can;
        }
    }
}
