/*
 * Presents a unit's internal analogue channels as bindable channel objects and turns user edits
 * back into device settings. The constructor builds one channel per AnalogueDefinition and reads
 * each channel's log and serial flags from two bitmasks. It wires channel change events to the
 * usage callbacks and to a background live-data poll. PropertyHasChanged writes an edited channel
 * back into the same array and bitmasks. Select-all and deselect-all commands update every channel
 * one at a time on the dispatcher thread, and GetCanSignals describes the logged channels as CAN
 * signals.
 */
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataSource.Win;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Eeprom;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Melmevo.VBox.Setup
{
    public class InternalAnalogueToDigital : BasePropertyChanged, ICanLogAndSendOverSerial
    {
        #region Fields

        /// <summary>
        /// Created on first read of Channels, so it is never null once that property has been read.
        /// </summary>
        private ObservableCollection<InternalAnalogueToDigitalChannel> channels;
        /// <summary>
        /// Built lazily by SelectDeSelectLog and reused on later reads unless the setter replaces
        /// it.
        /// </summary>
        private ICommand selectDeSelectLogAll;
        private ICommand selectDeSelectSendOverSerialAll;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Internal channels take indexes 12 upward in array order, so array element i is channel
        /// 12 + i, and that index is also the bit position in both masks.
        /// </summary>
        public InternalAnalogueToDigital(Action calculateLogUsage, Action calculateSerialUsage, uint logChannels1, uint telemetryChannels1, AnalogueDefinition[] internalAnalogue, ComPort port, int vboxSerialNumber)
        {
            VboxSerialNumber = vboxSerialNumber;
            byte internalChannelIndex = 12;
            foreach (var channel in internalAnalogue)
            {
                var index = internalChannelIndex++;
                var internalChannel = new InternalAnalogueToDigitalChannel(index)
                {
                    Name = channel.Name.Data,
                    Units = channel.Units.Data,
                    Scale = channel.SiScaleOffset.Scale,
                    Offset = channel.SiScaleOffset.Offset,
                };

                // A channel counts as logged only when its own bit is set; for example
                // logChannels1 = 0x3000 sets bits 12 and 13, so the first two channels are logged.
                internalChannel.IsBeingLogged = ((logChannels1 & (1u << internalChannel.ChannelIndex)) == (1u << internalChannel.ChannelIndex));
                internalChannel.IsBeingSentOverSerial = ((telemetryChannels1 & (1u << internalChannel.ChannelIndex)) == (1u << internalChannel.ChannelIndex));

                Channels.Add(internalChannel);

                // The handler is attached only when at least one callback is supplied, so without
                // callbacks live-data requests are not wired either.
                if (calculateLogUsage != null || calculateSerialUsage != null)
                {
                    internalChannel.PropertyChanged += (s, e) =>
                    {
                        var c = (InternalAnalogueToDigitalChannel)s;
                        switch (e.PropertyName)
                        {
                            case "IsBeingLogged":
                                calculateLogUsage?.Invoke();
                                break;

                            case "IsBeingSentOverSerial":
                                calculateSerialUsage?.Invoke();
                                break;

                            // Polling starts on a background task and only if the flag is still
                            // set when the task runs; clearing the flag stops the loop in
                            // GetLiveData.
                            case "IsLiveDataRequired":
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        var changedChannel = (InternalAnalogueToDigitalChannel)s;

                                        if (changedChannel.IsLiveDataRequired)
                                        {
                                            RequestLiveData(changedChannel, port);
                                        }
                                    });
                                }
                                break;
                        }
                    };
                }
            }

            // Building the channels is not treated as a user edit, so the flag is reset after all
            // channels have been added.
            IsModified = false;
        }

        #endregion Constructor

        #region Properties

        public ObservableCollection<InternalAnalogueToDigitalChannel> Channels
        {
            // Lazily creates an empty collection so callers such as the constructor can add to it
            // without a null check.
            get => channels ?? (channels = new ObservableCollection<InternalAnalogueToDigitalChannel>());
            set
            {
                // The change notification is raised even when the same collection is assigned
                // again.
                if (channels != value)
                {
                    channels = value;
                }
                RaisePropertyChanged("Channels");
            }
        }

        public SpeedSensorModule VBox { get; set; }

        public ICommand SelectDeSelectLog
        {
            get
            {
                return selectDeSelectLogAll ?? (selectDeSelectLogAll = new Melmevo.Core.Win.MelmevoCommand(o => ExecuteSelectDeSelectLog(o), o => CanExecuteSelectDeSelectLog(o)));
            }
            set
            {
                selectDeSelectLogAll = value;
            }
        }

        public ICommand SelectDeSelectSendOverSerial
        {
            get
            {
                return selectDeSelectSendOverSerialAll ?? (selectDeSelectSendOverSerialAll = new Melmevo.Core.Win.MelmevoCommand(o => ExecuteSelectDeSelectSendOverSerial(o), o => CanExecuteSelectDeSelectSendOverSerial(o)));
            }
            set
            {
                selectDeSelectSendOverSerialAll = value;
            }
        }

        /// <summary>
        /// Counts from the backing field, so the result is 0 if Channels has never been read.
        /// </summary>
        public int TotalChannelsBeingLogged
        {
            get
            {
                var total = 0;

                if (channels != null)
                {
                    foreach (var channel in channels.Where(c => c.IsBeingLogged))
                    {
                        total++;
                    }
                }

                return total;
            }
        }

        public int TotalChannelsBeingSentSerially
        {
            get
            {
                var total = 0;

                if (channels != null)
                {
                    foreach (var channel in channels.Where(c => c.IsBeingSentOverSerial))
                    {
                        total++;
                    }
                }

                return total;
            }
        }

        /// <summary>
        /// Becomes true only through PropertyHasChanged.
        /// </summary>
        internal bool IsModified { get; private set; }

        private int VboxSerialNumber { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Only channels marked for logging produce a signal, in the order they appear in Channels.
        /// </summary>
        public Collection<CanFullSignal> GetCanSignals()
        {
            Collection<CanFullSignal> signals = new Collection<CanFullSignal>();

            foreach (var channel in Channels.Where(i => i.IsBeingLogged))
            {
                AddSignalToCollection(signals, VboxSerialNumber, channel);
            }

            return signals;
        }

        /// <summary>
        /// Requires ChannelIndex to be at least 12 and to map to an existing array element, because
        /// the array is indexed by ChannelIndex minus 12.
        /// </summary>
        public void PropertyHasChanged(InternalAnalogueToDigitalChannel channel, ref uint logChannels1, ref uint telemetryChannels1, ref AnalogueDefinition[] internalAnalogue)
        {
            internalAnalogue[channel.ChannelIndex - 12].Name.Data = channel.Name;
            internalAnalogue[channel.ChannelIndex - 12].Units.Data = channel.Units;
            // Scale and offset are narrowed from double to single precision on the way back into
            // the definition.
            internalAnalogue[channel.ChannelIndex - 12].SiScaleOffset.Scale = Convert.ToSingle(channel.Scale);
            internalAnalogue[channel.ChannelIndex - 12].SiScaleOffset.Offset = Convert.ToSingle(channel.Offset);

            // Sets or clears only this channel's bit; for example channel 13 being logged with
            // logChannels1 = 0x1000 gives 0x3000, and unlogging it gives 0x1000 again.
            logChannels1 = (uint)(channel.IsBeingLogged ? logChannels1 | (1 << channel.ChannelIndex)
                                                        : logChannels1 & ~(1 << channel.ChannelIndex));

            telemetryChannels1 = (uint)(channel.IsBeingSentOverSerial ? telemetryChannels1 | (1 << channel.ChannelIndex)
                                                                      : telemetryChannels1 & ~(1 << channel.ChannelIndex));
            IsModified = true;
        }

        internal void Create()
        {
        }

        /// <summary>
        /// Reads one sample, rescales it for display, then after a 200 ms pause asks
        /// RequestLiveData to schedule the next read, so polling repeats until IsLiveDataRequired
        /// is false.
        /// </summary>
        private static void GetLiveData(InternalAnalogueToDigitalChannel channel, ComPort port)
        {
            // If the port is already receiving comms, it is switched to quiet before the ADC watch
            // request is sent.
            if (port.IsReceivingComms)
            {
                port.SetQuietNoWaitForResponse_StandardProtocol(true);
            }

            var data = port.WatchInternalADC_StandardProtocol();

            if (data != null)
            {
                // The returned values are indexed the same way as the definition array, from
                // channel 12 upward.
                var value = data[channel.ChannelIndex - 12];
                value -= (float)channel.OldOffset;

                // Undoes the previous scale and offset, then applies the current ones; for example
                // reading 10 with old offset 2 and old scale 4 gives 2, and scale 3 with offset 1
                // gives 7; a zero old scale skips the division.
                if (channel.OldScale != 0)
                {
                    value /= (float)channel.OldScale;
                }

                value *= Convert.ToSingle(channel.Scale);
                value += Convert.ToSingle(channel.Offset);

                channel.LiveData = value;
            }
            else
            {
                // A failed read ends polling and clears the displayed value.
                channel.IsLiveDataRequired = false;

                channel.LiveData = null;
            }

            Thread.Sleep(200);
            // The next request is marshalled onto the dispatcher, and RequestLiveData then starts
            // a new background task.
            Application.Current.Dispatcher.Invoke(() => RequestLiveData(channel, port));
        }

        private static void RequestLiveData(InternalAnalogueToDigitalChannel channel, ComPort port)
        {
            if (channel.IsLiveDataRequired)
            {
                Task.Factory.StartNew(() => GetLiveData(channel, port));
            }
        }

        /// <summary>
        /// Each pair of adjacent channels shares one extended identifier, with the even channel at
        /// start bit 24 and the odd one at start bit 56 of the 8-byte frame.
        /// </summary>
        private void AddSignalToCollection(Collection<CanFullSignal> signals, int serialNumber, InternalAnalogueToDigitalChannel channel)
        {
            var signal = new CanFullSignal
            {
                Name = channel.Name,
                Units = channel.Units,
                Scale = channel.Scale,
                Offset = channel.Offset,
                ByteOrder = ByteOrder.LittleEndian,
                DataFormat = Melmevo.DataSource.DataFormat.DoubleWord,
                DataLengthCode = (byte)8,
                IsExtended = true,
                Length = (byte)32,
                StartBit = ((channel.ChannelIndex - 12) % 2) == 0 ? (byte)24 : (byte)56,
                Identifier = (serialNumber << 11),
            };

            // The pair number is ORed into the low bits; for example serial 5 and channel 15
            // (local 3) give 5 << 11 = 10240 plus 2, so identifier 10242 with start bit 56.
            signal.Identifier |= (channel.ChannelIndex - 12) - ((channel.ChannelIndex - 12) % 2);
            signals.Add(signal);
        }

        private bool CanExecuteSelectDeSelectLog(object param)
        {
            return CanExecuteSelectDeSelectLogSendOverSerial(param);
        }

        /// <summary>
        /// Null disables the command, a bool always enables it, and a string enables it only if at
        /// least one channel would change state.
        /// </summary>
        private bool CanExecuteSelectDeSelectLogSendOverSerial(object param)
        {
            if (param == null)
            {
                return false;
            }

            if (param is bool)
            {
                return true;
            }

            // With no channels the loop never runs, so the result is false and the option string
            // is not checked.
            var value = false;
            var option = (string)param;

            foreach (var channel in Channels)
            {
                switch (option)
                {
                    case "SelectLogAll":
                        if (channel.IsBeingLogged == false)
                        {
                            value = true;
                        }
                        break;

                    case "DeSelectLogAll":
                        if (channel.IsBeingLogged)
                        {
                            value = true;
                        }
                        break;

                    // Channels without serial enabled are ignored, so they never make the serial
                    // commands executable.
                    case "SelectSendOverSerialAll":
                        if (channel.IsSerialEnabled && channel.IsBeingSentOverSerial == false)
                        {
                            value = true;
                        }
                        break;

                    case "DeSelectSendOverSerialAll":
                        if (channel.IsSerialEnabled && channel.IsBeingSentOverSerial)
                        {
                            value = true;
                        }
                        break;

                    // Any other string throws, but only when there is at least one channel to test
                    // it against.
                    default:
                        throw new ArgumentException("CanExecuteSelectDeSelectLogAll - Unrecognised param value - " + option);
                }
            }

            return value;
        }

        private bool CanExecuteSelectDeSelectSendOverSerial(object param)
        {
            return CanExecuteSelectDeSelectLogSendOverSerial(param);
        }

        private void ExecuteSelectDeSelectLog(object param)
        {
            ExecuteSelectDeSelectLogSendOverSerial(param, ActionType.Log);
        }

        /// <summary>
        /// The option string or bool only decides the target value; which flag is changed comes
        /// from the action argument.
        /// </summary>
        private void ExecuteSelectDeSelectLogSendOverSerial(object param, ActionType action)
        {
            var value = false;

            if (param is string option && !string.IsNullOrEmpty(option))
            {
                switch (option)
                {
                    case "SelectLogAll":
                    case "SelectSendOverSerialAll":
                    // The SendOverCan options are accepted here and only set the target value,
                    // like the other options in their group.
                    case "SelectSendOverCanAll":
                        value = true;
                        break;

                    case "DeSelectLogAll":
                    case "DeSelectSendOverSerialAll":
                    case "DeSelectSendOverCanAll":
                        value = false;
                        break;

                    default:
                        throw new ArgumentException("ExecuteSelectDeSelectLogAll - Unrecognised param value - " + (string)param);
                }
            }
            else
            {
                // A bool parameter is used directly as the target value for every channel.
                if (param is bool)
                {
                    value = (bool)param;
                }
                else
                {
                    throw new ArgumentException("ExecuteSelectDeSelectLogAll - Unrecognised param type");
                }
            }

            // The busy flag is set before any channel is changed and cleared only after the last
            // one.
            if (VBox != null)
            {
                VBox.IsBusy = true;
            }

            // The work is queued at ApplicationIdle priority and then moved to a background task,
            // so the dispatcher is not held for the whole loop.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Task.Factory.StartNew(() =>
                {
                    // Each channel is changed on the dispatcher thread, 5 ms apart; every change
                    // fires the constructor's handler, which calls the matching usage callback
                    // once per channel.
                    foreach (var channel in Channels)
                    {
                        Thread.Sleep(5);
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            switch (action)
                            {
                                case ActionType.Log:
                                    channel.IsBeingLogged = value;
                                    break;

                                case ActionType.Serial:
                                    {
                                        // Serial changes skip channels without serial enabled, so
                                        // their flag keeps its value.
                                        if (channel.IsSerialEnabled)
                                        {
                                            channel.IsBeingSentOverSerial = value;
                                        }
                                        break;
                                    }
                            }
                        });
                    }

                    // Runs after every channel has been updated, since each earlier Invoke
                    // completes before the loop continues.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (VBox != null)
                        {
                            VBox.IsBusy = false;
                        }
                    });
                });
            }), DispatcherPriority.ApplicationIdle, null);
        }

        private void ExecuteSelectDeSelectSendOverSerial(object param)
        {
            ExecuteSelectDeSelectLogSendOverSerial(param, ActionType.Serial);
        }

        #endregion Methods

        #region Other

        /// <summary>
        /// Tells the shared select and deselect routine which channel flag to change.
        /// </summary>
        internal enum ActionType
        {
            Log,
            Serial,
        }

        #endregion Other
    }
}
