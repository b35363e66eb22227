/*
 * A window that edits one channel object inside an IEditableObject transaction. Assigning
 * EditedChannel calls CancelEdit on the previous object and BeginEdit on the new one. OK validates
 * the input and commits with EndEdit, while Cancel, or closing with no DialogResult set, rolls
 * back with CancelEdit. Apply commits and then reopens the edit. Back and Next reassign
 * EditedChannel to a neighbouring channel of EditedModule, so the channel being left goes through
 * CancelEdit. While the window is loaded, a signal picked in the database panel is copied into the
 * edited channel.
 */
using Melmevo.DataSource;
using Melmevo.MVVM.Properties;
using Melmevo.VBox.Setup;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.MVVM
{
    /// <summary>
    /// Interaction logic for CANChannelPropertiesDialog.xaml
    /// </summary>
    public partial class CANChannelPropertiesDialog : Window
    {
        public CANChannelPropertiesDialog()
        {
            InitializeComponent();

            // Loaded and Unloaded add and remove the SelectedSignal watcher as a pair, and Closing
            // catches closes that bypass the buttons.
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
            Closing += CANChannelPropertiesDialog_Closing;
        }

        #region Dependency Properties

        public static readonly DependencyProperty EditedChannelProperty =
            DependencyProperty.Register("EditedChannel", typeof(IEditableObject), typeof(CANChannelPropertiesDialog), new FrameworkPropertyMetadata(
                null, FrameworkPropertyMetadataOptions.None, OnEditedChannelPropertyChanged));

        /// <summary>
        /// GetChannelToEdit and ResetButton_Click cast this to specific module types; any other
        /// object makes Back, Next and Reset do nothing.
        /// </summary>
        public static readonly DependencyProperty EditedModuleProperty =
            DependencyProperty.Register("EditedModule", typeof(object), typeof(CANChannelPropertiesDialog), new FrameworkPropertyMetadata(
                null, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty ShowChannelPropertiesProperty =
           DependencyProperty.Register("ShowChannelProperties", typeof(bool), typeof(CANChannelPropertiesDialog), new FrameworkPropertyMetadata(
               true, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty ShowChannelDefinitionProperty =
            DependencyProperty.Register("ShowChannelDefinition", typeof(bool), typeof(CANChannelPropertiesDialog), new FrameworkPropertyMetadata(
                true, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty VehicleDataBaseProperty =
            DependencyProperty.Register("VehicleDataBase", typeof(VehicleEcuDataBase), typeof(CANChannelPropertiesDialog));

        public static readonly DependencyProperty Supports64BitProperty =
            DependencyProperty.Register("Supports64Bit", typeof(bool), typeof(CANChannelPropertiesDialog), new PropertyMetadata(true));

        #endregion
        #region Properties

        [Description("The edited CAN module channel")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEditableObject EditedChannel
        {
            get { return (IEditableObject)GetValue(EditedChannelProperty); }
            set { SetValue(EditedChannelProperty, value); }
        }

        [Description("The edited CAN module or any object with Channels property")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object EditedModule
        {
            get { return GetValue(EditedModuleProperty); }
            set { SetValue(EditedModuleProperty, value); }
        }

        /// <summary>
        /// The old value is rolled back before the new one is opened, so at most one channel holds
        /// an open edit. WPF raises this only when the value actually changes, so assigning the
        /// same channel again does not restart its edit.
        /// </summary>
        static void OnEditedChannelPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var editableChannel = e.OldValue as IEditableObject;
            if(editableChannel != null)
            {
                editableChannel.CancelEdit();
            }

            editableChannel = e.NewValue as IEditableObject;
            if(editableChannel != null)
            {
                editableChannel.BeginEdit();
            }
        }

        [Description("True to display CAN channel properties panel")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool ShowChannelProperties
        {
            get { return (bool)GetValue(ShowChannelPropertiesProperty); }
            set { SetValue(ShowChannelPropertiesProperty, value); }
        }

        [Description("True to display CAN channel definition panel")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool ShowChannelDefinition
        {
            get { return (bool)GetValue(ShowChannelDefinitionProperty); }
            set { SetValue(ShowChannelDefinitionProperty, value); }
        }

        public VehicleEcuDataBase VehicleDataBase
        {
            get { return (VehicleEcuDataBase)GetValue(VehicleDataBaseProperty); }
            set { SetValue(VehicleDataBaseProperty, value); }
        }

        public bool Supports64Bit
        {
            get { return (bool)GetValue(Supports64BitProperty); }
            set { SetValue(Supports64BitProperty, value); }
        }
        #endregion

        #region Event handlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The descriptor keeps a reference to the handler, so OnUnloaded removes exactly the
            // same registration again.
            var selectedSignalProperty = DependencyPropertyDescriptor.FromProperty(CANChannelDatabasePanel.SelectedSignalProperty, typeof(CANChannelDatabasePanel));
            if(selectedSignalProperty != null)
            {
                selectedSignalProperty.AddValueChanged(DatabaseBox, OnSelectedSignalChanged);
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            var selectedSignalProperty = DependencyPropertyDescriptor.FromProperty(CANChannelDatabasePanel.SelectedSignalProperty, typeof(CANChannelDatabasePanel));
            if(selectedSignalProperty != null)
            {
                selectedSignalProperty.RemoveValueChanged(DatabaseBox, OnSelectedSignalChanged);
            }
        }

        private void CANChannelPropertiesDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // OK and Cancel both set DialogResult before the window closes. A null value here
            // therefore means the window was closed some other way, and that close is treated as a
            // cancel.
            if(!DialogResult.HasValue)
            {
                DoCancel();
            }
        }

        private void OnSelectedSignalChanged(object sender, EventArgs e)
        {
            // A cleared selection leaves the channel untouched. Only VciChannel and
            // VBoxApiCan02Channel take the copied signal, and other channel types ignore the pick.
            if(DatabaseBox.SelectedSignal != null)
            {
                var vciChannel = EditedChannel as VciChannel;
                if(vciChannel != null)
                {
                    vciChannel.Copy(DatabaseBox.SelectedSignal);
                }
                else
                {
                    var vbApi02Channel = EditedChannel as VBoxApiCan02Channel;
                    if(vbApi02Channel != null)
                    {
                        vbApi02Channel.Copy(DatabaseBox.SelectedSignal);
                    }
                }
            }
        }

        protected virtual void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // Apply acts only on CanModuleChannel objects. The flag is set before EndEdit commits,
            // and BeginEdit reopens the transaction so OK can still commit later changes and
            // Cancel can still roll them back.
            var canBaseModuleChannel = EditedChannel as CanModuleChannel;
            if(canBaseModuleChannel != null)
            {
                canBaseModuleChannel.HasApplyChangesBeenRequested = true;
                EditedChannel.EndEdit();
                EditedChannel.BeginEdit();
            }
        }

        protected virtual void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            bool isOk = true;
            // The error text starts as the empty-name message and is replaced only when the name
            // passes but the definition panel fails.
            string errorString = Properties.Resources.NameCannotBeEmpty;
            if(EditedChannel != null)
            {
                var iCan02Channel = EditedChannel as ICanSignal;
                if(iCan02Channel != null)
                {
                    // The name must contain a non-whitespace character. For example, a name of "
                    // " fails here and keeps NameCannotBeEmpty as the message.
                    isOk = !string.IsNullOrWhiteSpace(iCan02Channel.Name);
                    if(isOk)
                    {
                        // Encrypted signals skip the definition panel check entirely.
                        isOk = iCan02Channel.IsEncrypted ? true : ChannelDefinitionBox.IsOk();
                        if(!isOk)
                        {
                            errorString = Properties.Resources.CanSignalPropertiesError;
                        } 
                    }

                    if(!isOk)
                    {
                        var vbApi02Channel = EditedChannel as VBoxApiCan02Channel;
                        if(vbApi02Channel != null)
                        {
                            // A failed VBoxApiCan02Channel is still accepted when Equals reports
                            // it equal to a freshly constructed CanSignal.
                            isOk = vbApi02Channel.Equals(new CanSignal());
                        }
                    }
                }
                else
                {
                    // Channels that are not ICanSignal are checked through the name text box of
                    // the properties panel, not through the object.
                    isOk = !string.IsNullOrWhiteSpace(ChannelPropertiesBox.NameTextBox.Text);
                }

                if(isOk)
                {
                    // Objects implementing IVBoxApiChannel are not committed here, and their edit
                    // stays open as the dialog closes with a true result.
                    if(!(EditedChannel is IVBoxApiChannel))
                    {
                        EditedChannel.EndEdit();
                    }
                }
                else
                {
                    MessageBox.Show(errorString);
                }
            }

            // With no EditedChannel, isOk stays true, so the dialog closes with a true result
            // without any validation.
            if(isOk)
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        protected virtual void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DoCancel();
            this.Close();
        }

        private void DoCancel()
        {
            if(EditedChannel != null)
            {
                EditedChannel.CancelEdit();
            }

            // Setting the result here makes the Closing handler see a value, so it does not roll
            // back a second time.
            this.DialogResult = false;
        }

        protected virtual void OnBackButtonClick(object sender, RoutedEventArgs e)
        {
            GetChannelToEdit(false);
        }

        protected virtual void OnNextButtonClick(object sender, RoutedEventArgs e)
        {
            GetChannelToEdit(true);
        }

        /// <summary>
        /// The index wraps at both ends. With 4 channels, Next from index 3 gives 0 and Back from
        /// index 0 gives 3.
        /// </summary>
        private void GetChannelToEdit(bool getNext)
        {
            CanModuleChannel editedChannel = EditedChannel as CanModuleChannel;
            int nextIndex;
            if(EditedModule is CanBaseModule editedCanModule && editedChannel != null)
            {
                if(getNext)
                {
                    nextIndex = editedChannel.ChannelIndex < editedCanModule.Channels.Count - 1 ? editedChannel.ChannelIndex + 1 : 0;
                }
                else
                {
                    nextIndex = editedChannel.ChannelIndex > 0 ? editedChannel.ChannelIndex - 1 : editedCanModule.Channels.Count - 1;
                }

                // This assignment runs OnEditedChannelPropertyChanged, which cancels the current
                // channel's edit and begins one on the new channel.
                this.EditedChannel = editedCanModule.Channels[nextIndex];
                return;
            }

            var editedAtd = EditedModule as InternalAnalogueToDigital;
            var editedAtdChannel = EditedChannel as InternalAnalogueToDigitalChannel;
            if(editedAtd != null && editedAtdChannel != null)
            {
                // IndexOf returns -1 for a channel not in the list. Next then gives 0, and Back
                // falls through to Count - 1.
                nextIndex = editedAtd.Channels.IndexOf(editedAtdChannel);
                if(getNext)
                {
                    nextIndex = nextIndex < editedAtd.Channels.Count - 1 ? nextIndex + 1 : 0;
                }
                else
                {
                    nextIndex = nextIndex > 0 ? nextIndex - 1 : editedAtd.Channels.Count - 1;
                }

                this.EditedChannel = editedAtd.Channels[nextIndex];
            }
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // Reset needs both a VBoxApiCan02Channel and a VBoxApiModuleBase module, whose VbbId
            // and ChannelsAreAlwaysLogged values are passed in.
            var vbApiCh2 = EditedChannel as VBoxApiCan02Channel;
            if(vbApiCh2 != null)
            {
                var editedCanModule = EditedModule as VBoxApiModuleBase;
                if(editedCanModule != null)
                {
                    vbApiCh2.Reset(editedCanModule.VbbId, editedCanModule.ChannelsAreAlwaysLogged);
                }
            }
        }

        #endregion
    }
}
