/*
 * A WPF user control that shows one channel pair of an edited module. From it the user can edit a
 * channel in a modal dialog, switch the pair's Send-to-MFD option, and reorder CAN channels by
 * dragging their buttons onto each other. The EditedModule dependency property drives the
 * control's state: each change moves this control's PropertyChanged handler from the old module's
 * channels to the new ones and recomputes ShowPreview and ShowSendToMfd. Changes on those channels
 * then re-raise ShowColumnHeader and ChannelHasChanged for the XAML bindings. Dragging runs from
 * mouse down through mouse move to drop, and these handlers share selectedButton,
 * mouseDownPosition and isDragging.
 */
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core.Win;
using Melmevo.VBox.Setup;
using Melmevo.WPF.Utilities;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Melmevo.MVVM;
using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for OnePairedChannelControl.xaml
    /// </summary>
    public partial class OnePairedChannelControl: UserControl, INotifyPropertyChanged
    {
        #region Private Members
        /// <summary>
        /// True once Button_PreviewMouseMove has started a drag, so further moves while the button
        /// is still held start no second DoDragDrop; mouse up and a drop onto a different channel
        /// clear it.
        /// </summary>
        private bool isDragging = false;
        /// <summary>
        /// The button pressed in PreviewMouseLeftButtonDown. It is only set when the button's
        /// CommandParameter is a VBoxApiCan02Channel, so only those buttons can start a drag.
        /// </summary>
        private Button selectedButton = null;
        private object dragLock = new object();
        private bool showPreview = false;
        private bool showSendToMfd = false;
        /// <summary>
        /// The press point relative to this control. Button_PreviewMouseMove compares the current
        /// pointer position against it to decide when a press becomes a drag.
        /// </summary>
        private Point mouseDownPosition;
        #endregion Private Members

        #region Constructors
        public OnePairedChannelControl()
        {
            // EditChannel raises no change notification, so it is assigned before
            // InitializeComponent builds the XAML bindings that read it.
            EditChannel = new MelmevoCommand(ExecuteEditChannel, CanEditChannel);
            InitializeComponent();
        }
        #endregion Constructors

        #region Public Properties
        public bool ChannelHasChanged { get; }
        public VBoxApiModuleBase EditedModule
        {
            get { return (VBoxApiModuleBase)GetValue(EditedModuleProperty); }
            set { SetValue(EditedModuleProperty, value); }
        }
        public bool ShowAdvanced
        {
            get { return (bool)GetValue(ShowAdvancedProperty); }
            set { SetValue(ShowAdvancedProperty, value); }
        }
        /// <summary>
        /// ShowPreview and ShowSendToMfd are plain fields with change notification; only
        /// OnEditedModulePropertyChanged sets them.
        /// </summary>
        public bool ShowPreview
        {
            get => showPreview;
            set
            {
                showPreview = value;
                RaisePropertyChanged();
            }
        }
        public bool ShowSendToMfd
        {
            get => showSendToMfd;
            set
            {
                showSendToMfd = value;
                RaisePropertyChanged();
            }
        }
        public ModuleSetup VBox
        {
            get { return (ModuleSetup)GetValue(VBoxProperty); }
            set { SetValue(VBoxProperty, value); }
        }

        /// <summary>
        /// The parity of the pair's Index picks the module's first or second paired channel. For
        /// example, Index 4 reads PairedChannels[0].IsConfiguredOk and Index 5 reads
        /// PairedChannels[1]. When the DataContext is a pair, EditedModule must be set and must
        /// hold at least two paired channels. The result is computed on each read and is false when
        /// the DataContext isn't a VBoxApiChannelPair.
        /// </summary>
        public bool ShowColumnHeader
        {
            get
            {
                if (this.DataContext is VBoxApiChannelPair pair)
                {
                    return pair.Index % 2 == 0 ? EditedModule.PairedChannels[0].IsConfiguredOk : EditedModule.PairedChannels[1].IsConfiguredOk;
                }

                return false;
            }
        }


        #endregion Public Properties

        #region Commands
        public ICommand EditChannel { get; private set; }
        /// <summary>
        /// The command is enabled only when its parameter is a channel; ExecuteEditChannel repeats
        /// the check.
        /// </summary>
        private bool CanEditChannel(object param)
        {
            return param is IVBoxApiChannel;
        }
        /// <summary>
        /// Pauses live preview and shows the CAN channel dialog modally. On OK it refreshes the
        /// channel, pushes it over CAN for external modules and commits it with EndEdit. If the
        /// edit made a previously valid channel invalid, a background scan for unconfigured
        /// channels follows. Live preview resumes at the end, whether the dialog was accepted or
        /// cancelled.
        /// </summary>
        private void ExecuteEditChannel(object param)
        {
            if (!(param is IVBoxApiChannel channel)) return;
            if (!(this.EditedModule is VBoxApiModuleBase module)) return;
            // api is null when VBox's module isn't an IVBoxApi, and the null-conditional calls
            // then skip both suspend and resume.
            var api = this.VBox.Module as IVBoxApi;
            api?.SuspendLivePreview();
            var pair = this.DataContext is VBoxApiChannelPair vp ? vp : null;
            var dialog = new CANChannelPropertiesDialog { DataContext = this.VBox };

            if (dialog.DataContext is ModuleSetup vboxModuleSetup && vboxModuleSetup.Module is IVehicleDataBase vehicleDatBase)
            {
                vehicleDatBase.VehicleEcuDataBaseInUse = vehicleDatBase.VehicleDataBase;
                dialog.VehicleDataBase = vehicleDatBase.VehicleEcuDataBaseInUse;
            }  //otherwise, the db passed up from this.VBox may be null and break things further down the line
            dialog.EditedChannel = channel;
            dialog.EditedModule = EditedModule;
            dialog.Supports64Bit = false;
            // The dialog gets this control's merged dictionaries, so resource lookups inside it
            // resolve the same way as in this control.
            foreach (var resourceDictionary in Resources.MergedDictionaries) dialog.Resources.MergedDictionaries.Add(resourceDictionary);
            dialog.Owner = this.FindVisualParent<Window>();
            // Captured before the dialog opens, so the check after it can detect an edit that
            // turned a valid channel invalid.
            var wasPreviouslyOk = channel.IsConfiguredOk;
            var liveDataModule = channel as ILiveData;
            if (liveDataModule != null)
            {
                liveDataModule.IsLiveDataRequired = true; //enable the dsp03 to automatically send signal update pkts.
            }
            // Blocks until the dialog closes; value is true only when the dialog was accepted.
            var value = dialog.ShowDialog().Value;
            dialog = null;
            if (this.VBox.Module is MelmevoModule mod)
            {
                mod.SelectedCanDataBaseSignal = null;
            }
            if (liveDataModule != null)
            {
                liveDataModule.IsLiveDataRequired = false; //disable the dsp03 to automatically send signal update pkts.
                if (liveDataModule != null) Thread.Sleep(400); //make sure the update is done.
            }

            if (value)
            {
                // Re-raising HasBeenEdited also reaches Channel_PropertyChanged here, which
                // refreshes ShowColumnHeader and ChannelHasChanged.
                if (channel.HasBeenEdited)
                {
                    channel.RaisePropertyChanged("HasBeenEdited");
                }
                //If the module is probably external, send the channel over CAN.
                if (channel.IsConfiguredOk && EditedModule.VbbId.IsExternalModule())
                {
                    // If the pair is not yet sent over CAN, the module's SendOverCan command runs
                    // with the pair. Otherwise the channel's own logging and CAN flags are set so
                    // it matches the pair that is already being sent.
                    if (!pair.IsBeingSentOverCan)
                    {
                        EditedModule.SendOverCan.Execute(pair);
                    }
                    else
                    {
                        if (!channel.IsBeingLogged)
                            channel.IsBeingLogged = true;
                        if (!channel.IsBeingSentOverCan)
                            channel.IsBeingSentOverCan = true;
                    }
                }

                // EndEdit runs only when the dialog was accepted.
                channel.EndEdit();
            }
            //If the channel was properly configured at the start of editing, but is no longer properly config'd then notify user that a required
            //field is empty - this will then stop log file creation
            if (value && wasPreviouslyOk && !channel.IsConfiguredOk)
            {
                // The check runs on a worker thread and gets this control's Dispatcher. The setup
                // menu is disabled by a message before the check and re-enabled after it.
                Task.Factory.StartNew(() =>
                    {
                        Messenger.Default.Send((Messages.DisableSetupScreenMenu, true));
                        module.CheckForNonConfiguredChannels(null, this.Dispatcher);
                        Messenger.Default.Send((Messages.DisableSetupScreenMenu, false));
                    }
                    );
            }
            api?.ResumeLivePreview();
        }
        #endregion Commands

        #region Dependency Properties
        /// <summary>
        /// The ShowAdvanced and VBox callbacks only re-raise PropertyChanged; the EditedModule
        /// callback also rewires the channel subscriptions.
        /// </summary>
        public static readonly DependencyProperty ShowAdvancedProperty =
            DependencyProperty.Register("ShowAdvanced", typeof(bool), typeof(OnePairedChannelControl), new PropertyMetadata(false, OnShowAdvancedPropertyChanged));

        public static readonly DependencyProperty VBoxProperty =
            DependencyProperty.Register("VBox", typeof(ModuleSetup), typeof(OnePairedChannelControl), new PropertyMetadata(null, OnVBoxPropertyChanged));

        public static readonly DependencyProperty EditedModuleProperty =
            DependencyProperty.Register("EditedModule", typeof(VBoxApiModuleBase), typeof(OnePairedChannelControl), new PropertyMetadata(null, OnEditedModulePropertyChanged));

        public static readonly RoutedCommand CommandEditChannel = new RoutedCommand();
        #endregion Dependency Properties

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion Events



        #region Private Methods
        /// <summary>
        /// For modules in the Preview group, Send-to-MFD is hidden for PowerLoggers,
        /// CO16DriverControl, DVLink and Dsp03. For example, a Dsp03 in that group gives false, and
        /// any module outside the group gives true. With no new module, both flags become false.
        /// </summary>
        private static void OnEditedModulePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is OnePairedChannelControl control)
            {
                if (e.OldValue is VBoxApiModuleBase oModule)
                {
                    // Unsubscribing from the old module's channels stops their changes from
                    // driving this control after the module is replaced.
                    foreach (var channel in oModule.Channels)
                    {
                        channel.PropertyChanged -= control.Channel_PropertyChanged;
                    }
                }
                if (e.NewValue is VBoxApiModuleBase nModule)
                {
                    foreach (var channel in nModule.Channels)
                    {
                        channel.PropertyChanged += control.Channel_PropertyChanged;
                    }
                    control.ShowPreview = nModule.SupportsPreview;
                    if (nModule.VbbId.IsInGroup(UIChannelGroup.Preview))
                    {
                        control.ShowSendToMfd = nModule.VbbId != RecordId.PowerLoggers
                            && nModule.VbbId != RecordId.CO16DriverControl
                            && nModule.VbbId != RecordId.DVLink
                            && nModule.VbbId != RecordId.Dsp03;
                    }
                    else
                    {
                        control.ShowSendToMfd = true;
                    }
                }
                else
                {
                    control.ShowPreview = false;
                    control.ShowSendToMfd = false;
                }
                // ShowColumnHeader reads EditedModule, so bindings are told to read it again.
                control.RaisePropertyChanged(nameof(ShowColumnHeader));
            }
        }
        private static void OnShowAdvancedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is OnePairedChannelControl control)
            {
                control.RaisePropertyChanged(nameof(ShowAdvanced));
            }
        }
        private static void OnVBoxPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is OnePairedChannelControl control)
            {
                control.RaisePropertyChanged(nameof(VBox));
            }
        }

        /// <summary>
        /// Every property change on a VBoxApiChannelBase except LiveData re-raises
        /// ChannelHasChanged and ShowColumnHeader; skipping LiveData keeps live value updates from
        /// re-evaluating these bindings.
        /// </summary>
        private void Channel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is VBoxApiChannelBase channel)
            {
                if (!string.Equals(e.PropertyName, "LiveData"))
                {
                    RaisePropertyChanged(nameof(ChannelHasChanged));
                    RaisePropertyChanged(nameof(ShowColumnHeader));
                }
            }
        }

        /// <summary>
        /// CallerMemberName fills in the name of the calling property, for example ShowPreview from
        /// its setter.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private void SendToMfd_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.DataContext is VBoxApiChannelPair pair)
            {
                // The tuple carries the negated check state: a checked box sends (pair, false), an
                // unchecked box (pair, true) and an indeterminate box (pair, null).
                this.EditedModule?.SendOverCan.Execute((pair, checkBox.IsChecked == null ? null : !checkBox.IsChecked));
            }
        }
        #endregion Private Methods


        //////////////////////////////////////////REORDERING CHANNEL BUTTONS STUFF/////////////////////////////////////////////
        private void Button_DragEnter(object sender, DragEventArgs e)
        {
            DragDropEffects effect = DragDropEffects.None;
            if (sender is Button button && button.CommandParameter is VBoxApiCan02Channel ch)
            {
                VBoxApiCan02Channel chTo = (VBoxApiCan02Channel)e.Data.GetData(typeof(VBoxApiCan02Channel));
                if (chTo != ch)
                {
                    effect = DragDropEffects.None;
                }
            }

            e.Effects = effect;
        }

        /// <summary>
        /// The dragged channel is read from the drag data. When it differs from the target, the
        /// module swaps the two; dropping a channel onto itself does nothing.
        /// </summary>
        private void Button_Drop(object sender, DragEventArgs e)
        {
            if (sender is Button button && button.CommandParameter is VBoxApiCan02Channel dropTargetChannel)
            {
                VBoxApiCan02Channel displacedChannel = (VBoxApiCan02Channel)e.Data.GetData(typeof(VBoxApiCan02Channel));
                if (displacedChannel != dropTargetChannel)
                {
                    isDragging = false;
                    EditedModule.SwapChannels(displacedChannel, dropTargetChannel);
                }
            }
        }

        /// <summary>
        /// Mouse up clears the pending drag, so a later move without a press can't start one.
        /// </summary>
        private void Button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            selectedButton = null;
            isDragging = false;
        }

        /// <summary>
        /// Only records the pressed button and point; the drag itself starts in
        /// Button_PreviewMouseMove.
        /// </summary>
        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Button button && button.CommandParameter is VBoxApiCan02Channel ch)
            {
                selectedButton = button;
                mouseDownPosition = e.GetPosition(this);
            }
        }

        private void Button_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (selectedButton != null)
            {
                if (e.LeftButton == MouseButtonState.Pressed && !isDragging)
                {
                    Point currentPosition = e.GetPosition(this);
                    // The drag begins once the pointer has moved at least the system double-click
                    // width horizontally or height vertically from the press point. For example,
                    // with a 4 by 4 size, a move of 4 in X alone starts it.
                    if ((Math.Abs(currentPosition.X - mouseDownPosition.X) >= System.Windows.Forms.SystemInformation.DoubleClickSize.Width) ||
                        (Math.Abs(currentPosition.Y - mouseDownPosition.Y) >= System.Windows.Forms.SystemInformation.DoubleClickSize.Height))
                    {
                        lock (dragLock)
                        {
                            isDragging = true;
                            // DoDragDrop blocks until the drop or cancel, so selectedButton is
                            // cleared only after the drag has ended. The swap happens in
                            // Button_Drop on the target button.
                            DragDrop.DoDragDrop(selectedButton, selectedButton.CommandParameter as VBoxApiCan02Channel, DragDropEffects.Move);
                            selectedButton = null;
                        }
                    }
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Shows a message box that reports whether the sendOverSerialHeader element is
            // currently visible.
            MessageBox.Show(string.Format("Send over serial header is visible = {0}", sendOverSerialHeader.IsVisible));
        }
    }
}
