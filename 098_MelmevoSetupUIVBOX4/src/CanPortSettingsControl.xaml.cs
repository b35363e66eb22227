/*
 * Collapses every CAN port expander whose port type differs from the one just expanded. Expanding
 * a port sends its CanPortType through the default Messenger, and each registered control, the
 * sender included, checks that type.
 */
using System.Windows;
using System.Windows.Controls;
using QuaneniaSoftware.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for CanPortSettingsControl.xaml
    /// </summary>
    public partial class CanPortSettingsControl : UserControl
    {
        public CanPortSettingsControl()
        {
            InitializeComponent();
            Messenger.Default.Register<CanPortType> (this, OnPortExpanded);
        }

        ~CanPortSettingsControl()
        {
            Messenger.Default.Unregister<CanPortType>(this, OnPortExpanded);
        }


        private void OnPortExpanded(CanPortType expandedPortType)
        {
            // Controls without an ICanPortSettings DataContext ignore the message and keep their
            // state.
            if (DataContext is ICanPortSettings csSettings)
            {
                // Matching is by type, not by object, so two controls whose ports share a PortType
                // both stay open.
                if (csSettings.PortType != expandedPortType)
                {
                    portExpander.IsExpanded = false;
                }
            }
        }

        private void PortExpander_Expanded(object sender, RoutedEventArgs e)
        {
            if (sender is AnimatedExpander expander && expander.DataContext is ICanPortSettings port)
            {
                Messenger.Default.Send(port.PortType);
            }
        }
    }
}
