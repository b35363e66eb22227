using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Melmevo.Core;
using Melmevo.Comms.Serial;
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    public abstract partial class VBoxModule : SpeedSensorModule, ILogging, ISupportsMelmevoCanModules, IStandardChannels, IVBoxSerialOutput, IOutputConfigure
    {
        #region Private Constants

        /// <summary>
        /// Each configuration record is read and written in 26-byte slices, so a buffer must be a
        /// whole multiple of this size.
        /// </summary>
        private const int CanModuleConfigurationSize = 26;
        private const short Vb3iUnitType = 22;
        private const short Vb3iVariantUnitType = 24;
        private const short Vb3iSlpV1UnitType = 60;
        private const short Vb3iSlpV2UnitType = 107;
        private const short Vb4UnitType = 36;
        private const short Vb4SxUnitType = 41;
        private const short Vb4V2UnitType = 58;
        private const short SerialImu04 = 23;
        private const int SerialImu04Serial = 30006;
        private const uint EcuHeartbeatIdentifier = 802;
        private const double ObdRate500kB = 500000;

        #endregion

        #region Protected Members

        protected MelmevoCanModules canModules;
        protected StandardVBoxChannels standardChannels;
        protected LogOptions logOptions;

        #endregion

        #region Public Members

        /// <summary>
        /// Get or set the ISupportsMelmevoCanModules
        /// </summary>
        public abstract MelmevoCanModules CanModules { get; set; }

        /// <summary>
        /// Get or set the LogOptions
        /// </summary>
        public abstract LogOptions LogOptions { get; set; }

        /// <summary>
        /// Get or set the OutputConfigure
        /// </summary>
        public abstract OutputConfigure OutputConfigure { get; set; }

        /// <summary>
        /// Get or set the StandardChannels
        /// </summary>
        public abstract StandardVBoxChannels StandardChannels { get; set; }

        #endregion

        #region Abstract Methods

        /// <summary>
        /// Apply the changes made to the output configuration.
        /// </summary>
        public abstract bool ApplyOutputConfigureChanges();

        /// <summary>
        /// Create the CAN modules for this unit.
        /// </summary>
        public abstract MelmevoCanModules CreateCanModules();

        /// <summary>
        /// Destroy the CAN modules of this unit.
        /// </summary>
        public abstract void DestroyCanModules();

        /// <summary>
        /// Get the second log and telemetry channel addresses for the CAN channels.
        /// </summary>
        public abstract void GetCanLogTelemAddresses(out uint logChannels2, out uint telemetryChannels2);

        /// <summary>
        /// Get the current CAN module configuration.
        /// </summary>
        public abstract CanModuleConfigurationDefinition[] GetCanModuleConfiguration();

        /// <summary>
        /// Get the EEPROM layout information for the CAN modules.
        /// </summary>
        public abstract void GetCanModuleEepromInformation(out byte[] eepromData, out int canModuleCountAddress, out int canModulesSize, out int canModulesAddress, out int canModuleConfigurationSize, out int canModuleConfigurationAddress);

        /// <summary>
        /// Get the EEPROM layout information for the log and telemetry channels.
        /// </summary>
        public abstract List<Tuple<uint, uint, uint, uint>> GetLogTelemEepromInformation();

        /// <summary>
        /// Set the test value.
        /// </summary>
        public abstract bool SetTestValue(double value);

        /// <summary>
        /// Start or stop the test mode.
        /// </summary>
        public abstract bool StartStopTestMode(bool startTest, bool stopGpsRequired);

        #endregion

        #region Construction

        /// <summary>
        /// Protected constructor for create new object of the <see cref="VBoxModule"></see> class
        /// </summary>
        /// <param name="moduleSetup">Setup data for this module.</param>
        protected VBoxModule(ModuleSetup moduleSetup)
            :
            this(moduleSetup, null)
        {
        }

        /// <summary>
        /// Protected constructor for create new object of the <see cref="VBoxModule"></see> class
        /// </summary>
        /// <param name="moduleSetup">Setup data for this module.</param>
        /// <param name="assembly"><see cref="Assembly"/> from which to get resources.</param>
        protected VBoxModule(ModuleSetup moduleSetup, Assembly assembly)
            : base(moduleSetup, assembly)
        {
            //Calculate Log Usage
            CalculateLogUsage();

            //Calculate Serial usage
            CalculateSerialUsage();

            //Get percentages
            CheckSerialAndCanBusBandWidthUsage(UnitType, vBoxCan, this as IAdas, canModules, this as ICanPassThrough, this as IInternalAnalogueToDigital, logOptions, CanBusType.Melmevo);

            // Recalculate on Log rate or Serial Output rate change
            logOptions.PropertyChanged += (s, e) =>
                                          {
                                              // Only these two properties change the bandwidth
                                              // result, so other LogOptions changes are ignored
                                              // here.
                                              if (string.Equals(e.PropertyName, "LogRate") ||
                                                  string.Equals(e.PropertyName, "SerialOutputRate"))
                                              {
                                                  // The recheck always tests the Melmevo bus, which
                                                  // matches the flag passed from the constructor.
                                                  CheckSerialAndCanBusBandWidthUsage(UnitType, vBoxCan, this as IAdas, canModules, this as ICanPassThrough, this as IInternalAnalogueToDigital, logOptions, CanBusType.Melmevo);
                                              }
                                          };
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Base Method to assign Advanced Logging configuration to External Can Channels
        /// </summary>
        public virtual void GetAdvancedLoggingDataForEeprom()
        {
        }

        /// <summary>
        /// Gets the total channels being sent over serial as a count.
        /// </summary>
        /// <value>The total channels being sent serially through serial.</value>
        public override int TotalChannelsBeingSentOverSerial => CanModules?.TotalChannelsBeingSentSerially ?? 0;

        /// <summary>
        /// Returns the number of Can channels being logged
        /// </summary>
        /// <returns>The total channels being logged and the total being logged that are not on Internal modules</returns>
        public override (int, int) GetNumberOfCanChannelsBeingLogged()
        {
            // Falls back to the base count when no CAN modules are attached.
            return CanModules?.GetChannelsBeingLogged() ?? base.GetNumberOfCanChannelsBeingLogged();
        }

        /// <summary>
        /// Get an array of <see cref="CanModuleConfiguration"/> from a byte array formatted as a <see cref="CanModuleConfigurationDefinition"/>
        /// </summary>
        /// <param name="data">The byte array to format</param>
        /// <returns>An array of <see cref="CanModuleConfiguration"/> </returns>
        public virtual CanModuleConfigurationDefinition[] GetCanModuleConfiguration(byte[] data)
        {
            // A length that is not a multiple of 26 returns null rather than a partial array. An
            // empty buffer gives an empty array, for example 52 bytes give two records.
            if ((data.Length % CanModuleConfigurationSize) == 0)
            {
                CanModuleConfigurationDefinition[] canModuleConfiguration = new CanModuleConfigurationDefinition[data.Length / CanModuleConfigurationSize];

                for (int i = 0; i < canModuleConfiguration.Length; i++)
                {
                    // Record i starts at byte 26 * i, so record 2 covers bytes 52 to 77.
                    canModuleConfiguration[i] = (CanModuleConfigurationDefinition)StructureFunctions.Create(data.Skip(CanModuleConfigurationSize * i).Take(CanModuleConfigurationSize).ToArray(), typeof(CanModuleConfigurationDefinition));
                }

                return canModuleConfiguration;
            }

            return null;
        }

        /// <summary>
        /// Get a byte array of a <see cref="CanModuleConfigurationDefinition"/> array
        /// </summary>
        /// <param name="canModuleConfiguration">The CanModuleConfigurationBuffer</param>
        /// <returns>The Can Module Configuration formatted as a byte array</returns>
        public virtual byte[] GetCanModuleConfigurationAsByteArray(CanModuleConfigurationDefinition[] canModuleConfiguration)
        {
            List<byte> buffer = new List<byte>();

            // Records are written back to back in array order, which is the layout
            // GetCanModuleConfiguration(byte[]) reads back.
            foreach (CanModuleConfigurationDefinition configuration in canModuleConfiguration)
            {
                buffer.AddRange(StructureFunctions.StructureToByteArray(configuration));
            }

            return buffer.ToArray();
        }

        /// <summary>
        /// Calculate the percentage of the available log channels in use.
        /// </summary>
        public static void CalculateLogUsage(short unitType, Version version, ILogging logging, IStandardChannels standardChannels, ISupportsMelmevoCanModules canModules, IInternalAnalogueToDigital internalAtoD, IKalmanFilter kalmanFilter)
        {
            // With no log options or standard channels the percentage is left unchanged.
            if (logging != null && logging.LogOptions != null && standardChannels != null)
            {
                //Work out which log rate settings have been chosen
                double logRate = (int)logging.LogOptions.LogRate;

                // Divide this by the default to get a proportion ie 100/100 = 1
                logRate /= (int)logging.LogOptions.DefaultLogRate;

                // Get the maximum number of channels allowed
                int max = canModules == null || canModules.CanModules == null
                              ? 0
                              : MaximumCanLogChannelsAllowed(unitType, version, kalmanFilter);

                // Multiply this by the maximum number of Channels available
                logRate *= MaximumLogChannelsAllowed(unitType, kalmanFilter) + max;

                //Get the number of channels that we are Logging from VBox or Messanger, Internal or Can modules
                int actual = standardChannels.StandardChannels.ChannelsBeingLogged;
                // For example, at half the default log rate with 13 + 32 channels the capacity is
                // 0.5 * 45 = 22.5, so 9 logged channels give 40 percent.
                if (canModules != null)
                {
                    // A missing module collection counts as zero logged CAN channels.
                    actual += canModules.CanModules?.TotalChannelsBeingLogged ?? 0;
                }

                if (internalAtoD != null)
                {
                    // This reads InternalAnalogueToDigital without a null check, so an implementer
                    // must supply that object.
                    actual += internalAtoD.InternalAnalogueToDigital.TotalChannelsBeingLogged;
                }

                // Multiply it by 100 to get percentagageized.
                double percent = actual * 100;

                // Divide it by the number we worked out in the first part to get the percentages
                percent /= logRate;

                // Set it when done
                logging.LogOptions.LogChannelUsagePercent = percent;
            }
        }

        /// <summary>
        /// Calculate the percentage of the available serial bandwidth in use.
        /// </summary>
        public static void CalculateSerialUsage(short UnitType, ILogging logging, IStandardChannels standardChannels, ISupportsMelmevoCanModules canModules, IInternalAnalogueToDigital internalAtoD, IAdasV2 adasv2)
        {
            if (logging != null && logging.LogOptions != null && standardChannels != null)
            {
                // At 115200 baud with 10 bits per byte, the link carries 11520 bytes per second.
                double maximumDataPerSecond = 115200 / 10; //bytes per second

                //Now see what the update rate is set at and divide by this, this gives the maximum data per update
                switch (logging.LogOptions.SerialOutputRate)
                {
                    case SerialOutputRate._1Hz:
                        // Each divisor is 100 over the rate in Hz, so the result is the bytes
                        // available per message. For example, 20 Hz gives 11520 / 5 = 2304 bytes.
                        maximumDataPerSecond /= 100;
                        break;
                    case SerialOutputRate._2Hz:
                        maximumDataPerSecond /= 50;
                        break;
                    case SerialOutputRate._5Hz:
                        maximumDataPerSecond /= 20;
                        break;
                    case SerialOutputRate._20Hz:
                        maximumDataPerSecond /= 5;
                        break;
                    case SerialOutputRate._50Hz:
                        maximumDataPerSecond /= 2;
                        break;
                    case SerialOutputRate._100Hz:
                        maximumDataPerSecond /= 1;
                        break;
                    case SerialOutputRate._200Hz:
                        maximumDataPerSecond /= 0.5;
                        break;
                }

                // Each selected standard channel contributes a bit to one combined flag value,
                // which sets the message layout.
                VBoxChannel channels = 0;
                foreach (StandardChannel standardChannel in standardChannels.StandardChannels.Channels.Where(c => c.IsBeingSentOverSerial))
                {
                    channels |= standardChannel.Channel;
                }

                // The three 3i unit types use the VBox3i message format, and every other unit uses
                // the VBox2i format.
                int serialDataLength = ComPort.CalculateStandardChannelsMessageLength(UnitType == Vb3iUnitType || UnitType == Vb3iSlpV1UnitType || UnitType == Vb3iSlpV2UnitType ? VBoxType.VBox3i : VBoxType.VBoxII, channels);

                //See if we have CAN Can Channels being sent out on serial.
                if (canModules?.CanModules != null)
                {
                    // Each CAN channel and each ADAS channel sent serially adds 4 bytes to the
                    // message.
                    serialDataLength += (canModules.CanModules.TotalChannelsBeingSentSerially + (adasv2 != null ? adasv2.ChannelsBeingSentOverSerialCount : 0)) * 4;
                }

                //See if we have Internal Analogue Inputs being sent out on serial
                if (internalAtoD != null)
                {
                    // Internal A-to-D channels add to the serial message only on the 3i unit
                    // types.
                    switch (UnitType)
                    {
                        case Vb3iUnitType:
                        case Vb3iSlpV1UnitType:
                        case Vb3iSlpV2UnitType:
                            serialDataLength += internalAtoD.InternalAnalogueToDigital.TotalChannelsBeingSentSerially * 4;
                            break;
                    }
                }

                // For example, a 200-byte message at 20 Hz uses 200 * 100 / 2304, which is about
                // 8.7 percent.
                double percent = serialDataLength * 100;

                //Divide it by the number we worked out in the first part to get the percentages
                percent /= maximumDataPerSecond;

                //Set it when done
                logging.LogOptions.SerialDataUsagePercent = percent;
            }
        }

        /// <summary>
        /// Returns the number of Can channels being logged
        /// </summary>
        /// <returns>The total channels being logged and the total being logged that are not on Internal modules</returns>
        public static Tuple<int, int> CanChannelsBeingLogged(MelmevoCanModules canModules)
        {
            int totalChannelsBeingLogged = 0;
            int totalExternalChannelsBeingLogged = 0;

            if (canModules != null)
            {
                foreach (CanBaseModule module in canModules.Modules)
                {
                    foreach (CanModuleChannel channel in module.Channels.Where(c => c.IsBeingLogged))
                    {
                        totalChannelsBeingLogged++;
                        // Internal-module channels count toward the total but not toward the
                        // external count.
                        if (module.IsInternalModule == false)
                        {
                            totalExternalChannelsBeingLogged++;
                        }
                    }
                }
            }

            return Tuple.Create(totalChannelsBeingLogged, totalExternalChannelsBeingLogged);
        }

        /// <summary>
        /// Sets any external modules that have logging enabled or disabled.
        /// </summary>
        public static void CheckLogEnabledStatus(VBoxCan vBoxCan, ISupportsMelmevoCanModules canModules, IAdas adas, ICanPassThrough canPassThrough)
        {
            // This only refreshes in-use flags. It does not recompute usage, which the caller must
            // do afterwards.
            if (canModules != null && canModules.CanModules != null)
            {
                // Check each module
                foreach (CanBaseModule module in canModules.CanModules.Modules)
                {
                    // Check Each channel on the module
                    foreach (var channel in module.Channels)
                    {
                        channel.CheckForLogEnabled();
                    }
                }
            }

            if (vBoxCan != null)
            {
                foreach (var canOutput in vBoxCan.Output)
                {
                    canOutput.CheckForInUseEnabled();
                }
            }

            if (adas != null)
            {
                foreach (var canOutput in adas.Adas.CanOutput)
                {
                    canOutput.CheckForInUseEnabled();
                }
            }

            if (canPassThrough != null && canPassThrough.CanPassThrough != null && canPassThrough.CanPassThrough.Channels != null)
            {
                foreach (var channel in canPassThrough.CanPassThrough.Channels)
                {
                    channel.CheckForInUseEnabled();
                }
            }
        }

        /// <summary>
        /// Returns false when a bus that is checked has too many messages, and it also sets the
        /// error and usage properties on vBoxCan.
        /// </summary>
        public static bool CheckSerialAndCanBusBandWidthUsage(short unitType, VBoxCan vBoxCan, IAdas adas, MelmevoCanModules canModules, ICanPassThrough canPassThrough, IInternalAnalogueToDigital internalAnalogueToDigital, LogOptions logOptions, CanBusType canBus)
        {
            bool returnValue = false;
            int totalUsageMelmevo = 0;
            int totalUsageVCI = 0;
            if (vBoxCan != null)
            {
                //Check if VBox CAN is Enabled
                foreach (StandardCanOutputChannel channel in vBoxCan.Output)
                {
                    if (vBoxCan.IsOutputEnabled && channel.IsInUse)
                    {
                        totalUsageVCI++;
                        // SLP units do not count an enabled output here because the loop below
                        // already adds one per channel.
                        if (unitType != Vb3iSlpV1UnitType && unitType != Vb3iSlpV2UnitType)
                        {
                            totalUsageMelmevo++;
                        }
                    }

                    //If this is a VBox 3iSL then always add 1 to the Melmevo count to ensure that ECU and ADC data does not exceed bandwidth if for instance the VBox is ECU Init chanel is not in use.
                    if (unitType == Vb3iSlpV1UnitType || unitType == Vb3iSlpV2UnitType)
                    {
                        // but only if the heratbeat channel is not being used, in which case this has already been counted for.
                        if (channel.DefaultIdentifier != EcuHeartbeatIdentifier)
                        {
                            totalUsageMelmevo++;
                        }
                    }
                }
            }

            if (adas != null && adas.Adas != null)
            {
                foreach (StandardCanOutputChannel channel in adas.Adas.CanOutput.Where(i => i.IsInUse))
                {
                    totalUsageVCI++;
                }
            }

            if (canPassThrough != null && canPassThrough.CanPassThrough != null)
            {
                foreach (CanPassThroughChannel channel in canPassThrough.CanPassThrough.Channels.Where(i => i.IsInUse))
                {
                    totalUsageVCI++;
                }
            }

            // Add one for the ECU Info, which is always on
            totalUsageMelmevo++;

            //Get all the CanChannels being logged
            if (canModules != null && canModules.Modules != null)
            {
                foreach (CanBaseModule module in canModules.Modules)
                {
                    // Channels are packed two per CAN message, so each pair with at least one
                    // logged channel costs one message. An odd last channel is checked alone.
                    for (int i = 0; i < module.Channels.Count; i += 2)
                    {
                        if (module.Channels[i].IsBeingLogged || (((i + 1) < module.Channels.Count) && module.Channels[i + 1].IsBeingLogged))
                        {
                            totalUsageMelmevo++;
                        }
                    }
                }
            }

            if (internalAnalogueToDigital != null && internalAnalogueToDigital.InternalAnalogueToDigital != null && internalAnalogueToDigital.InternalAnalogueToDigital.Channels != null)
            {
                //Get all the AtoD being logged
                for (int i = 0; i < internalAnalogueToDigital.InternalAnalogueToDigital.Channels.Count; i += 2)
                {
                    // A-to-D channels are also counted two per message, the same way as the module
                    // channels.
                    if (internalAnalogueToDigital.InternalAnalogueToDigital.Channels[i].IsBeingLogged || (((i + 1) < internalAnalogueToDigital.InternalAnalogueToDigital.Channels.Count) && internalAnalogueToDigital.InternalAnalogueToDigital.Channels[i + 1].IsBeingLogged))
                    {
                        totalUsageMelmevo++;
                    }
                }
            }

            // Calculate the value
            if (vBoxCan != null && logOptions != null)
            {
                // Get main OBDII BAUD Rate
                double obdBaud;
                // 3i unit types always use 500 kbit/s on the main bus, while other units use the
                // configured user CAN baud rate.
                if (unitType == Vb3iSlpV1UnitType || unitType == Vb3iSlpV2UnitType || unitType == Vb3iUnitType || unitType == Vb3iVariantUnitType)
                {
                    obdBaud = ObdRate500kB;
                }
                else
                {
                    obdBaud = vBoxCan.BaudRateKHz * 1000;
                }

                // Get User CAN Baud Rate (If we are sued for the melmevo Module usage)
                double vciBaud = vBoxCan.BaudRateKHz * 1000;

                // Get our Log Rate
                double logRate = 10000.0 / (int)logOptions.LogRate;

                // Calculate the usage
                double melmevoUsage = obdBaud / logRate;
                double vciUsage = vciBaud / logRate;

                // Work out how many messages
                melmevoUsage = Math.Floor(melmevoUsage / 128);
                vciUsage = Math.Floor(vciUsage / 128);

                returnValue = true;

                // Using a count equal to the capacity already counts as an error, so at least one
                // slot is always kept free.
                if (totalUsageMelmevo < Math.Floor(melmevoUsage))
                {
                    vBoxCan.MelmevoBusBandWidthError = false;
                }
                else
                {
                    // A Melmevo overflow only fails the result when the Melmevo bus was asked
                    // for.
                    if ((canBus & CanBusType.Melmevo) == CanBusType.Melmevo)
                    {
                        returnValue = false;
                    }
                    if (vBoxCan.MelmevoBusBandWidthError == false)
                    {
                        vBoxCan.MelmevoBusBandWidthError = true;
                    }
                }

                // A VCI overflow only fails the result when the VCI bus was asked for.
                if (totalUsageVCI < Math.Floor(vciUsage))
                {
                    vBoxCan.VciBusBandWidthError = false;
                }
                else
                {
                    if ((canBus & CanBusType.Vci) == CanBusType.Vci)
                    {
                        returnValue = false;
                    }
                    if (vBoxCan.VciBusBandWidthError == false)
                    {
                        vBoxCan.VciBusBandWidthError = true;
                    }
                }

                // If the capacity rounded down to zero, this division gives infinity or NaN.
                melmevoUsage = (totalUsageMelmevo * 100) / melmevoUsage;
                vBoxCan.MelmevoBusUsage = melmevoUsage;

                vciUsage = (totalUsageVCI * 100) / vciUsage;
                vBoxCan.VciBusUsage = vciUsage;
            }

            return returnValue;
        }

        /// <summary>
        /// Helper method to make sure that the channel being returned is contained in the ObservableCollection of AvailableChannels.    
        /// </summary>
        /// <param name="sender">The VBox to get the AvailableChannels Collection</param>
        /// <param name="channel">The AvailableChannels to test</param>
        /// <returns>The tested channel within the ObservableCollection. If it is not found the first channel is returned.</returns>
        public static AvailableChannel _GetAvailableChannel(IStandardChannels sender, AvailableChannel channel)
        {
            // Test the channels in the ObservableCollection AvailableChannels
            var availableChannels = new System.Collections.ObjectModel.ObservableCollection<AvailableChannel>(sender.AvailableChannels);
            AvailableChannel availableChannel = null;
            foreach (AvailableChannel availableChannelTest in availableChannels)
            {
                if (availableChannelTest.SerialNumber == channel.SerialNumber && availableChannelTest.UnitType == channel.UnitType && availableChannelTest.SubType == channel.SubType && availableChannelTest.Index == channel.Index)
                {
                    availableChannel = availableChannelTest;
                    break;
                }
            }

            // Set the first channel to channel if not found
            if (availableChannel == null)
            {
                 // Throws when AvailableChannels is empty, because there is no first channel to
                 // fall back to.
                 availableChannel = availableChannels[0];
            }

            return availableChannel;
        }

        /// <summary>
        /// Work out how many modules there are
        /// </summary>
        /// <param name="canModules">Can Module Information</param>
        /// <returns>Count of the number of modules before reaching a empty module</returns>
        public static byte GetModuleCount(CanModulesDefinition[] canModules)
        {
            byte count = 0;
            foreach (CanModulesDefinition module in canModules)
            {
                // Counting stops at the first entry whose unit type is zero or less, so later
                // entries are ignored.
                if (module.UnitType <= 0)
                {
                    break;
                }

                count++;
            }

            return count;
        }

        /// <summary>
        /// Return the maximum number of Can Log Channels allowed.
        /// </summary>
        public static int MaximumCanLogChannelsAllowed(short unitType, Version version, IKalmanFilter kalmanFilter)
        {
            // For the CAN limit, only the Kalman position and velocity levels count. IMU
            // availability does not count here, unlike in MaximumLogChannelsAllowed.
            bool kalmanFilterEnabled = kalmanFilter != null && kalmanFilter.KalmanFilter != null
                && (kalmanFilter.KalmanFilter.PositionLevel != 0 || kalmanFilter.KalmanFilter.VelocityLevel != 0);
            int max = 0;
            switch (unitType)
            {
                case Vb3iUnitType:
                // version is only read for the SLP V1 type. For that type, a version at or above
                // Vb3i8KEeprom raises the limit from 32 to 64.
                case Vb3iSlpV1UnitType:
                    //VBox Can Channels needs to be 3i version 11 or above to be recieved
                    max = kalmanFilterEnabled ? 16
                        : unitType == Vb3iSlpV1UnitType && version.CompareTo(Vb3i8KEeprom) != -1 ? 64 : 32;
                    break;
                case Vb3iSlpV2UnitType:
                    max = kalmanFilterEnabled ? 16 : 64;
                    break;
                case Vb4UnitType:
                case Vb4SxUnitType:
                case Vb4V2UnitType:
                    max = kalmanFilterEnabled ? 10 : 20;
                    break;
                default:
                    max = kalmanFilterEnabled ? 16 : 24;
                    break;
            }

            return max;
        }

        /// <summary>
        /// Return the maximum total number of log channels allowed.
        /// </summary>
        public static int MaximumLogChannelsAllowed(short unitType, IKalmanFilter kalmanFilter)
        {
            // Here IMU availability also enables the filter, which raises the default limit from 9
            // to 13.
            bool kalmanFilterEnabled = kalmanFilter != null && kalmanFilter.KalmanFilter != null
                && (kalmanFilter.KalmanFilter.PositionLevel != 0 || kalmanFilter.KalmanFilter.VelocityLevel != 0 || kalmanFilter.KalmanFilter.IsImuAvailable);
            int max = 0;
            switch (unitType)
            {
                case Vb3iUnitType:
                case Vb3iSlpV1UnitType:
                case Vb3iSlpV2UnitType:
                case Vb4UnitType:
                case Vb4SxUnitType:
                case Vb4V2UnitType:
                    max = 13;
                    break;

                default:
                    max = kalmanFilterEnabled ? 13 : 9;
                    break;
            }

            return max;
        }

        /// <summary>
        /// Gets the channels that are being logged as AvailableChannels
        /// </summary>
        /// <returns>List of available channels</returns>
        public override List<AvailableChannel> GetLoggedCanChannelsAsAvailableChannels()
        {
            // Throws when CanModules is null, unlike the null-checked members above.
            return CanModules.GetLoggedCanChannelsAsAvailableChannels();
        }

        /// <summary>
        /// Restarts serial communications for.
        /// </summary>
        public void RestartComms(ComPort port)
        {
            RestartSerialComms(port, true);
        }

        /// <summary>
        /// Something about the LogRate has changed, correct the object values.
        /// </summary>
        protected void CalculateLogUsage()
        {
            CalculateLogUsage(UnitType, Version, this, this, this, this as IInternalAnalogueToDigital, this as IKalmanFilter);
        }

        /// <summary>
        /// Something about the SerialRate has changed, correct the object values.
        /// </summary>
        protected void CalculateSerialUsage()
        {
            CalculateSerialUsage(UnitType, this, this, this, this as IInternalAnalogueToDigital, this as IAdasV2);
        }

        /// <summary>
        /// Sets the log enabled status
        /// </summary>
        protected void CheckLogEnabledStatus()
        {
            // When there are no CAN modules, nothing is refreshed, not even the log usage.
            if (canModules != null)
            {
                CheckLogEnabledStatus(vBoxCan, this, this as IAdas, this as ICanPassThrough);
                CalculateLogUsage();
            }
        }

        /// <summary>
        /// Base overridden method to write the EEPROM Settings to unit
        /// </summary>
        /// <param name="param">url to the setup file.</param>
        protected override void ExecuteWriteEepromSettingsToUnit(object param)
        {
            base.ExecuteWriteEepromSettingsToUnit(param);
        }

        protected bool IsCanLoggingEnabled(CanModuleChannel channel)
        {
            // The serial IMU-04 integration check comes first. Any other use of the channel, such
            // as pass-through, advanced logging, serial or output configure, also blocks logging.
            bool returnValue = !CheckForSerialImu04ChannelAndImutIntegrationEnabled(channel);
            if (returnValue)
            {
                returnValue = channel.CanPassThroughUsage == CanPassThroughUsage.None && channel.AdvancedLoggingUsage == AdvancedLoggingUsage.None &&
                                !channel.IsBeingSentOverSerial && !channel.IsBeingUsedByOutputConfigure;
            }

            // A channel that is already logged stays allowed, so it can always be turned off. The
            // limits only apply when turning logging on.
            if (returnValue && !channel.IsBeingLogged)
            {
                // A channel with no name cannot be turned on.
                if (string.IsNullOrEmpty(channel.Name))
                {
                    returnValue = false;
                }
                else
                {
                    Tuple<int, int> numberOfLoggedChannels = CanChannelsBeingLogged(canModules);
                    returnValue =
                       channel.ModuleStatus == ModuleStatus.Detected &&
                       // Can't go above Max Possible
                        numberOfLoggedChannels.Item1 < MaximumCanLogChannelsAllowed(UnitType, Version, this as IKalmanFilter) &&
                       // It's OK to go above the External CAN limit, as long as the module is Internal
                       // if we go above the new External Channel limit then it is not possible to log.
                       (numberOfLoggedChannels.Item2 < MaximumExternalCanChannelsToBeLogged || channel.IsInternal);

                    CheckSerialAndCanBusBandWidthUsage(UnitType, vBoxCan, this as IAdas, canModules, this as ICanPassThrough, this as IInternalAnalogueToDigital, logOptions, CanBusType.Melmevo);
                }
            }

            //Calculate Log Usage
            CalculateLogUsage();

            return returnValue;
        }

        protected bool IsVBoxCanEnabled(CanBusType canBus)
        {
            return CheckSerialAndCanBusBandWidthUsage(UnitType, vBoxCan, this as IAdas, canModules, this as ICanPassThrough, this as IInternalAnalogueToDigital, logOptions, canBus);
        }

        /// <summary>
        /// Called when the Kalman Filter status has changed.
        /// </summary>
        protected void KalmanFilterStatusChanged()
        {
            CalculateLogUsage();
        }

        /// <summary>
        /// Check IMU-04 Channels are not logged simultaneously as single IMU-04 channels on the SAME port. No more than 2 channels in two different categories are allowed to be logged
        /// </summary>
        /// <param name="channel">the CAN Channel to check</param>
        /// <returns>Boolean indicator if logging is enabled.</returns>
        /// <remarks>If an IMU04 is a Serial IMU04 then no Melmevo Channel i.e X, Z, Raw RPY rates can be logged if IMU-04 Integration is enabled; also no JX1 channels can be logged, and vice-versa. 
        /// The Integrated Yaw Rate, IMU-04 Roll Rate, and IMU-04 Pitch Rate channels are NOT affected by this and can be logged simultaneously with both sets of channels.
        /// No more than 2 channels in two different categories (JX1/Reserved - Serial Internal, Integrated/Other) are allowed to be logged </remarks>
        private bool CheckForSerialImu04ChannelAndImutIntegrationEnabled(CanModuleChannel channel)
        {
            bool isImuEnabled = false;
            if (CanModules?.Modules?.Count > 0)
            {
                // Only the module with this exact unit type and serial number is checked.
                foreach (CanBaseModule module in CanModules.Modules.Where(m => m.UnitType == SerialImu04 && m.SerialNumber == SerialImu04Serial))
                {
                    foreach (CanModuleChannel item in module.Channels.Where(c => c.Equals(channel)))
                    {
                        if (this is IKalmanFilter kalmanfilter)
                        {
                            // A Kalman filter object with a null KalmanFilter throws here, because
                            // the ?? only covers a null kalmanfilter. Without IKalmanFilter the
                            // result stays false.
                            isImuEnabled = kalmanfilter?.KalmanFilter.IsImuInUse ?? true;
                        }
                    }
                }
            }

            return isImuEnabled;
        }

        #endregion
    }
}
