using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for CanRoutingDiagram.xaml
    /// </summary>
    public partial class CanRoutingDiagram : UserControl
    {
        #region Public Properties, Dependency Properties

        /// <summary>
        /// Dependency property for CanBusConfiguration.
        /// </summary>
        public static readonly DependencyProperty CanBusConfigurationProperty =
            DependencyProperty.Register("CanBusConfiguration", typeof(CanBusConfiguration), typeof(CanRoutingDiagram),
                                        new FrameworkPropertyMetadata(CanBusConfiguration.RS232,
                                            FrameworkPropertyMetadataOptions.None,
                                            OnCanBusConfigurationPropertyChanged));

        /// <summary>
        /// Gets or sets the CAN bus configuration.
        /// CAN: Melmevo CAN modules can be connected to the CAN port;
        /// RS232: Melmevo CAN modules can be connected to the RS-232 port.
        /// </summary>
        /// <value>CAN bus configuration.</value>
        [Description("CAN bus configuration: Can - Melmevo CAN modules can be connected to the CAN port; Rs232 - Melmevo CAN modules can be connected to the RS-232 port. ")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public CanBusConfiguration CanBusConfiguration
        {
            get { return (CanBusConfiguration)GetValue(CanBusConfigurationProperty); }
            set { SetValue(CanBusConfigurationProperty, value); }
        }

        /// <summary>
        /// A swap happens only when the Melmevo CAN device is not already in the cell for the new
        /// value. For example, if CAN is chosen while it sits lower right, it moves lower left.
        /// Reassigning the current value does nothing.
        /// </summary>
        static void OnCanBusConfigurationPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var control = dependencyObject as CanRoutingDiagram;

            //If we're being asked to update the layout to match the selected choose    
            //then update the lower left and lower right cell appropriately.
            if (control != null && e.NewValue is CanBusConfiguration)
            {
                var newValue = (CanBusConfiguration)e.NewValue;

                if ((newValue == CanBusConfiguration.CAN && control.LowerLeftDeviceGrid.Children[0] != control.MelmevoCanBusDevice) ||
                    (newValue == CanBusConfiguration.RS232 && control.LowerRightDeviceGrid.Children[0] != control.MelmevoCanBusDevice))
                {
                    // Before the control is loaded, the blocks swap at once, so the first layout
                    // already matches the configuration.
                    control.SwapDevices(control.IsLoaded);
                }
            }
        }
        #endregion

        #region Private DeviceBlock fields
        /// <summary>
        /// These are captured when a swap starts and used only after the fade-out finishes, when
        /// the grids are rebuilt.
        /// </summary>
        private Control leftDevice;     // Bottom left DeviceBlock
        private Control rightDevice;    // Bottom right DeviceBlock
        #endregion

        #region Private storyboard objects used to animate the CAN bus changes
        private readonly Storyboard hideStoryboard = new Storyboard();
        private readonly Storyboard showStoryboard = new Storyboard();
        #endregion

        #region Public Events/Methods
        /// <summary>
        /// Initialises a new instance of Melmevo.SetupUI.VBOX4.CanRoutingDiagram class
        /// </summary>
        public CanRoutingDiagram()
        {
            InitializeComponent();
            InitializeAnimation();

            //Called to colour the 'CAN' and 'RS232' connector rings appropriately.
            //We can only do it when the layout is complete as the X and Y positions
            //need to be established first.
            this.LayoutUpdated += CanRoutingDiagram_LayoutUpdated;
        }

        /// <summary>
        /// The handler removes itself, so the rings are coloured once after the first layout pass;
        /// after that, SwapBlocksNow keeps them in step.
        /// </summary>
        private void CanRoutingDiagram_LayoutUpdated(object sender, EventArgs e)
        {
            this.LayoutUpdated -= CanRoutingDiagram_LayoutUpdated;
            // This cast assumes each lower grid holds exactly one child and that it is a
            // DeviceBlock.
            CanPort.RingBrush = ((DeviceBlock)LowerLeftDeviceGrid.Children[0]).DescriptionBackground;
            Rs232Port.RingBrush = ((DeviceBlock)LowerRightDeviceGrid.Children[0]).DescriptionBackground;
        }

        /// <summary>
        /// Sets up the fade animations used to swap the bottom left and right devices.
        /// </summary>
        private void InitializeAnimation()
        {
            NameScope.SetNameScope(this, new NameScope());
            // Both lower devices fade out over 250 ms and back in over 450 ms, so an animated swap
            // takes about 700 ms.
            var animation1 = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(250)));
            var animation2 = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(250)));
            Storyboard.SetTarget(animation1, VehicleCanBusDevice);
            Storyboard.SetTargetProperty(animation1, new PropertyPath(OpacityProperty));
            Storyboard.SetTarget(animation2, MelmevoCanBusDevice);
            Storyboard.SetTargetProperty(animation2, new PropertyPath(OpacityProperty));

            hideStoryboard.Children.Add(animation1);
            hideStoryboard.Children.Add(animation2);
            // The blocks are exchanged only after the fade-out completes, so the move happens
            // while both are invisible.
            hideStoryboard.Completed += OnHideStoryboardCompleted;

            animation1 = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(450)));
            animation2 = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(450)));
            Storyboard.SetTarget(animation1, VehicleCanBusDevice);
            Storyboard.SetTargetProperty(animation1, new PropertyPath(OpacityProperty));
            Storyboard.SetTarget(animation2, MelmevoCanBusDevice);
            Storyboard.SetTargetProperty(animation2, new PropertyPath(OpacityProperty));

            showStoryboard.Children.Add(animation1);
            showStoryboard.Children.Add(animation2);
        }

        /// <summary>
        /// Changes the CAN bus connection to the Melmevo device to the opposite of the current connection.
        /// </summary>
        public void Swap()
        {
            // Any value other than CAN switches to CAN.
            if (CanBusConfiguration == CanBusConfiguration.CAN)
                CanBusConfiguration = CanBusConfiguration.RS232;
            else
                CanBusConfiguration = CanBusConfiguration.CAN;
        }
        #endregion

        #region Private method - Cell contents manipulation
        /// <summary>
        /// Swaps the visible DeviceBlock for the CAN bus and RS232 bus devices.
        /// </summary>
        /// <param name="animate">if set to <c>true</c> Animate the swap.</param>
        private void SwapDevices(bool animate)
        {
            // The children are captured before the grids are cleared; the storyboards target these
            // same elements by reference.
            leftDevice = (Control)LowerLeftDeviceGrid.Children[0];
            rightDevice = (Control)LowerRightDeviceGrid.Children[0];

            if (animate)
            {
                hideStoryboard.Begin();
            }
            else
                SwapBlocksNow();
        }

        /// <summary>
        /// Perform the DeviceBlock swap after the fade out animation has completed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnHideStoryboardCompleted(object sender, EventArgs e)
        {
            SwapBlocksNow();
            showStoryboard.Begin();
        }

        private void SwapBlocksNow()
        {
            // Both grids are emptied before anything is added, because a WPF element can have only
            // one parent. Adding a device while it is still in the other grid would throw.
            LowerLeftDeviceGrid.Children.Clear();
            LowerRightDeviceGrid.Children.Clear();

            LowerLeftDeviceGrid.Children.Add(rightDevice);
            LowerRightDeviceGrid.Children.Add(leftDevice);

            // Each ring takes the colour of the device now on its side, so the CAN ring follows
            // the block that has just moved left.
            CanPort.RingBrush = ((DeviceBlock)rightDevice).DescriptionBackground;
            Rs232Port.RingBrush = ((DeviceBlock)leftDevice).DescriptionBackground;
        }
        #endregion
    }
}
