/*
 * Builds and maintains the list of channels that a speed-sensor-style GPS module can route to its
 * outputs, and reports how heavily its logging and CAN buses are used. When the port is open, the
 * constructor reads battery information, decides whether to offer the CAN database command by
 * looking for certain attached CAN modules, and subscribes to log and bus usage changes so that
 * MaximumChannelUsage is re-announced. The channel list is built lazily on the first read of
 * AvailableChannels, through either the VBOX API path or the standard path. After that,
 * UpdateAvailableChannels patches the list in place on the UI dispatcher. Helpers map stored
 * channel indexes and compare hardware version strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.Text;
using static Melmevo.Core.MelmevoCommand;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using System.Reflection;
using Melmevo.DataSource.Win;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBox.Setup.Properties;
using Color = System.Windows.Media.Color;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Base class for a module which can support the outputs from a speed sensor
    /// </summary>
    public abstract class SpeedSensorModule : MelmevoGpsModule, IVBoxCanOutput
    {
        protected OutputConfigure outputConfigure;
        /// <summary>
        /// Backing store for VBoxCan. When the port is open, the constructor reads VBoxCan through
        /// the property without a null check, so derived classes that override the getter must
        /// return a usable object by then.
        /// </summary>
        protected VBoxCan vBoxCan;
        /// <summary>
        /// Cache for AvailableChannels. It stays null until the first read, and assigning null
        /// makes the next read rebuild it.
        /// </summary>
        private ObservableCollection<AvailableChannel> availableChannels;

        // virtual rather than abstract: the modules of one generation override the getter only (105, 091, 108), those of another both
        public virtual VBoxCan VBoxCan
        {
            get => this.vBoxCan;
            set => this.vBoxCan = value;
        }

        /// <summary>
        /// Gives 32 for a module that is not an ICanHub, or whose hub has a null serial number, and
        /// 64 only for a hub with a serial number. For example, a non-hub module always gets 32.
        /// </summary>
        protected int MaximumExternalCanChannelsToBeLogged
        {
            get
            {
                return ((this is ICanHub) ? ((ICanHub)this).CanHub.SerialNumber == null : true) ? 32 : 64;
            }
        }

        /// <summary>
        /// Creates a speed sensor module
        /// </summary>
        /// <param name="moduleSetup">The module information</param>
        protected SpeedSensorModule(ModuleSetup moduleSetup)
            :this(moduleSetup, null)
        {
        }

        /// <summary>
        /// Creates a speed sensor module
        /// </summary>
        /// <param name="moduleSetup">The module information</param>
        /// <param name="assembly">The assembly of the module (used for loading english text)</param>
        protected SpeedSensorModule(ModuleSetup moduleSetup, Assembly assembly)
            : base(moduleSetup, assembly)
        {
            // Everything below talks to the unit or hooks events. With the port closed, the module
            // gets no battery line, no CAN database command set here and no usage notifications.
            if (Port.IsOpen)
            {
                // Add any battery Information
                if (this is IExternalBattery)
                {
                    // GetBatteryVoltages fills this through its out parameter, and the text is
                    // appended to Information unchanged.
                    string batteryInfo;
                    ((IExternalBattery)this).GetBatteryVoltages(out batteryInfo);
                    Information.Add(batteryInfo);
                }

                // if the module supports the VBOX api, check if any VCI units are connected and link it to the can database
                // VBOX Api = indirect can channels
                var vboxApi = this as IVBoxApi;
                // The VBOX API check takes precedence, so a module that implements both interfaces
                // only runs the VBOX API version of CheckForVciModules.
                if (vboxApi != null)
                {
                    CheckForVciModules(vboxApi);
                }
                else if (this is ISupportsMelmevoCanModules)
                {
                    ((ISupportsMelmevoCanModules)this).GetLoggedCanChannelsAsAvailableChannels();
                    CheckForVciModules();
                }

                var m = this as ILogging;
                if (m != null)
                {
                    // Any change to log or serial usage re-raises MaximumChannelUsage, because
                    // that property takes the maximum of these values and has no backing field of
                    // its own to notify.
                    m.LogOptions.PropertyChanged += (s, e) =>
                                                        {
                                                            if (string.Equals(e.PropertyName, "LogChannelUsagePercent") ||
                                                                string.Equals(e.PropertyName, "SerialDataUsagePercent"))
                                                            {
                                                                RaisePropertyChanged("MaximumChannelUsage");
                                                            }
                                                        };
                }
                // This class itself implements IVBoxCanOutput, so this cast always succeeds and
                // VBoxCan is dereferenced whenever the port is open.
                var m2 = this as IVBoxCanOutput;
                if (m2 != null)
                {
                    m2.VBoxCan.PropertyChanged += (s, e) =>
                                                      {
                                                          if (string.Equals(e.PropertyName, "MelmevoBusUsage") || string.Equals(e.PropertyName, "VciBusUsage"))
                                                          {
                                                              RaisePropertyChanged("MaximumChannelUsage");
                                                          }
                                                      };

                }
            }
        }

        /// <summary>
        /// Returns the mapped index for the given channel if there is both an input and output index configured.
        /// i.e. an input channel of index 32 (something whose index cannot be written to the eeprom) maps to e.g. 3 (index written to the eeprom).
        /// </summary>
        /// <param name="channelMapping">The channel mapping</param>
        /// <param name="index">The index</param>
        /// <returns>The mapped index</returns>
        internal static int GetMappedChannelIndex(List<Tuple<int, int>> channelMapping, int index)
        {
            // Indexes below 32 are returned unchanged without consulting the mapping, and only the
            // first pair whose Item1 matches is used. With mapping [(32,3),(32,7)]: index 32 gives
            // 3, index 40 with no pair gives 40, and index 5 gives 5 even if a (5,x) pair exists.
            if (index >= 32 && channelMapping != null)
            {
                foreach (Tuple<int, int> m in channelMapping.Where(i => i.Item1 == index))
                {
                    index = m.Item2;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// The total channels being sent over serial
        /// </summary>
        public virtual int TotalChannelsBeingSentOverSerial
        {
            // The base reports no serial channels; derived modules override this with their real
            // count.
            get { return 0; }
        }

        /// <summary>
        /// Wheel speed channel names, both numbered and per corner, held in one list shared by
        /// every instance.
        /// </summary>
        public static List<string> WheelSpeedChannelFilter = new List<string>
                                                                 {
                                                                     "Wheel Speed 1",
                                                                     "Wheel Speed 2",
                                                                     "Wheel Speed 3",
                                                                     "Wheel Speed 4",
                                                                     "Wheel Speed FL",
                                                                     "Wheel Speed FR",
                                                                     "Wheel Speed RL",
                                                                     "Wheel Speed RR"
                                                                 };

        /// <summary>
        /// Gets or sets the available channels
        /// </summary>
        public ObservableCollection<AvailableChannel> AvailableChannels
        {
            get
            {
                // On first read this builds the list through GetAvailableChannels, which picks the
                // VBOX API or standard source, and caches it. Later reads return the same
                // collection, so UpdateAvailableChannels can change it in place.
                return availableChannels ?? (availableChannels = new ObservableCollection<AvailableChannel>(GetAvailableChannels()));
            }
            set { availableChannels = value; }
        }

        /// <summary>
        /// Gets the maximum channel usage
        /// </summary>
        public virtual double MaximumChannelUsage
        {
            // Takes the highest of the log, serial, VCI bus and Melmevo bus usage percentages. It
            // is 0 when the module neither logs nor outputs CAN, and it never goes below 0.
            get
            {
                var max = 0d;
                var logging = this as ILogging;
                if (logging != null)
                {
                    if (logging.LogOptions.LogChannelUsagePercent > max)
                    {
                        max = logging.LogOptions.LogChannelUsagePercent;
                    }
                    if (logging.LogOptions.SerialDataUsagePercent > max)
                    {
                        max = logging.LogOptions.SerialDataUsagePercent;
                    }
                }
                var canOutput = this as IVBoxCanOutput;
                if (canOutput != null)
                {
                    if (canOutput.VBoxCan.VciBusUsage > max)
                    {
                        max = canOutput.VBoxCan.VciBusUsage;
                    }
                    if (canOutput.VBoxCan.MelmevoBusUsage > max)
                    {
                        max = canOutput.VBoxCan.MelmevoBusUsage;
                    }
                }
                // For example, a log usage of 40, serial usage of 55, VCI bus usage of 70 and
                // Melmevo bus usage of 20 returns 70.
                return max;
            }
        }

        /// <summary>
        /// Gets the logged can channels as available channels
        /// </summary>
        /// <returns></returns>
        public virtual List<AvailableChannel> GetLoggedCanChannelsAsAvailableChannels()
        {
            // Base modules have no logged CAN channels. Modules supporting CAN modules override
            // this, and both UpdateAvailableChannels and GetAvailableChannelsStandard draw their
            // CAN entries from it.
            return new List<AvailableChannel>();
        }

        /// <summary>
        /// Gets the number of can channels being logged
        /// </summary>
        /// <returns>The number of external/internal channels logged</returns>
        public virtual ValueTuple<int, int> GetNumberOfCanChannelsBeingLogged()
        {
            // Item1 is the external count and Item2 the internal count; the base reports (0, 0).
            return new ValueTuple<int, int>(0, 0);
        }

        /// <summary>
        /// Updates the available channels
        /// </summary>
        public void UpdateAvailableChannels(CanModuleChannel channel)
        {
            //This needs to be done on the main thread.
            Application.Current.Dispatcher.Invoke(new Action(() => {
                // Reading the property builds the cache if it is still null, so a first update
                // also triggers the full build.
                var updatedChannels = AvailableChannels;

                // A logged channel is added only if no entry already wraps it. The entry comes
                // from GetLoggedCanChannelsAsAvailableChannels so that it carries that method's
                // serial and unit information. Nothing is added if the module does not support CAN
                // modules or the channel is missing from that list.
                if (channel.IsBeingLogged)
                {
                    var found = false;
                    foreach (AvailableChannel c in updatedChannels)
                    {
                        if (c.Channel == channel)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        if (this is ISupportsMelmevoCanModules)
                        {
                            foreach (AvailableChannel c in GetLoggedCanChannelsAsAvailableChannels())
                            {
                                if (c.Channel == channel)
                                {
                                    updatedChannels.Add(c);
                                    // Leaving right after the first match means at most one entry
                                    // is added for each call.
                                    return;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // An unlogged channel removes only the first entry wrapping it, and the loop
                    // stops there. If no entry matches, the list is left as it is.
                    for (int i = 0; i < updatedChannels.Count; i++)
                    {
                        if (updatedChannels[i].Channel == channel)
                        {
                            if (!channel.IsBeingLogged)
                            {
                                // The return that follows leaves i unchanged, so the captured
                                // index still points at the matched entry when the removal runs.
                                UiDispatcher.Invoke(new Action(() => updatedChannels.RemoveAt(i)));
                            }

                            return;
                        }
                    }
                }
            }));
        }

        protected override bool CanExecuteWriteEepromSettingsToUnit(object param)
        {
            // The flag is set only if it was not already set, and cleared only in that case. A
            // call nested inside an outer check therefore does not clear a flag the outer caller
            // still relies on.
            var originalValue = IsCheckingCanExecute;
            if (!originalValue)
            {
                IsCheckingCanExecute = true;
            }
            var result = base.CanExecuteWriteEepromSettingsToUnit(param);
            if (!originalValue)
            {
                IsCheckingCanExecute = false;
            }

            if (result)
            {
                // When the base allows writing, the tooltip text is passed unchanged from the
                // field back through the WriteToUnitToolTip setter.
                var builder = new StringBuilder(writeToUnitToolTip);
                WriteToUnitToolTip = builder.ToString();
            }
            return result;
        }


        /// <summary>
        /// Returns 1, 0 or -1 after comparing "major.minor" plus a trailing build letter against
        /// the required values. Unparseable versions also give -1. Major and minor compare as
        /// integers, so for (2,10,'a'): "2.10b" gives 1 because 'b' beats 'a', and "2.9z" gives -1
        /// because 9 is less than 10.
        /// </summary>
        internal int CompareHardwareVersion(string hardwareVersion, int requiredMajor, int requiredMinor, char requiredbuild)
        {
            var result = -1;

            // The last character is taken as the build letter and lowercased, then compared by its
            // character code.
            var module = hardwareVersion.ToLower().Substring(hardwareVersion.Length - 1);
            byte build = (byte)module[0];

            hardwareVersion = hardwareVersion.Remove(hardwareVersion.Length - 1);
            var index = hardwareVersion.IndexOf('.');
            // After the build letter is stripped, the dot must be neither the first nor the last
            // character, so both the major and minor parts are non-empty.
            if (index > 0 && index < (hardwareVersion.Length - 1))
            {
                int major;
                int minor;
                if (int.TryParse(hardwareVersion.Substring(0, index), out major) &&
                    int.TryParse(hardwareVersion.Substring(index + 1, hardwareVersion.Length - (index + 1)), out minor))
                {

                    if (major > requiredMajor)
                    {
                        result = 1;
                    }
                    else if (major < requiredMajor)
                    {
                        result = -1;
                    }
                    else if (minor > requiredMinor)
                    {
                        result = 1;
                    }
                    else if (minor < requiredMinor)
                    {
                        result = -1;
                    }
                    else
                    {
                        // The required build is lowercased too, so 'B' and 'b' compare equal.
                        var required = (byte)requiredbuild.ToString().ToLower()[0];
                        if (build > required)
                        {
                            result = 1;
                        }
                        else if (build < required)
                        {
                            result = -1;
                        }
                        else
                        {
                            result = 0;
                        }
                    }
                }
            }
            return result;
        }

        private void CheckForVciModules(IVBoxApi vboxApi)
        {
            // The CAN database command exists only while a module with the FMUX record id is
            // present. Otherwise the command is removed and the selected signal and database are
            // cleared, so no earlier selection remains.
            bool moduleFound = false;
            foreach (IVBoxApiModule module in vboxApi.Modules.Where(m => m.VbbId == MelmevoDataFile.VbbFile.RecordId.FMUX))
            {
                moduleFound = true;
                break;
            }
            LoadCanDataBase = moduleFound ? new MelmevoCommand(ExecuteLoadCanDataBase, CanExecuteLoadCanDataBase) : null;
            if (!moduleFound)
            {
                SelectedCanDataBaseSignal = null;
                CanDataBase = null;
            }
        }

        private void CheckForVciModules()
        {
            var moduleFound = false;
            var sup = this as ISupportsMelmevoCanModules;
            // If CanModules or its Modules collection is null, no module is found and the CAN
            // database state is cleared below.
            if (sup != null && sup.CanModules != null && sup.CanModules.Modules != null)
            {
                foreach (CanBaseModule module in sup.CanModules.Modules)
                {
                    // Only UnitType 11 or 35 counts, and the first match ends the search.
                    if (module.UnitType == 11 || module.UnitType == 35)
                    {
                        moduleFound = true;
                        break;
                    }
                }
            }

            LoadCanDataBase = moduleFound ? new MelmevoCommand(ExecuteLoadCanDataBase, CanExecuteLoadCanDataBase) : null;
            if (!moduleFound)
            {
                SelectedCanDataBaseSignal = null;
                CanDataBase = null;
            }
        }


        protected List<AvailableChannel> GetAvailableChannelsVBoxApi(IVBoxApi vboxApi)
        {
            // NotUsed always comes first. A channel is added only if it is logged, configured
            // correctly and allowed by IsUsedInAvailableChannels for its module id. Each entry
            // carries that id, the channel, the unit type and the serial number.
            List<AvailableChannel> channels = new List<AvailableChannel> { AvailableChannel.NotUsed };

            channels.AddRange(vboxApi.Modules.SelectMany(m => m.Channels.Where(
                channel => VBoxApiChannelBase.IsUsedInAvailableChannels(m.VbbId, channel.Index) && channel.IsBeingLogged && channel.IsConfiguredOk).Select(
                    c => new AvailableChannel(c.Index, new ValueTuple<MelmevoDataFile.VbbFile.RecordId, VBoxApiChannelBase, ushort>(m.VbbId, c, m.UnitType), c.IsBeingSentOverSerial, m.SerialNumber))));
            return channels;
        }

        private List<AvailableChannel> GetAvailableChannelsStandard()
        {
            var availableChannels = new List<AvailableChannel>();

            // A module without IStandardChannels gets an empty list, without even the NotUsed
            // entry, whatever CAN support it has.
            if (!(this is IStandardChannels))
            {
                return availableChannels;
            }

            availableChannels.Add(AvailableChannel.NotUsed);
            foreach (StandardChannel c in ((IStandardChannels)this).StandardChannels.Channels)
            {
                availableChannels.Add(new AvailableChannel(c.Index, c, c.IsBeingSentOverSerial));
            }

            // Unit types 60 and 107 get two fixed entries at indexes 10 and 11, labelled from
            // resources and marked as not sent over serial.
            if (UnitType == 60 || UnitType == 107)
            {
                availableChannels.Add(new AvailableChannel(10, BaseModulesResources.BrakeDistance, false));
                availableChannels.Add(new AvailableChannel(11, BaseModulesResources.Distance, false));
            }

            if (this is IInternalAnalogueToDigital)
            {
                foreach (InternalAnalogueToDigitalChannel c in ((IInternalAnalogueToDigital)this).InternalAnalogueToDigital.Channels)
                {
                    availableChannels.Add(new AvailableChannel(c.ChannelIndex, c, c.IsBeingSentOverSerial));
                }
            }

            var hub = this as ISupportsMelmevoCanModules;
            if (hub != null)
            {
                var loggedChannels = GetLoggedCanChannelsAsAvailableChannels();
                // Four passes order the CAN channels: serial from external modules, serial from
                // internal modules, non-serial from external, then non-serial from internal. The
                // four conditions exclude each other, so each channel is added at most once.
                // Channels whose serial number and unit type match no module are left out.
                for (var i = 0; i < 4; i++)
                {
                    foreach (var channel in loggedChannels)
                    {
                        var module = hub.CanModules.Modules.FirstOrDefault(m => m.SerialNumber == channel.SerialNumber && m.UnitType == channel.UnitType);
                        if (module != null)
                        {
                            switch (i)
                            {
                                case 0:
                                    if (channel.IsBeingSentOverSerial && !module.IsInternalModule)
                                    {
                                        availableChannels.Add(channel);
                                    }
                                    break;
                                case 1:
                                    if (channel.IsBeingSentOverSerial && module.IsInternalModule)
                                    {
                                        availableChannels.Add(channel);
                                    }
                                    break;
                                case 2:
                                    if (!channel.IsBeingSentOverSerial && !module.IsInternalModule)
                                    {
                                        availableChannels.Add(channel);
                                    }
                                    break;
                                case 3:
                                    if (!channel.IsBeingSentOverSerial && module.IsInternalModule)
                                    {
                                        availableChannels.Add(channel);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            return availableChannels;
        }

        private List<AvailableChannel> GetAvailableChannels()
        {
            var asIvBoxApi = this as IVBoxApi;
            // A module implementing IVBoxApi always takes the VBOX API path, even if it also has
            // standard channels.
            return (asIvBoxApi == null) ? GetAvailableChannelsStandard() : GetAvailableChannelsVBoxApi(asIvBoxApi);
        }
    }
}
