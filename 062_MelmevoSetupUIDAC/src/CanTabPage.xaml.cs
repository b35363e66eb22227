using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Melmevo.DataSource;
using Melmevo.MVVM;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.DAC
{
    /// <summary>
    /// Interaction logic for CanTabPage.xaml
    /// </summary>
    public partial class CanTabPage : UserControl
    {
        #region Properties
        #region Normal properties

        /// <summary>
        /// Gets or sets the edited CAN signal.
        /// </summary>
        /// <value>
        /// The edited channel.
        /// </value>
        [Description("The edited CAN signal")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DacCanChannel EditedSignal
        {
            get { return (DacCanChannel)GetValue(EditedSignalProperty); }
            set { SetValue(EditedSignalProperty, value); }
        }

        #endregion
        #endregion

        /// <summary>
        /// Identifies the <see cref="EditedSignal"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EditedSignalProperty = DependencyProperty.Register(
            "EditedSignal",
            typeof(DacCanChannel),
            typeof(CanTabPage),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CanTabPage"/> class.
        /// </summary>
        public CanTabPage()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handling
        /// <summary>
        /// Called when [database click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnDatabaseClick(object sender, RoutedEventArgs e)
        {
            // Only the database picker part of the dialog is used, so the channel properties and
            // definition sections are hidden.
            CANChannelPropertiesDialog dlg = new CANChannelPropertiesDialog();
            dlg.ShowChannelProperties = false;
            dlg.ShowChannelDefinition = false;
            dlg.DataContext = this.DataContext;

            // The dialog edits a temporary copy, so cancelling leaves EditedSignal unchanged; the
            // filter passed here rejects every value.
            VciChannel channel = new VciChannel(0, _ => false);
            channel.Copy(EditedSignal);
            dlg.EditedChannel = channel;
            // Live data is requested only while the dialog is open so signals can be previewed
            // from the bus.
            var ctrl = this.DataContext as ILiveData;
            if (ctrl != null)
            {
                ctrl.IsLiveDataRequired = true;
            }

            // Copy back only on OK; any other result, including closing the window, discards the
            // edits.
            if (dlg.ShowDialog() == true)
            {
                // Transfer the properties to this channel.
                EditedSignal.Copy(dlg.EditedChannel as ICanSignal);
            }

            // This runs after the dialog closes whatever its result, so live data is switched off
            // again.
            if (ctrl != null)
            {
                ctrl.IsLiveDataRequired = false;
            }
        }

        /// <summary>
        /// Called when [clear data click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnClearDataClick(object sender, RoutedEventArgs e)
        {
            // Resets to a neutral definition: identity scaling (scale 1, offset 0), a standard
            // identifier and one data byte with zero length. EditedSignal must be set before this
            // runs.
            EditedSignal.Identifier = 0;
            EditedSignal.Name = string.Empty;
            EditedSignal.Units = string.Empty;
            EditedSignal.DataLengthCode = 1;
            EditedSignal.Scale = 1;
            EditedSignal.Offset = 0;
            EditedSignal.IsExtended = false;
            EditedSignal.StartBit = 0;
            EditedSignal.Length = 0;
            EditedSignal.IsEncrypted = false;
        }
        #endregion
    }
}
