using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.VBox.Setup;
using Melmevo.VBox.Setup.Eeprom;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for CanHubPortControl.xaml
    /// </summary>
    public partial class CanHubPortControl : UserControl, INotifyPropertyChanged
    {
        #region Public Properties, Dependency Properties
        /// <summary>
        /// Dependency property for the CAN hub
        /// </summary>
        public static readonly DependencyProperty CanHubProperty = DependencyProperty.Register("CanHub", typeof(CanHub), typeof(CanHubPortControl),
                                                                                               new PropertyMetadata(null, OnCanHubChanged));

        /// <summary>
        /// Gets or sets the CAN hub
        /// </summary>
        public CanHub CanHub
        {
            get { return (CanHub)GetValue(CanHubProperty); }
            set { SetValue(CanHubProperty, value); }
        }
        #endregion

        #region Public Events/Methods
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyName([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// When the hub is replaced, the Mode watchers move from the old hub's ports to the new
        /// hub's ports, so ports of a discarded hub no longer drive the warning.
        /// </summary>
        private static void OnCanHubChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as CanHubPortControl;
            if(ctrl != null)
            {
                var oldHub = e.OldValue as CanHub;
                if(oldHub != null)
                {
                    oldHub.Ports.ForEach(p => p.PropertyChanged -= ctrl.CanHubPort_PropertyChanged);
                }

                var newHub = e.NewValue as CanHub;
                if(newHub != null)
                {
                    newHub.Ports.ForEach(p => p.PropertyChanged += ctrl.CanHubPort_PropertyChanged);

                    // The warning is on only when two or more ports are in output mode; one output
                    // port gives 1 > 1, which is false.
                    ctrl.MultipleCanPortsSetToOutputMode = ctrl.CanHub.Ports.Sum(p => p.Mode == CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode.MODE_OUTPUT ? 1 : 0) > 1;
                }
            }
        }

        private void CanHubPort_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Mode changes can alter the output-port count, so other port property changes
            // are ignored.
            if(string.Equals(e.PropertyName, nameof(CanHubPort.Mode)))
            {
                MultipleCanPortsSetToOutputMode = CanHub.Ports.Sum(p => p.Mode == CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode.MODE_OUTPUT ? 1 : 0) > 1;
            }
        }

        private bool multipleCanPortsSetToOutputMode = false;

        public bool MultipleCanPortsSetToOutputMode
        {
            get { return multipleCanPortsSetToOutputMode; }
            // PropertyChanged is raised on every assignment, even when the value is unchanged.
            private set
            {
                multipleCanPortsSetToOutputMode = value;
                RaisePropertyName();
            }
        }



        /// <summary>
        /// Initialises a new instance of Melmevo.SetupUI.VBOX4.CanHubPortControl class
        /// </summary>
        public CanHubPortControl()
        {
            InitializeComponent();

            // Every port control listens for CanPortType messages so that expanding one port
            // closes the others.
            Messenger.Default.Register<CanPortType>(this, OnPortExpanded);
        }
        #endregion

        #region Destructors
        /// <summary>
        /// Unregistration happens only when the finalizer runs, so until then this control keeps
        /// receiving expand messages.
        /// </summary>
        ~CanHubPortControl()
        {
            Messenger.Default.Unregister<CanPortType>(this, OnPortExpanded);
        }
        #endregion

        #region Expander Event Handlers
#pragma warning disable AvoidAsyncVoid // Avoid async void. Prefer async Task methods

        /// <summary>
        /// Handles the Expanded event of the Expander control.
        /// Issue news message to close other port Expanders.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void AnimatedExpander_Expanded(object sender, RoutedEventArgs e)
        {
            // Every registered port control, this one included, receives the expanded port's type;
            // OnPortExpanded then closes all but the matching port.
            if (sender is QuaneniaSoftware.Windows.Controls.AnimatedExpander control
                && control.DataContext is CanHubPort port)
            {
                Messenger.Default.Send(port.PortType);
            }
        }
        #endregion

        #region Button Click/Close Event Handlers

        /// <summary>
        /// Handles the Click event of the GotoCanTxbutton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private async void GotoCanTxbutton_Click(object sender, RoutedEventArgs e)
        {
            /* VBOXTOOLS-1316 (Bug): Application freeze when changing channel in table using mouse.
             * If there are any unsaved changes made to the CAN hub we need to save them now,
             * because a temporary CAN hub object will be created by the ChannelUsage/AddChannel control. */
            await System.Threading.Tasks.Task.Run(() => View.CheckForCanHubChanges());

            // Resets the channel setup page's expander selection before that page is shown.
            ChannelSetupControl.SelectedExpander = (0, 0, 0);

            // The receiver navigates by tab name, so this string must match the tab's name.
            Messenger.Default.Send<string>(nameof(ChannelSetupControl.TxIdentifiersTabItem));
        }


        /// <summary>
        /// Handles the Click event of the GotoChannelsConfigbutton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private async void GotoChannelsConfigbutton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless the DataContext is a CanHubPort, since the target page needs
            // the port type.
            if(DataContext is CanHubPort port)
            {
                /* VBOXTOOLS-1316 (Bug): Application freeze when changing channel in table using mouse.
                 * If there are any unsaved changes made to the CAN hub we need to save them now,
                 * because a temporary CAN hub object will be created by the ChannelUsage/AddChannel control. */
                await System.Threading.Tasks.Task.Run(() => View.CheckForCanHubChanges());

                ChannelSetupControl.SelectedExpander = (0, 0, 0);

                // The message is the control name and the port type separated by a space, e.g.
                // "ChannelsSetupControl Can1".
                Messenger.Default.Send<string>($"{nameof(ChannelSetupControl.ChannelsSetupControl)} {port.PortType}");
            }
        } 

        #pragma warning restore AvoidAsyncVoid
        #endregion

        #region Private methods
        /// <summary>
        /// Handles the Expanded event of the Expander control.
        /// </summary>
        /// <param name="expandedPortType">Type of expanded port.</param>
        private void OnPortExpanded(CanPortType expandedPortType)
        {
            // A control whose DataContext is not a CanHubPort ignores expand messages and stays as
            // it is.
            if (DataContext is CanHubPort controlPort)
            {
                if (controlPort.PortType != expandedPortType)
                    portExpander.IsExpanded = false; // Close other ports that are currently expanded.
            }
        } 
        #endregion
    }
}
