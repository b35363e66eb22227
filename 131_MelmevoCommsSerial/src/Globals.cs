using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace Melmevo.Comms.Serial
{
    #region Enums
    /// <summary>
    /// Read/Write enumerations.
    /// </summary>
    public enum ReadWriteConfig
    {
        /// <summary>
        /// Read configuration.
        /// </summary>
        Read = 0x00,

        /// <summary>
        /// Write configuration.
        /// </summary>
        Write = 0x20,

        // Names the CAN module files use: the read and write commands, a single channel written as a write; reading all channels and writing one bit have codes not in the tree (chosen: 0x40, 0x10).
        ReadCommand = Read,
        WriteCommand = Write,
        WriteSingleChannel = Write,
        ReadAllChannels = 0x40,
        WriteBit = 0x10,
    };

    /// <summary>
    /// Command codes enumeration.
    /// </summary>
    public enum CommandCode
    {
        /// <summary>
        /// Command is for a VBox.
        /// </summary>
        VBox = 0x01,

        /// <summary>
        /// Command is for a VBox GPS.
        /// </summary>
        Gps = 0x02,

        /// <summary>
        /// Command is for memory access.
        /// </summary>
        MemoryAccess = 0x03,

        /// <summary>
        /// Command is for VideoVBox.
        /// </summary>
        VideoVBox = 0x04,
    };

    /// <summary>
    /// Sub commands when the target of a command is a VBox.
    /// </summary>
    public enum VBoxSubCommand
    {
        /// <summary>
        /// The VBox GPS is fully initialised by this command.
        /// </summary>
        GpsColdStart = 0x01,

        /// <summary>
        /// This command tells the unit to keep quiet.
        /// </summary>
        Quiet = 0x02,

        /// <summary>
        /// This command sets the real time clock.
        /// </summary>
        SetRealTimeClock = 0x03,

        /// <summary>
        /// This command gets the real time clock value. It will
        /// return an eight byte response.
        /// </summary>
        GetRealTimeClock = 0x04,

        /// <summary>
        /// This command sets the serial number of the unit in the
        /// range 1 to 999.
        /// </summary>
        SetSerialNumber = 0x05,

        /// <summary>
        /// This command gets the serial number of the unit.
        /// </summary>
        GetSerialNumber = 0x06,

        /// <summary>
        /// This command resets the buffer pointer for internal RAM
        /// updates.
        /// </summary>
        ResetInternalRAMPointer = 0x07,

        /// <summary>
        /// This command closeds a currently open media file.
        /// </summary>
        CloseMediaFile = 0x08,

        /// <summary>
        /// This command initiates a test of the internal RAM. The unit
        /// must be restarted once the test is complete in order for the
        /// unit to return to normal operations.
        /// </summary>
        InternalRAMTest = 0x09,

        /// <summary>
        /// This command re-checks the CAN bit rate and does a cold start
        /// of the interface.
        /// </summary>
        ReScanCAN = 0x0A,

        /// <summary>
        /// This command requests the three revisions within the unit.
        /// </summary>
        ReportRevision = 0x0B,

        /// <summary>
        /// This command requests the voltage of the internal battery.
        /// </summary>
        ReportInternalBattery = 0x0C,

        /// <summary>
        /// This command requests the voltage of the external battery.
        /// </summary>
        ReportExternalBattery = 0x0D,

        /// <summary>
        /// This command requests the voltage of event 1.
        /// </summary>
        ReportEvent1 = 0x0E,

        /// <summary>
        /// This command requests the voltage of event 2.
        /// </summary>
        ReportEvent2 = 0x0F,

        /// <summary>
        /// This command requests the voltage of event 3.
        /// </summary>
        ReportEvent3 = 0x10,

        /// <summary>
        /// This command requests the revision number of the GPS firmware.
        /// </summary>
        ReportGPSVersion = 0x11,

        /// <summary>
        /// This command remotely stops the GPS.
        /// </summary>
        ReportGPSWorking = 0x12,

        /// <summary>
        /// This command reports the status of the removable memory.
        /// </summary>
        ReportMediaStatus = 0x13,

        /// <summary>
        /// This command reports the type of media within the removable
        /// media storage.
        /// </summary>
        ReportMediaType = 0x14,

        /// <summary>
        /// This command reloads the EEPROM settings in the VBox.
        /// </summary>
        ReloadEEPROM = 0x15,

        /// <summary>
        /// This command reinitialises the CAN bus and can be used after
        /// a change in speed to attempt to get CAN data.
        /// </summary>
        ReinitialiseCAN = 0x16,

        /// <summary>
        /// This command reports the hardware revision of the product.
        /// </summary>
        ReportHardware = 0x17,

        /// <summary>
        /// This command provides velocity data for use when in debug
        /// velocity mode.
        /// </summary>
        DebugVelocityValue = 0x18,

        /// <summary>
        /// This command puts the unit into debug velocity mode where the
        /// velocity value from the GPS is updated over the serial link
        /// rather than the velocity being calculated using position
        /// differences.
        /// </summary>
        DebugVelocityMode = 0x19,

        /// <summary>
        /// This command initializes the media card.
        /// </summary>
        ForceMediaDetect = 0x1A,

        /// <summary>
        /// This command forces the GPS into re-transmit the firmware
        /// revision number.
        /// </summary>
        ForceGPSFirmware = 0x1B,

        /// <summary>
        /// This command wakes up the VBox hardware and puts the unit
        /// into ‘CalibrationMode'. CalibrationMode is a sequential
        /// sample @50Hz of the internal ADCs.
        /// </summary>
        CalibrationMode = 0x1C,

        /// <summary>
        /// This command requests this channel count.
        /// </summary>
        RequestChannelData = 0x1D,

        /// <summary>
        /// This command requests the calibration.
        /// </summary>
        RequestCalibration = 0x1E,

        /// <summary>
        /// This command watches the internal ADCs.
        /// </summary>
        WatchInternalADC = 0x1F,

        /// <summary>
        /// This command requests CAN data from the vehicle/object under
        /// test. The most simple version of data is to request 4 bytes to
        /// use indirect addressing.
        /// </summary>
        RequestDataFromCAN = 0x20,

        /// <summary>
        /// This command allows up to 4 bytes of data to be transmitted to
        /// any address on the CAN bus.
        /// </summary>
        PlaceDataOnCANBus = 0x21,

        /// <summary>
        /// This command requests a new message from the P2P protocol of
        /// format 3 with up to 10 different messages being displayed at
        /// any one time.
        /// </summary>
        RequestNewSerialMessage = 0x22,

        /// <summary>
        /// This command changes the amount of P2P messages sent from the
        /// VBox once a second. The amount of messages per second is
        /// limited by the bitrate chosen.
        /// </summary>
        ChangeMessageSpeed = 0x23,

        /// <summary>
        /// This command turns the VBox CAN buffers on/off completely.
        /// </summary>
        CANBusSwitch = 0x24,

        /// <summary>
        /// This command gets the firmware version from the VBox or the GPS.
        /// </summary>
        GetFirmwareVersion = 0x26,

        /// <summary>
        /// This command gets the firmware string - information on the firmware
        /// from the VBox.
        /// </summary>
        GetFirmwareString = 0x27,

        /// <summary>
        /// This command reloads default settings into the VBox.
        /// </summary>
        ReloadDefaultSettings = 0x28,

        /// <summary>
        /// This command requests all of the revision types to be 
        /// returned.
        /// </summary>
        ReportRevisions = 0x31,

        /// <summary>
        /// Report bluetooth firmware 
        /// </summary>
        ReportBluetoothFirmware = 0x32,

        /// <summary>
        /// Report front panel hardware 
        /// </summary>
        ReportFrontPanelHardware = 0x33,

        /// <summary>
        /// Command takes the unit and reboots it in boot loader
        /// mode.
        /// </summary>
        Reboot = 0x7F,

    };

    /// <summary>
    /// Sub commands for a can command.
    /// </summary>
    public enum SendCanCommand
    {
        /// <summary>
        /// This command requests CAN data from the vehicle/object under
        /// test.
        /// </summary>
        RequestDataFromCanBus = 0x20,

        /// <summary>
        /// This command allows up to 4 bytes of data to be transmitted to
        /// any address on the CAN bus.
        /// </summary>
        PlaceDataOntoCanBus = 0x21,
    };



    /// <summary>
    /// GPS sub commands enumeration.
    /// </summary>
    public enum GpsSubCommand
    {
        /// <summary>
        /// Enable or Disable an NMEA message.
        /// </summary>
        Nmea = 0x00,
    };

    /// <summary>
    /// Memory Access sub commands enumeration.
    /// </summary>
    public enum MemoryAccessSubCommand
    {
        /// <summary>
        /// Get bootloader seed.
        /// </summary>
        GetSeed = 0x01,

        /// <summary>
        /// Unlock memory 
        /// </summary>
        Unlock = 0x02,

        /// <summary>
        /// Lock
        /// </summary>
        Lock = 0x03,

        /// <summary>
        /// Gets the size of memory
        /// </summary>
        GetMemorySize = 0x04,

        /// <summary>
        /// Upload data to unit
        /// </summary>
        UploadDataToUnit = 0x05,

        /// <summary>
        /// Download data from unit
        /// </summary>
        DownloadDataFromUnit = 0x06,

        /// <summary>
        /// Erase unit memory
        /// </summary>
        EraseUnitMemory = 0x07,

        /// <summary>
        /// Write page.
        /// </summary>
        WritePage = 0x08,

        /// <summary>
        /// Boot loader mode.
        /// </summary>
        BootloaderMode = 0x09,

        /// <summary>
        /// Gets the system memory.
        /// </summary>
        GetSystemMemory = 0x0A,
    };

    /// <summary>
    /// Memory type enumeration.
    /// </summary>
    public enum MemoryType
    {
        /// <summary>
        /// Eeprom.
        /// </summary>
        Eeprom = 0x00,

        /// <summary>
        /// Flash memory.
        /// </summary>
        Flash = 0x01,

        /// <summary>
        /// File on media.
        /// </summary>
        File = 0x02,

        /// <summary>
        /// Ram
        /// </summary>
        Ram = 0x03,

        /// <summary>
        /// SD Card.
        /// </summary>
        SDCard = 0x04,

        /// <summary>
        /// Compact Flash Card.
        /// </summary>
        CFCard = 0x05,

        /// <summary>
        /// USB Drive
        /// </summary>
        UsbDrive = 0x06,
    }

    /// <summary>
    /// List of error codes
    /// </summary>
    public enum SerialMessageStatus
    {
        /// <summary>
        /// No errors.  Data is OK.
        /// </summary>
        Ok,

        /// <summary>
        /// Message received is corrupt
        /// </summary>
        CRCError,

        /// <summary>
        /// Message returned from unit is not the expected one
        /// </summary>
        UnexpectedResponseReceived,

        /// <summary>
        /// Command not recognised
        /// </summary>
        CommandNotRecognised,

        /// <summary>
        /// Command not supported
        /// </summary>
        CommandNotSupported,

        /// <summary>
        /// Error in the command
        /// </summary>
        ErrorInCommand,

        /// <summary>
        /// Timeout of the message
        /// </summary>
        Timeout,
    }

    /// <summary>
    /// List of information types
    /// </summary>
    [TypeConverter(typeof(LocalisedEnumeration))]
    public enum InformationType
    {
        /// <summary>
        /// Simple information type.
        /// </summary>
        Information,

        /// <summary>
        /// Warning information type.
        /// </summary>
        Warning,

        /// <summary>
        /// Error information type.
        /// </summary>
        Error,
    }

    /// <summary>
    /// List of message types contained in a received vbox message
    /// </summary>
    public enum Header
    {
        /// <summary>
        /// No header is contained in the message
        /// </summary>
        None = 0,

        /// <summary>
        /// Can bus message
        /// </summary>
        NewCan = 1,

        /// <summary>
        /// Position message
        /// </summary>
        NewPosition = 2,

        /// <summary>
        /// VBox message
        /// </summary>
        VBox = 3,

        /// <summary>
        /// Melmevo command message
        /// </summary>
        MelmevoCommand = 4,

        /// <summary>
        /// Melmevo response message
        /// </summary>
        MelmevoResponse = 5,
    }

    /// <summary>
    /// List of message protocols contained in a received vbox message
    /// </summary>
    public enum ProtocolTypes
    {
        /// <summary>
        /// Unknown Protocol type.
        /// </summary>
        Unknown,

        /// <summary>
        /// VBox Protocol type.
        /// </summary>
        VBox,

        /// <summary>
        /// VideoVBox Protocol type.
        /// </summary>
        VideoVBox,

        /// <summary>
        /// The standard serial protocol (framed commands with a CRC-16).
        /// </summary>
        Standard,
        StandardProtocol = Standard,
        VBOX = VBox,

        /// <summary>
        /// The VBOX API protocol.
        /// </summary>
        Api,

        /// <summary>
        /// The standard protocol on a unit whose settings memory needs no unlocking.
        /// </summary>
        Unlocked_protocol,
    }

    /// <summary>
    /// List of serial baud rates
    /// </summary>
    [TypeConverter(typeof(LocalisedEnumeration))]
    public enum SerialBaudRate
    {
        /// <summary>
        /// User defined
        /// </summary>
        brUser,

        /// <summary>
        /// 600 baud
        /// </summary>
        br600 = 600,

        /// <summary>
        /// 1200 baud
        /// </summary>
        br1200 = 1200,

        /// <summary>
        /// 2400 baud
        /// </summary>
        br2400 = 2400,

        /// <summary>
        /// 4800 baud
        /// </summary>
        br4800 = 4800,

        /// <summary>
        /// 9600 baud
        /// </summary>
        br9600 = 9600,

        /// <summary>
        /// 14400 baud
        /// </summary>
        br14400 = 14400,

        /// <summary>
        /// 28800 baud
        /// </summary>
        br28800 = 28800,

        /// <summary>
        /// 38400 baud
        /// </summary>
        br38400 = 38400,

        /// <summary>
        /// 56000 baud
        /// </summary>
        br56000 = 56000,

        /// <summary>
        /// 57600 baud
        /// </summary>
        br57600 = 57600,

        /// <summary>
        /// 115200 baud
        /// </summary>
        br115200 = 115200,

        /// <summary>
        /// 128000 baud
        /// </summary>
        br128000 = 128000,

        /// <summary>
        /// 256000 baud
        /// </summary>
        br256000 = 256000,

        /// <summary>
        /// 1000000 baud
        /// </summary>
        br1000000 = 1000000,

        // The names of the newer generation of the list; the rates above keep their values.
        Baud_600 = br600,
        Baud_1200 = br1200,
        Baud_2400 = br2400,
        Baud_7200 = 7200,
        Baud_14400 = br14400,
        Baud_28800 = br28800,
        Baud_46800 = 46800,
        Baud_56000 = br56000,
        Baud_115200 = br115200,
        Baud_128000 = br128000,
        Baud_256000 = br256000,
        Baud_460800 = 460800,
        Baud_471420 = 471420,
        Baud_921600 = 921600,
        Baud_1000000 = br1000000,

        // Rates and a name that ObraLix (165) uses.
        br19200 = 19200,
        br230400 = 230400,
        Baud115200 = br115200,
        // the 5-100 Hz speed sensor module's names
        Baud57600 = br57600,
        Baud38400 = br38400,
        Baud19200 = br19200,
        Baud9600 = br9600,
        Baud4800 = br4800,
    }

    /// <summary>
    /// List of status messages when a block of data is being received
    /// </summary>
    public enum ReceivedMessageStatus
    {
        /// <summary>
        /// Awaiting the length byte of a received message
        /// </summary>
        AwaitingMessageLength,

        /// <summary>
        /// Waiting for the remainder of the message to be received
        /// </summary>
        WaitingForMessage,
    }

    /// <summary>
    /// List of block sizes contained within a received video message
    /// </summary>
    public enum BlockSizes
    {
        /// <summary>
        /// 256 bytes
        /// </summary>
        TwoHundredFiftySixB = 0x00,

        /// <summary>
        /// 4 KiloBytes
        /// </summary>
        FourKB = 0x04,

        /// <summary>
        /// 16 KiloBytes
        /// </summary>
        SixteenKB = 0x10,

        /// <summary>
        /// 32 KiloBytes
        /// </summary>
        ThirtyTwoKB = 0x20,

        /// <summary>
        /// 64 KiloBytes
        /// </summary>
        SixtyFourKB = 0x40,
    }

    /// <summary>
    /// Modes enumeration.
    /// </summary>
    public enum Modes
    {
        /// <summary>
        /// VBox is running normally.
        /// </summary>
        NormalRunning,

        /// <summary>
        /// VBox is in boot loader mode.
        /// </summary>
        Bootloader,
    }

    /// <summary>
    /// GPS Engine number.
    /// </summary>
    [TypeConverter(typeof(LocalisedEnumeration))]
    public enum GpsEngineNumber
    {
        /// <summary>
        /// Engine 1.
        /// </summary>
        One = 6,

        /// <summary>
        /// Engine 2.
        /// </summary>
        Two = 8,

        /// <summary>
        /// Engine 1 under the names of the GPS engine files: the unit's main GPS engine, at 6.
        /// </summary>
        Engine6 = One,

        GPS = One,
        GPS_ENGINE_NUMBER_6 = One,

        // the VB3i speed sensor module's name (105) and the VBOX setup UI's (072)
        Gps1 = One,
        VBoxGps = One,

        // the GalviVan module's name (117) for its unit's GPS engine, whose revision it asks for
        GpsEngineNumber_3 = One,
    };

    /// <summary>
    /// OSD State.
    /// </summary>
    public enum OnScreenDisplayState
    {
        /// <summary>
        /// OSD is off
        /// </summary>
        Off = 0,

        /// <summary>
        /// OSD is on
        /// </summary>
        On = 1,
    };

    /// <summary>
    /// State of communications port.
    /// </summary>
    [TypeConverter(typeof(LocalisedEnumeration))]
    public enum ComPortStatus
    {
        /// <summary>
        /// Com port is opened.
        /// </summary>
        Opened,

        /// <summary>
        /// Com port is closed.
        /// </summary>
        Closed,
    };

    #endregion
}
