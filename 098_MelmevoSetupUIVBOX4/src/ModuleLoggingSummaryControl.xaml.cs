using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for ModuleLoggingSummaryControl.xaml
    /// </summary>
    public partial class ModuleLoggingSummaryControl : UserControl
    {
        /// <summary>
        /// DependencyProperty for <see cref="LoggedChannels"/>
        /// </summary>
        public static readonly DependencyProperty LoggedChannelsProperty = DependencyProperty.Register(
            nameof(LoggedChannels),
            typeof(List<string>),
            typeof(ModuleLoggingSummaryControl),
            new PropertyMetadata(null));

        /// <summary>
        /// Gets and sets the channels that are being logged.
        /// </summary>
        public List<string> LoggedChannels
        {
            // The default is null, so readers must handle a missing list. Changing items inside
            // the list raises no property change; only assigning a different list does.
            get => (List<string>)GetValue(LoggedChannelsProperty);
            set => SetValue(LoggedChannelsProperty, value);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ModuleLoggingSummaryControl"/> class.
        /// </summary>
        public ModuleLoggingSummaryControl()
        {
            InitializeComponent();
        }
    }
}
