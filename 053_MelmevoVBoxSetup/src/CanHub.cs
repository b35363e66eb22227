/*
 * Models a CAN hub attached to a VBox module: its decoded baud rates, termination, per-port
 * settings, and the hub's detected serial number and firmware version. One constructor builds four
 * ports (Can1, Can2, Vci1, Vci2) from BTR register pairs and stored port settings. The other
 * builds a single in and out baud rate plus a termination value, and forwards their baud-rate
 * changes through the supplied callback. After construction, SetSerialNumberAndFirmwareVersion
 * records what was detected. FirmwareCompatibilityError, derived from that and the VBox's version
 * and unit type, gates SetFilter, which writes to the hub through VBox.Port; any write failure
 * shows a message box and sets HasError.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Melmevo.Core;
using Melmevo.Comms.Serial;
using Melmevo.FileRoutines;
using Melmevo.Utilities;
using System.Windows;
using Melmevo.VBox.Setup.Properties;
using Resources = Melmevo.VBox.Setup.Properties.Resources;

namespace Melmevo.VBox.Setup
{
  public partial class CanHub : BasePropertyChanged
  {
    private const double VBox3i_v2_MaximumCanHubFirmware = 1.7;

    /// <summary>
    /// Kept so that UpdatePortFromRsfSettings can decode later BTR pairs with the same chip, clock
    /// rate and sampling as the constructor used.
    /// </summary>
    public readonly CanChipType CanChip;
    public readonly double ClockRateMhz;
    public readonly NumberOfSamples NumberOfSamples;

    private CanTermination activeTermination;
    private CanBaudRate canIn;
    private CanBaudRate canOut;
    /// <summary>
    /// Compared against VBox.Version by SupportsCanHub and FirmwareCompatibilityError; it is 0.0.0
    /// unless the second constructor is given one.
    /// </summary>
    private readonly Version MinimumSupportedVersion;
    private double firmwareVersion;
    private int? serialNumber;
    private Version version = new Version();
    private readonly VBoxModule VBox;
    private bool hasError;
    /// <summary>
    /// Owner-supplied callback, distinct from RaisePropertyChanged; NotifyPropertyChanged routes
    /// hub-level change names through it.
    /// </summary>
    private Action<object, PropertyChangedEventArgs> PropertyHasChanged;

    public CanHub(VBoxModule vbox, CanChipType canChipType, double clockRateMhz, NumberOfSamples numberOfSamples,
      (byte BTR0, byte BTR1) can1BaudRate, (byte BTR0, byte BTR1) can2BaudRate, (byte BTR0, byte BTR1) vci1BaudRate, (byte BTR0, byte BTR1) vci2BaudRate,
      Eeprom.CanBusSettings_t.CanHubPortSettings_t can1Settings, Eeprom.CanBusSettings_t.CanHubPortSettings_t can2Settings,
      Eeprom.CanBusSettings_t.CanHubPortSettings_t vci1Settings, Eeprom.CanBusSettings_t.CanHubPortSettings_t vci2Settings,
      Action<object, PropertyChangedEventArgs> propertyHasChanged)
    {
      VBox = vbox;
      MinimumSupportedVersion = new Version(0, 0, 0);
      CanChip = canChipType;
      ClockRateMhz = clockRateMhz;
      NumberOfSamples = numberOfSamples;

      // Each BTR0/BTR1 pair is decoded with the same chip, clock and sample settings, and only the
      // resulting BaudRate is handed to the matching port.
      var can1 = new CanBaudRate(canChipType, clockRateMhz, can1BaudRate.BTR0, can1BaudRate.BTR1, numberOfSamples, true);
      var can2 = new CanBaudRate(canChipType, clockRateMhz, can2BaudRate.BTR0, can2BaudRate.BTR1, numberOfSamples, true);
      var vci1 = new CanBaudRate(canChipType, clockRateMhz, vci1BaudRate.BTR0, vci1BaudRate.BTR1, numberOfSamples, true);
      var vci2 = new CanBaudRate(canChipType, clockRateMhz, vci2BaudRate.BTR0, vci2BaudRate.BTR1, numberOfSamples, true);

      // The port-list constructor leaves canIn and canOut null, so IsModified treats them as
      // unmodified on an object built this way.
      Ports = new ReadOnlyCollection<CanHubPort>(new List<CanHubPort>
      {
        new CanHubPort(CanPortType.Can1, can1Settings.Mode, can1Settings.TerminationEnabled, can1.BaudRate),
        new CanHubPort(CanPortType.Can2, can2Settings.Mode, can2Settings.TerminationEnabled, can2.BaudRate),
        new CanHubPort(CanPortType.Vci1, vci1Settings.Mode, vci1Settings.TerminationEnabled, vci1.BaudRate),
        new CanHubPort(CanPortType.Vci2, vci2Settings.Mode, vci2Settings.TerminationEnabled, vci2.BaudRate)
      });

      PropertyHasChanged = propertyHasChanged;
    }

    /// <summary>
    /// Only usable on an object built with the port-list constructor; the other constructor leaves
    /// Ports null. First throws if no port has the requested type.
    /// </summary>
    public void UpdatePortFromRsfSettings(CanPortType portType, Eeprom.CanBusSettings_t.CanHubPortSettings_t settings, (byte BTR0, byte BTR1) baudRate)
    {
      var port = Ports.First(p => p.PortType == portType);
      port.UpdateFromRsfSettings(settings, new CanBaudRate(CanChip, ClockRateMhz, baudRate.BTR0, baudRate.BTR1, NumberOfSamples, true).BaudRate);
    }

    public CanHub(VBoxModule vbox, CanChipType canChipType, double clockRateMhz, byte canInBtr0, byte canInBtr1, byte canOutBtr0, byte canOutBtr1, NumberOfSamples numberOfSamples,
      byte activeTermination, Action<object, PropertyChangedEventArgs> propertyHasChanged, Version minimumSupportedVersion = null)
    {
      VBox = vbox;
      // A null argument gives 0.0.0; otherwise the value is rebuilt from its string form.
      MinimumSupportedVersion = minimumSupportedVersion != null ? new Version(minimumSupportedVersion.ToString()) : new Version(0, 0, 0);
      CanChip = canChipType;
      ClockRateMhz = clockRateMhz;
      this.NumberOfSamples = numberOfSamples;

      canIn = new CanBaudRate(canChipType, clockRateMhz, canInBtr0, canInBtr1, numberOfSamples, true);
      canOut = new CanBaudRate(canChipType, clockRateMhz, canOutBtr0, canOutBtr1, numberOfSamples, true);

      try
      {
        this.activeTermination = (CanTermination)activeTermination;
      }
      catch
      {
        this.activeTermination = CanTermination.None;
      }

      // Re-raises the decoded rate's BaudRate change under the names BaudRateIn and BaudRateOut,
      // through the callback rather than this object's own event.
      canIn.PropertyChanged += (s, e) => { if (string.Equals(e.PropertyName, "BaudRate")) NotifyPropertyChanged("BaudRateIn"); };
      canOut.PropertyChanged += (s, e) => { if (string.Equals(e.PropertyName, "BaudRate")) NotifyPropertyChanged("BaudRateOut"); };

      PropertyHasChanged = propertyHasChanged;
    }

    public CanTermination ActiveTermination
    {
      get
      {
        return activeTermination;
      }

      set
      {
        // A change raises both this object's PropertyChanged and the owner callback; setting the
        // same value raises neither.
        if (activeTermination != value)
        {
          activeTermination = value;
          RaisePropertyChanged("ActiveTermination");
          NotifyPropertyChanged("ActiveTermination");
        }
      }
    }

    public CanBaudRate CanIn
    {
      get
      {
        return canIn;
      }

      private set
      {
        canIn = value;
      }
    }

    public CanBaudRate CanOut
    {
      get
      {
        return canOut;
      }

      private set
      {
        canOut = value;
      }
    }

    public bool HasError
    {
      get
      {
        // True after DisplayMessage has recorded a communication failure, or while the firmware
        // check reports an error. Only SetFilter clears the stored flag, and only once the
        // compatibility check has passed.
        return hasError || !string.IsNullOrEmpty(FirmwareCompatibilityError);
      }

      private set
      {
        hasError = value;
      }
    }

    public Version Version
    {
      get
      {
        return version;
      }

      private set
      {
        version = value;
        RaisePropertyChanged(nameof(Version));
      }
    }

    public double FirmwareVersion
    {
      get
      {
        // Reads 0.0 whenever no serial number is set, whatever the stored field holds.
        return serialNumber == null ? 0.0 : firmwareVersion;
      }
      private set
      {
        firmwareVersion = value;
        RaisePropertyChanged(nameof(FirmwareVersion));
      }
    }

    public bool IsModified
    {
      get
      {
        // Both rates are null on an object built with the port-list constructor, so this is then
        // false.
        return (CanIn?.IsModified ?? false) || (CanOut?.IsModified ?? false);
      }
    }

    public ReadOnlyCollection<CanHubPort> Ports { get; private set; }

    public int? SerialNumber
    {
      get
      {
        return serialNumber;
      }

      private set
      {
        serialNumber = value;

        // Clearing the serial number also resets both version values, so nothing from a previously
        // detected hub remains.
        if (value == null)
        {
          FirmwareVersion = 0.0;
          Version = new Version();
        }

        RaisePropertyChanged(nameof(SerialNumber));
      }
    }

    public MelmevoDataFile.VbbFile.RecordId VbbId { get; private set; }

    public bool SupportsCanHub
    {
      get
      {
        // CompareTo on Version returns -1 only when VBox.Version is earlier, so an equal version
        // counts as supported.
        return VBox.Version.CompareTo(MinimumSupportedVersion) != -1;
      }
    }

    /// <summary>
    /// Returns an empty <see cref="String"/> if the CanModule 
    /// is compatible with the current VBox module if not it 
    /// returns a description about why the CanModule 
    /// cannot be calibrated in the current configuration.
    /// </summary>
    private string FirmwareCompatibilityError
    {
      get
      {
        // Empty when no hub is detected. For the two handled unit types, it reports an outdated
        // VBox first. Otherwise, on a VBox at 3.0.0 or later, it reports any hub Version below
        // 2.0. Because a double firmware value leaves Version at 0.0, a hub reported that way on
        // such a VBox always yields the second message.
        string canHubFirmwareCompatibilityError = "";

        if (serialNumber != null)
        {
          // Only these two unit types are checked. Any other type with a hub attached is reported
          // as an error, which the callers show.
          if (VBox.UnitType == 0x3C || VBox.UnitType == 0x6b)
          {
            if (VBox.Version.CompareTo(MinimumSupportedVersion) == -1)
            {
              canHubFirmwareCompatibilityError = string.Format(BaseModulesResources.FirmwareDoesNotSupportCanHubPleaseUpgrade,
                                                               MinimumSupportedVersion.Major, MinimumSupportedVersion.Minor);
            }
            else if (VBox.Version.CompareTo(new Version(3, 0, 0)) != -1 && Version.CompareTo(new Version(2, 0)) == -1)
            {
              canHubFirmwareCompatibilityError = String.Concat(BaseModulesResources.IncompatibleCanHubFirmwareDetected, Environment.NewLine, BaseModulesResources.PleaseUpgradeCanHubFirmware);
            }
          }
          else
          {
            canHubFirmwareCompatibilityError = nameof(CanHub) + ".cs -> FirmwareCompatibilityError -> Unhandled unit type";
          }
        }
        return canHubFirmwareCompatibilityError;
      }
    }

    public bool SetFilter(bool enableFilter)
    {
      // Returns false without writing anything when no hub is detected or the firmware check
      // fails. Otherwise it performs three writes to channel 0 in order: enter handshake, set the
      // filter, leave handshake. It stops at the first failed write, and the progress text is
      // cleared whatever the outcome.
      var success = false;
      if (SerialNumber != null && string.IsNullOrEmpty(FirmwareCompatibilityError))
      {
        HasError = false;
        var buffer = new List<byte>(8) { 7, 0, 0, 1, 1, 0, 0, 0 }; //Enter Handshake Mode and allow writing
        if (VBox.Port.CanModuleReadWriteChannelData(SerialNumber.Value, 0, ReadWriteConfig.WriteBit, CanModuleConfigBits.HandshakeModeAndAllowWrite, buffer))
        {
          // The same buffer is reused and only bytes 0 and 4 change, so bytes 1 to 3 keep the
          // values sent in the handshake write.
          buffer[0] = 11; //Channel 4
          buffer[4] = enableFilter ? (byte)1 : (byte)0; //Filter Disable / Filter Enable
          if (!VBox.Port.CanModuleReadWriteChannelData(SerialNumber.Value, 0, ReadWriteConfig.WriteBit, CanModuleConfigBits.HandshakeModeAndAllowWrite, buffer))
          {
            DisplayMessage(enableFilter ? BaseModulesResources.UnableToEnableCanFilter : BaseModulesResources.UnableToEnableCanFilter);
          }
          else
          {
            // Resets bytes 0 and 4 for the write that leaves handshake mode; success is reported
            // only if this last write also succeeds.
            buffer[0] = 7;
            buffer[4] = 0;
            if (!VBox.Port.CanModuleReadWriteChannelData(SerialNumber.Value, 0, ReadWriteConfig.WriteBit, CanModuleConfigBits.HandshakeModeAndAllowWrite, buffer))
            {
              DisplayMessage(BaseModulesResources.UnableToExitHandshakeMode);
            }
            else
            {
              success = true;
            }
          }
        }
        else
        {
          DisplayMessage(BaseModulesResources.UnableToEnterHandshakeMode);
        }
        VBox.Port.ProgressText = String.Empty;
      }
      return success;
    }

    /// <summary>
    /// Accepts firmware as a double, which sets FirmwareVersion and leaves Version at 0.0, or as a
    /// Version, which sets Version and leaves FirmwareVersion at 0.0. A Version argument must carry
    /// a build number, since the three-part Version constructor rejects a negative component. Any
    /// other firmware type leaves both values as they were. Returns true when the resulting
    /// compatibility error is empty.
    /// </summary>
    public bool SetSerialNumberAndFirmwareVersion(int? serialNumber, object firmware, out string firmwareCompatibilityError,
      Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId vbbId = MelmevoDataFile.VbbFile.RecordId.None)
    {
      // Assigned first, because FirmwareCompatibilityError reads the serial number when it is
      // computed below.
      SerialNumber = serialNumber;

      if (serialNumber != null)
      {
        if (firmware is double)
        {
          var firmAsDouble = (double)firmware;
          FirmwareVersion = firmAsDouble;
          Version = new Version();
        }
        else if (firmware is Version)
        {
          var firmAsVersion = firmware as Version;
          FirmwareVersion = 0.0;
          Version = new Version(firmAsVersion.Major, firmAsVersion.Minor, firmAsVersion.Build);
        }
      }
      else
      {
        FirmwareVersion = 0.0;
        Version = new Version();
      }

      firmwareCompatibilityError = FirmwareCompatibilityError;

      VbbId = vbbId;

      return string.IsNullOrEmpty(firmwareCompatibilityError);
    }

    /// <summary>
    /// Marks the hub as failed before showing the message, with two fixed lines appended that tell
    /// the user to exit setup and power cycle.
    /// </summary>
    private void DisplayMessage(string message)
    {
      HasError = true;
      VBox.ShowMessageBoxAlwaysOnTop(message + Environment.NewLine +
                                    BaseModulesResources.CanHubErrorUnableToCommunicateWithModules + Environment.NewLine +
                                    BaseModulesResources.ExitSetupAndPowerCycle,
                                    Resources.Information, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
    }

    /// <summary>
    /// Does nothing when no callback was supplied.
    /// </summary>
    private void NotifyPropertyChanged(string propertyName)
    {
      PropertyHasChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
