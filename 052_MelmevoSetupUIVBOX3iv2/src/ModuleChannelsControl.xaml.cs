/*
 * A channel-list user control for one VBOX module that opens the dialogs used to edit that module.
 * These are a multi-channel selector, the internal A-to-D calibration window, a reset confirmation
 * and a custom CAN bit rate dialog. Live preview on the unit is suspended around the selector and
 * the calibration window. When the selector is accepted, a worker task enables logging on newly
 * added channels, between SaveVBox true and SaveVBox false messages. It then asks the module to
 * check the result for unconfigured channels.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.Core;
using Melmevo.FileRoutines;
using Melmevo.MVVM;
using Melmevo.VBox.Setup;
using Melmevo.WPF.Utilities;
using MelmevoDataFile = Melmevo.FileRoutines.MelmevoDataFile;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for ModuleChannelsControl.xaml
    /// </summary>
    public partial class ModuleChannelsControl : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        public ModuleChannelsControl()
        {
            // The command is created before InitializeComponent, so XAML bindings find it already
            // set.
            this.MultiChannelSetup = new Melmevo.Core.Win.MelmevoCommand(ExecuteMultiChannelSetup, CanExecuteMultiChannelSetup);
            InitializeComponent();
        }

        #region properties
        private VBoxApiModuleBase editedModule = null;
        /// <summary>
        /// Raises a change only when a different module is assigned.
        /// </summary>
        public VBoxApiModuleBase EditedModule
        {
            get { return this.editedModule; }
            set
            {
                if (this.editedModule != value)
                {
                    this.editedModule = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Has no setter call in this code, so it stays false.
        /// </summary>
        public bool ChannelsUpdated { get; private set; }
        
        private bool showAdvanced = false;
        public bool ShowAdvanced
        {
            get => this.showAdvanced;
            set
            {
                this.showAdvanced = value;
                this.RaisePropertyChanged();
            }
        }

        public ICommand MultiChannelSetup { get; private set; }
        #endregion

        #region Commands
        /// <summary>
        /// Requires a module that is present on the unit.
        /// </summary>
        private bool CanExecuteMultiChannelSetup(object param)
        {
            var module = this.EditedModule;
            return module != null && !module.NotFound;
        }

        private void ExecuteMultiChannelSetup(object param)
        {
            var module = this.EditedModule;
            if (module != null)
            {
                // Taken as IVBoxApi only when the module supports it. Otherwise the
                // null-conditional calls skip the preview suspend and resume.
                var data = this.VBox.Module as IVBoxApi;
                data?.SuspendLivePreview();

                MultipleChannelsSelectorDialog editor = new Melmevo.MVVM.MultipleChannelsSelectorDialog { DataContext = this.VBox };
                // When the module has a vehicle database, that database is marked as the one in
                // use and passed to the selector.
                if (this.VBox.Module is IVehicleDataBase dataBase)
                {
                    dataBase.VehicleEcuDataBaseInUse = dataBase.VehicleDataBase;
                    editor.VehicleDataBase = dataBase.VehicleEcuDataBaseInUse;
                }
                editor.EditedModule = EditedModule;
                // A snapshot of the channels taken before editing. Channels in the dialog result
                // that do not equal any of these count as newly added.
                VBoxApiChannelBase[] originalChnanels = new VBoxApiChannelBase[EditedModule.Channels.Count];
                EditedModule.Channels.CopyTo(originalChnanels, 0);

                // Copies this control's merged resource dictionaries so the dialog uses the same
                // styles.
                foreach (System.Windows.ResourceDictionary dictionary in this.Resources.MergedDictionaries)
                {
                    editor.Resources.MergedDictionaries.Add(dictionary);
                }
                editor.Owner = this.FindVisualParent<System.Windows.Window>();
                editor.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                // ShowDialog returns true only when the dialog was accepted.
                if (editor.ShowDialog().Value)
                {
                    // The follow-up work runs on a worker task. The resume of live preview below
                    // happens as soon as the dialog closes, without waiting for this task.
                    Task.Factory.StartNew(() =>
                    {
                        Messenger.Default.Send<(Melmevo.VBox.Setup.Messages, bool)>((Melmevo.VBox.Setup.Messages.SaveVBox, true));
                        bool found = false;
                        
                        foreach(IVBoxApiChannel channel in editor.Result)
                        {
                            found = false;
                            // detect newly added channels and only enable log for them
                            for (int j = 0; j < originalChnanels.Length; j++)
                            {
                                if(originalChnanels[j].Equals(channel))
                                {
                                    found = true;
                                    break;
                                }                               
                            }
                            if(!found)
                            {
                                // Only new channels get logging switched on. Channels that already
                                // existed keep their settings.
                                channel.IsBeingLogged = true;
                                // External modules also get new channels sent over CAN.
                                if (RecordIdExtensionMethods.IsExternalModule(editedModule.VbbId))
                                {
                                    channel.IsBeingSentOverCan = true;
                                }
                            }
                        }
                        // The Dispatcher is passed along, so the module can reach the UI thread
                        // from this worker task.
                        module.CheckForNonConfiguredChannels(editor.Result, this.Dispatcher);
                        // Disposed here, after its Result has been read, rather than on the UI
                        // thread.
                        editor.Dispose();

                        Messenger.Default.Send<(Melmevo.VBox.Setup.Messages, bool)>((Melmevo.VBox.Setup.Messages.SaveVBox, false));
                    });
                }
                else
                {
                    editor.Dispose();
                }

                data?.ResumeLivePreview();
            }
        }
        #endregion

        #region INotifyPropertyChanged
        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion


        private ModuleSetup vbox = null;
        public ModuleSetup VBox
        {
            get => this.vbox;
            set
            {
                this.vbox = value;
                this.RaisePropertyChanged();
            }
        }

        #region IDisposable
        private bool disposed = false;

        /// <summary>
        /// Only marks the instance as disposed. This code holds no resources to release.
        /// </summary>
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            DisposeOfThis();
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }
        private void DisposeOfThis()
        {
            if (!disposed)
            {
                disposed = true;
            }
        }

        /// <summary>
        /// The finalizer calls Dispose, which only sets the flag.
        /// </summary>
        ~ModuleChannelsControl()
        {
            this.Dispose();
        }
        #endregion

        private void A2dCalibrateButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The button does nothing unless the module supports internal A-to-D calibration.
            if(this.VBox.Module is ISupportsInternalA2DCalibration)
            {
                var vbox = ((ISupportsInternalA2DCalibration)this.VBox.Module);
                var data = this.VBox.Module as IVBoxApi;
                data?.SuspendLivePreview();

                // The window gets both the calibration and its port, because its Ok command
                // requires each to be non-null.
                InternalA2DCalibrationUI dialog = new InternalA2DCalibrationUI
                {
                    InternalA2DCalibration = vbox.InternalAnalogueToDigitalCalibration,
                    Port = vbox.InternalAnalogueToDigitalCalibration.Port,
                    Topmost = true,
                    WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
                };
                dialog.ShowDialog();

                // Runs after the modal calibration window closes.
                data?.ResumeLivePreview();
            }
        }

        private void ResetBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Both the Reset check and the execute call receive the Dispatcher as their parameter.
            if (EditedModule.Reset.CanExecute(Dispatcher))
            {
                ResetConfirmationWindow confirmationWindow = new ResetConfirmationWindow
                {
                    ResetMessage = this.EditedModule.ResetMessage()
                };
                confirmationWindow.ShowDialog();
                // Reset runs only when the user answers Yes in the confirmation window.
                if (confirmationWindow.Result == System.Windows.Forms.DialogResult.Yes)
                {
                    this.EditedModule.Reset.Execute(this.Dispatcher);
                }
            }
        }

        /// <summary>
        /// Selects the radio button through its own command first, then opens the bit rate dialog.
        /// </summary>
        private void OnCustomBaudRate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton == null)
                return;
            var command = radioButton.Command;
            if (command != null)
            {
                if (command.CanExecute(null))
                    command.Execute(null);
            }
            
            var dialog = new CANBitRateDialog();
            // The dialog's DataContext is bound to the VehicleCanBaudRateViewModel property of the
            // radio button's DataContext.
            Binding binding = new Binding("VehicleCanBaudRateViewModel")
            {
                Source = radioButton.DataContext
            };
            binding.Source = radioButton.DataContext;

            dialog.SetBinding(System.Windows.FrameworkElement.DataContextProperty, binding);
            // Owned by the nearest parent Window, and given this control's merged resources.
            dialog.Owner = Melmevo.WPF.Utilities.Extensions.FindVisualParent<System.Windows.Window>(this);
            foreach (var item in this.Resources.MergedDictionaries)
            {
                dialog.Resources.MergedDictionaries.Add(item);
            }
            dialog.ShowDialog();
        }
    }
}
