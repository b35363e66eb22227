namespace Melmevo.VBox.Setup
{
  using System;
  using System.ComponentModel;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Windows;
  using System.Windows.Input;

  using GalaSoft.MvvmLight.Messaging;

  using Melmevo.Core;
  using Melmevo.Core.Win;
  using Melmevo.DataSource;
  using Melmevo.Utilities;

  using Properties;

  /// <summary>
  /// Defines the output of one VBox Can module.
  /// </summary>
  public partial class VBoxCan : BasePropertyChanged, ISummary
  {
    /// <summary>
    /// CAN chip type used to determine the BTR0/1 equivalent.
    /// </summary>
    public readonly CanChipType CanChipType;

    /// <summary>
    /// CAN clock rate which is passed into coms debug window.
    /// </summary>
    public readonly double ClockRateMhz;

    /// <summary>
    /// The active termination in use on the unit.
    /// </summary>
    private CanTermination activeTermination;

    /// <summary>
    /// List of available Melmevo Bus configurations which will be displayed in the GUI.
    /// </summary>
    private ReadOnlyCollection<CanBusConfiguration> availableCanBusConfigurations;

    /// <summary>
    /// Represents the actual CAN bit rate (BTR0).
    /// </summary>
    private byte btr0;

    /// <summary>
    /// Represents the actual CAN bit rate (BTR1).
    /// </summary>
    private byte btr1;

    /// <summary>
    /// If set this action will be called when the Log Enabled status needs to be re-checked.
    /// </summary>
    private Action checkLogEnabledStatus;

    /// <summary>
    /// The custom baud rate view model.
    /// This viewmodel will only be created if the user is configuring a custom baud rate.
    /// </summary>
    private SetCanBaudRateViewModel customBaudRateViewModel;

    /// <summary>
    /// The custom bit timing setting used when the baud rate is a user entry.
    /// </summary>
    private BitTimingSetting customBitTimingSetting = new BitTimingSetting(0, 118, 500);

    /// <summary>
    /// Can Delay enable/disable.
    /// </summary>
    private Boolean isCanDelayEnabled;

    /// <summary>
    /// Indicates whether an external VCI is in use in which case the internal module is not required.
    /// </summary>
    private bool? isInternalVciModuleRequired;

    /// <summary>
    /// Indicates whether the internal VCI module is in use.
    /// </summary>
    private bool? isVciModeEnabled;

    /// <summary>
    /// Represents whether CAN outputs multiple samples per bit.
    /// </summary>
    private NumberOfSamples numberOfSamples;

    /// <summary>
    /// Hold the old BTR0 value until the user has physically set the new value in the Unit.
    /// </summary>
    private byte oldBtr0;

    /// <summary>
    /// Hold the old BTR1 value until the user has physically set the new value in the Unit.
    /// </summary>
    private byte oldBtr1;

    /// <summary>
    /// Hold the old Can bus configuration value until the user has physically set the new value in the Unit.
    /// </summary>
    private CanBusConfiguration oldCanBusConfiguration;

    /// <summary>
    /// The Can Delay enabled value read from the unit, applied once the GPS engine type is known.
    /// </summary>
    private Boolean? oldIsCanDelayEnabled;

    /// <summary>
    /// Old value of whether the internal VCI module is required, to determine whether the CAN configuration has changed.
    /// </summary>
    private bool? oldisInternalVciModuleRequired;

    /// <summary>
    /// Old value of whether the internal VCI module is in use to compare against provided value to determine whether a reboot is required (and therefore the value will probably need to be sent to UpdateVciMode function again).
    /// </summary>
    private bool? oldIsVciModeEnabled;

    /// <summary>
    /// List of output channels available within this output.
    /// </summary>
    private ObservableCollection<StandardCanOutputChannel> output;

    /// <summary>
    /// Indicates whether the Melmevo bus bandwidth is exceeded.
    /// True if exceeded, otherwise False.
    /// </summary>
    private bool melmevoBusBandWidthError;

    /// <summary>
    /// The Melmevo bus usage percentage.
    /// </summary>
    private double melmevoBusUsage;

    /// <summary>
    /// Set the CAN bitrate to a custom value.
    /// </summary>
    private ICommand setCustomBaudRate;

    /// <summary>
    /// Determines whether the unit supports active termination which may be controlled through the VCI coms.
    /// </summary>
    private bool supportsActiveTermination;

    /// <summary>
    /// Determines whether the unit supports Can Delay.
    /// False for most units other than VB3i and VB3i v3.
    /// </summary>
    private bool supportsCanDelay;

    /// <summary>
    ///  Can Delay fixed true enable/disable.
    /// </summary>
    private bool supportsCanDelayFixedOrMinimum;

    /// <summary>
    /// Specifies the rate to spit data on CAN.
    /// </summary>
    private LogRate? updateRateHz;

    /// <summary>
    /// Called to switch the VCI module on or off.
    /// </summary>
    private Func<bool> UpdateVciMode;

    /// <summary>
    /// Reference to VBox object that is using this output.
    /// </summary>
    private SpeedSensorModule vbox;

    /// <summary>
    /// Indicates whether the internal VCI bus bandwidth is exceeded.
    /// True if exceeded, otherwise False.
    /// </summary>
    private bool vciBusBandWidthError;

    /// <summary>
    /// The internal VCI bus usage percentage.
    /// </summary>
    private double vciBusUsage;


    /// <summary>
    /// Initializes a new instance of the <see cref="VBoxCan"/> class.
    /// </summary>
    /// <param name="vbox">
    /// The vbox which is using this output.
    /// </param>
    /// <param name="isVciModeEnabled">
    /// Indicates whether the internal VCI is in use.
    /// </param>
    /// <param name="isInternalVciModuleRequired">
    /// Indicates whether the internal VCI module is required (i.e. required if an external VCI isn't being used).
    /// </param>
    /// <param name="updateVciMode">
    /// Called to switch the VCI module on or off.
    /// </param>
    /// <param name="canChipType">
    /// CAN chip type to use to determine the BTR0/1 equivalent.
    /// </param>
    /// <param name="clockRateMhz">
    /// CAN clock rate which is passed into coms debug window.
    /// </param>
    /// <param name="btr0">
    /// Represents the actual CAN bit rate.
    /// </param>
    /// <param name="btr1">
    /// Represents the actual CAN bit rate.
    /// </param>
    /// <param name="numberOfSamples">
    /// Represents whether CAN outputs multiple samples per bit.
    /// </param>
    /// <param name="identifier1">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier1InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="identifier2">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier2InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="identifier3">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier3InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="identifier4">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier4InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="identifier5">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier5InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="extraChannels">
    /// These are extra channels of data that is added before the default output channels.
    /// </param>
    public VBoxCan(SpeedSensorModule vbox, bool isVciModeEnabled, bool isInternalVciModuleRequired, Func<bool> updateVciMode, CanChipType canChipType, double clockRateMhz, byte btr0, byte btr1, NumberOfSamples numberOfSamples, uint identifier1, bool identifier1InUse, uint identifier2, bool identifier2InUse, uint identifier3, bool identifier3InUse, uint identifier4, bool identifier4InUse, uint identifier5, bool identifier5InUse, StandardCanOutputChannel[] extraChannels)
      : this(vbox, null, null, canChipType, clockRateMhz, btr0, btr1, numberOfSamples, new[] { CanTermination.Disabled }, 0, null, null, null, false, identifier1, identifier1InUse, identifier2, identifier2InUse, identifier3, identifier3InUse, identifier4, identifier4InUse, identifier5, identifier5InUse, extraChannels, null)
    {
      // These run after the chained constructor, so they replace the null VCI state it left.
      this.isVciModeEnabled = isVciModeEnabled;
      this.oldIsVciModeEnabled = isVciModeEnabled;
      this.isInternalVciModuleRequired = isInternalVciModuleRequired;
      this.oldisInternalVciModuleRequired = isInternalVciModuleRequired;
      this.UpdateVciMode = updateVciMode;
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="VBoxCan"/> class.
    /// </summary>
    /// <param name="vbox">
    /// The vbox which is using this output.
    /// </param>
    /// <param name="checkLogEnabledStatus">
    /// If set this action will be called when the Log Enabled status needs to be re-checked.
    /// Because when a unit has CAN channels enabled, it should automatically be enabled for log - if
    /// the user tries to disable user log then these CAN channels need to be automatically disabled.
    /// </param>
    /// <param name="isInUseEnabled">
    /// Determines whether an IsInUse change to a CanOutputChannel class is allowed.
    /// This is used for example in the StrainGauge object as it also has a CAN output (not explicitly shown).
    /// </param>
    /// <param name="isVciModeEnabled">
    /// Indicates whether the internal VCI is in use.
    /// </param>
    /// <param name="updateVciMode">
    /// Called to switch the VCI module on or off.
    /// </param>
    /// <param name="canChipType">
    /// CAN chip type to use to determine the BTR0/1 equivalent.
    /// </param>
    /// <param name="clockRateMhz">
    /// CAN clock rate which is passed into coms debug window.
    /// </param>
    /// <param name="btr0">
    /// Represents the actual CAN bit rate.
    /// </param>
    /// <param name="btr1">
    /// Represents the actual CAN bit rate.
    /// </param>
    /// <param name="numberOfSamples">
    /// Represents whether CAN outputs multiple samples per bit.
    /// </param>
    /// <param name="identifier1">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier1InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="identifier2">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier2InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="identifier3">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier3InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="identifier4">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier4InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="identifier5">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier5InUse">
    /// Will the Identifier be in Use.
    /// </param>
    public VBoxCan(SpeedSensorModule vbox, Action checkLogEnabledStatus, Func<CanBusType, bool> isInUseEnabled, bool isVciModeEnabled, Func<bool> updateVciMode, CanChipType canChipType, double clockRateMhz, byte btr0, byte btr1, NumberOfSamples numberOfSamples, uint identifier1, bool identifier1InUse, uint identifier2, bool identifier2InUse, uint identifier3, bool identifier3InUse, uint identifier4, bool identifier4InUse, uint identifier5, bool identifier5InUse)
      : this(vbox, checkLogEnabledStatus, isInUseEnabled, canChipType, clockRateMhz, btr0, btr1, numberOfSamples, new[] { CanTermination.Disabled }, 0, null, null, null, false, identifier1, identifier1InUse, identifier2, identifier2InUse, identifier3, identifier3InUse, identifier4, identifier4InUse, identifier5, identifier5InUse, new StandardCanOutputChannel[] { }, null)
    {
      // The internal-module requirement stays null here, so CanConfigurationChanged skips that
      // comparison.
      this.isVciModeEnabled = isVciModeEnabled;
      this.oldIsVciModeEnabled = isVciModeEnabled;
      this.UpdateVciMode = updateVciMode;
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="VBoxCan"/> class.
    /// </summary>
    /// <param name="vbox">
    /// The vbox which is using this output.
    /// </param>
    /// <param name="canChipType">
    /// CAN chip type to use to determine the BTR0/1 equivalent.
    /// </param>
    /// <param name="clockRateMhz">
    /// CAN clock rate which is passed into coms debug window.
    /// </param>
    /// <param name="btr0">
    /// Represents the actual CAN bit rate.
    /// </param>
    /// <param name="btr1">
    /// Represents the actual CAN bit rate.
    /// </param>
    /// <param name="numberOfSamples">
    /// Represents whether CAN outputs multiple samples per bit.
    /// </param>
    /// <param name="identifier1">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier1InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="identifier2">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier2InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="identifier3">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier3InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="identifier4">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier4InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="identifier5">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier5InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="extraChannels">
    /// These are extra channels of data that is added before the default output channels.
    /// </param>
    public VBoxCan(SpeedSensorModule vbox, CanChipType canChipType, double clockRateMhz, byte btr0, byte btr1, NumberOfSamples numberOfSamples, uint identifier1, bool identifier1InUse, uint identifier2, bool identifier2InUse, uint identifier3, bool identifier3InUse, uint identifier4, bool identifier4InUse, uint identifier5, bool identifier5InUse, StandardCanOutputChannel[] extraChannels)
      : this(vbox, null, null, canChipType, clockRateMhz, btr0, btr1, numberOfSamples, new[] { CanTermination.Disabled }, 0, null, null, null, false, identifier1, identifier1InUse, identifier2, identifier2InUse, identifier3, identifier3InUse, identifier4, identifier4InUse, identifier5, identifier5InUse, extraChannels, null)
    {
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="VBoxCan"/> class.
    /// </summary>
    /// <param name="vbox">
    /// The vbox which is using this output.
    /// </param>
    /// <param name="checkLogEnabledStatus">
    /// If set this action will be called when the Log Enabled status needs to be re-checked.
    /// Because when a unit has CAN channels enabled, it should automatically be enabled for log - if
    /// the user tries to disable user log then these CAN channels need to be automatically disabled.
    /// </param>
    /// <param name="isInUseEnabled">
    /// Determines whether an IsInUse change to a CanOutputChannel class is allowed.
    /// This is used for example in the StrainGauge object as it also has a CAN output (not explicitly shown).
    /// </param>
    /// <param name="canChipType">
    /// CAN chip type to use to determine the BTR0/1 equivalent.
    /// </param>
    /// <param name="clockRateMhz">
    /// CAN clock rate which is passed into coms debug window.
    /// </param>
    /// <param name="btr0">
    /// Represents the actual CAN bit rate.
    /// </param>
    /// <param name="btr1">
    /// Represents the actual CAN bit rate.
    /// </param>
    /// <param name="numberOfSamples">
    /// Represents whether CAN outputs multiple samples per bit.
    /// </param>
    /// <param name="canBusConfig">
    /// The Can bus configuration set in the unit (null if the VCI isn't required).
    /// </param>
    /// <param name="canBusConfigurationAddress">
    /// The CAN bus configuration address in EEPROM (if set to null an eeprom write is not attempted).
    /// </param>
    /// <param name="identifier1">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier1InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="identifier2">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier2InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="identifier3">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier3InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="identifier4">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier4InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="identifier5">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier5InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="extraChannels">
    /// These are extra channels of data that is added before the default output channels.
    /// </param>
    public VBoxCan(SpeedSensorModule vbox, Action checkLogEnabledStatus, Func<CanBusType, bool> isInUseEnabled, CanChipType canChipType, double clockRateMhz, byte btr0, byte btr1, NumberOfSamples numberOfSamples, CanBusConfiguration? canBusConfig, int? canBusConfigurationAddress, uint identifier1, bool identifier1InUse, uint identifier2, bool identifier2InUse, uint identifier3, bool identifier3InUse, uint identifier4, bool identifier4InUse, uint identifier5, bool identifier5InUse, StandardCanOutputChannel[] extraChannels)
      : this(vbox, checkLogEnabledStatus, isInUseEnabled, canChipType, clockRateMhz, btr0, btr1, numberOfSamples, new[] { CanTermination.Disabled }, 0, null, canBusConfig, canBusConfigurationAddress, false, identifier1, identifier1InUse, identifier2, identifier2InUse, identifier3, identifier3InUse, identifier4, identifier4InUse, identifier5, identifier5InUse, extraChannels, null)
    {
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="VBoxCan"/> class.
    /// </summary>
    /// <param name="vbox">
    /// The vbox which is using this output.
    /// </param>
    /// <param name="checkLogEnabledStatus">
    /// If set this action will be called when the Log Enabled status needs to be re-checked.
    /// Because when a unit has CAN channels enabled, it should automatically be enabled for log - if
    /// the user tries to disable user log then these CAN channels need to be automatically disabled.
    /// </param>
    /// <param name="isInUseEnabled">
    /// Determines whether an IsInUse change to a CanOutputChannel class is allowed.
    /// This is used for example in the StrainGauge object as it also has a CAN output (not explicitly shown).
    /// </param>
    /// <param name="canChipType">
    /// CAN chip type to use to determine the BTR0/1 equivalent.
    /// </param>
    /// <param name="clockRateMhz">
    /// CAN clock rate which is passed into coms debug window.
    /// </param>
    /// <param name="btr0">
    /// Represents the actual CAN bit rate.
    /// </param>
    /// <param name="btr1">
    /// Represents the actual CAN bit rate.
    /// </param>
    /// <param name="numberOfSamples">
    /// Represents whether CAN outputs multiple samples per bit.
    /// </param>
    /// <param name="availableCanTermination">
    /// Determines the available terminations for the unit, termination isn't suppoted when null.
    /// </param>
    /// <param name="activeTermination">
    /// The active termination for a unit (the actual value will be the cast of byte to the CanTermination enum).
    /// </param>
    /// <param name="canDelayEnabled">
    /// Determines whether CAN delay is enabled.
    /// </param>
    /// <param name="canBusConfig">
    /// The Can bus configuration set in the unit (null if the VCI isn't required).
    /// </param>
    /// <param name="canBusConfigurationAddress">
    /// The CAN bus configuration address in EEPROM (if set to null an eeprom write is not attempted).
    /// </param>
    /// <param name="supportsAutomaticCanBusSwapping">
    /// Determines whether the unit supports CAN bus swapping (other than manual swapping).
    /// </param>
    /// <param name="identifier1">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier1InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="identifier2">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier2InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="identifier3">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier3InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="identifier4">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier4InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="identifier5">
    /// The Identifier of the Can message.
    /// </param>
    /// <param name="identifier5InUse">
    /// Will the Identifier be in Use.
    /// </param>
    /// <param name="extraChannels">
    /// These are extra channels of data that is added before the default output channels.
    /// </param>
    /// <param name="extraChannelsInformation">
    /// Extra channels information which defines the parameter/s in each Can message.
    /// </param>
    /// <param name="canBusConfigurationType">Type of canBusConfiguration e.g. enum, bool or byte</param>
    /// <param name="updateRate">
    /// Update rate of the CAN outputs.
    /// </param>
    public VBoxCan(SpeedSensorModule vbox, Action checkLogEnabledStatus, Func<CanBusType, bool> isInUseEnabled, CanChipType canChipType, double clockRateMhz, byte btr0, byte btr1, NumberOfSamples numberOfSamples, CanTermination[] availableCanTermination, byte activeTermination, bool? canDelayEnabled, CanBusConfiguration? canBusConfig, int? canBusConfigurationAddress, bool supportsAutomaticCanBusSwapping, uint identifier1, bool identifier1InUse, uint identifier2, bool identifier2InUse, uint identifier3, bool identifier3InUse, uint identifier4, bool identifier4InUse, uint identifier5, bool identifier5InUse, StandardCanOutputChannel[] extraChannels, VBoxCanChannel[] extraChannelsInformation, Type canBusConfigurationType = null, float? updateRate = default(float?))
    {
      this.DeselectAll = new Melmevo.Core.Win.MelmevoCommand(this.ExecuteDeselectAll, this.CanDeselectAll);
      this.SelectAll = new Melmevo.Core.Win.MelmevoCommand(this.ExecuteSelectAll, this.CanSelectAll);
      this.vbox = vbox;
      this.CanBusConfigurationType = canBusConfigurationType;

      #region Initialise Custom Bit Timing

      // These are per-chip starting values for the custom timing. A chip type not listed keeps the
      // field initialiser value.
      switch (canChipType)
      {
        case CanChipType.Intel:
          this.customBitTimingSetting = new BitTimingSetting(0, 118, 500);
          break;

        case CanChipType.Str73:
          this.customBitTimingSetting = new BitTimingSetting(103, 5, 500);
          break;

        case CanChipType.Mpc5200MsCan:
          this.customBitTimingSetting = new BitTimingSetting(21, 3, 500);
          break;
      }
      #endregion

      // Without a bus configuration, swapping is off and availableCanBusConfigurations stays null.
      if (canBusConfig != null)
      {
        SupportsCanBusSwapping = true;
        // Automatic swapping is only honoured when a configuration exists. It controls whether
        // changing CanBusConfiguration prompts a write to the unit.
        _SupportsAutomaticCanBusSwapping = supportsAutomaticCanBusSwapping;
        List<CanBusConfiguration> availableCanBusConfigurationsList = new List<CanBusConfiguration>() { CanBusConfiguration.MelmevoBus, CanBusConfiguration.VCI };
        this.availableCanBusConfigurations = availableCanBusConfigurationsList.AsReadOnly();
        this.oldCanBusConfiguration = canBusConfig.Value;
        this.CanBusConfigurationAddress = canBusConfigurationAddress;
      }
      else
      {
        SupportsCanBusSwapping = false;
        _SupportsAutomaticCanBusSwapping = false;
      }

      // Disabled is always present and first. Duplicates from availableCanTermination are skipped,
      // so each termination appears once.
      List<CanTermination> availableActiveTermination = new List<CanTermination>() { CanTermination.Disabled };
      foreach (CanTermination item in availableCanTermination)
      {
        // Check for duplicate (ignore if duplicate)
        // This can occur when deserializing files, C# seems to invoke AddRange() as if the collection was currently empty.
        if (availableActiveTermination.IndexOf(item) == -1)
        {
          availableActiveTermination.Add(item);
        }
      }

      if (updateRate != null)
      {
        // Only 50, 20, 10, 5 and 1 map to their own rates. Any other non-null value, for example
        // 25, becomes 100 Hz. A null rate leaves UpdateRateHz null and omits it from the summary.
        if (updateRate == 50)
          updateRateHz = LogRate.FiftyHz;
        else if (updateRate == 20)
          updateRateHz = LogRate.TwentyHz;
        else if (updateRate == 10)
          updateRateHz = LogRate.TenHz;
        else if (updateRate == 5)
          updateRateHz = LogRate.FiveHz;
        else if (updateRate == 1)
          updateRateHz = LogRate.OneHz;
        else
          updateRateHz = LogRate.OneHundredHz;
      }


      AvailableActiveTermination = new ReadOnlyCollection<CanTermination>(availableActiveTermination);
      // Termination counts as supported only if some option other than Disabled exists.
      SupportsActiveTermination = ((AvailableActiveTermination != null) && AvailableActiveTermination.Any(t => t != CanTermination.Disabled));

      try
      {
        // Casting a byte to an enum does not check the value, so a byte outside the defined
        // terminations is kept as an undefined CanTermination.
        this.activeTermination = (CanTermination)activeTermination;
      }
      catch
      {
        this.activeTermination = CanTermination.Disabled;
      }

      this.CanChipType = canChipType;
      this.ClockRateMhz = clockRateMhz;
      this.btr0 = btr0;
      this.btr1 = btr1;
      this.oldBtr0 = btr0;
      this.oldBtr1 = btr1;
      this.numberOfSamples = numberOfSamples;

      string status10;
      // The text for the second status byte depends on the unit variant and on whether the unit
      // reports dual antenna.
      if (!vbox.IsVBox3iV3() && !vbox.IsVBox3iAdas(Vb3iFirmware.StrainElectronicsV3))
      {
        if (vbox.IsDualAntenna.HasValue && vbox.IsDualAntenna.Value)
        {
          status10 = Properties.VBoxCan.Status10PlusDualAntenna;
        }
        else
        {
          status10 = Properties.VBoxCan.Status10;
        }
      }
      else
      {
        status10 = Properties.VBoxCan.Status10_VB3i_v3;
      }

      // Each standard message fills exactly 64 bits, or 8 bytes. For example, 0x301 is 8 + 24 + 32
      // bits and 0x303 is 24 + 16 + 8 + 8 + 8 bits. Resizing a field means rebalancing its
      // message.
      this.output = new ObservableCollection<StandardCanOutputChannel>
          {
              new StandardCanOutputChannel(
               vbox.UnitType, vbox.Version, 0x301, identifier1, identifier1InUse, isInUseEnabled, CanBusType.Melmevo | CanBusType.Vci, new[] { new ChannelNameAndLength(CanChannelDisplayNames.Satellites, 8, Properties.VBoxCan.Sats), new ChannelNameAndLength(CanChannelDisplayNames.UtcTime, 24, Properties.VBoxCan.Time_since_midnight_UTC), new ChannelNameAndLength(CanChannelDisplayNames.Latitude, 32, Properties.VBoxCan.Position_Latitude) }, ByteOrder.LittleEndian),

              new StandardCanOutputChannel(
               vbox.UnitType, vbox.Version, 0x302, identifier2, identifier2InUse, isInUseEnabled, CanBusType.Melmevo | CanBusType.Vci, new[] { new ChannelNameAndLength(CanChannelDisplayNames.Longitude, 32, Properties.VBoxCan.Position_Longitude), new ChannelNameAndLength(CanChannelDisplayNames.SpeedKnots, 16, Properties.VBoxCan.Speed_Knots), new ChannelNameAndLength(CanChannelDisplayNames.Heading, 16, Properties.VBoxCan.Heading) }, ByteOrder.LittleEndian),

              new StandardCanOutputChannel(
               vbox.UnitType, vbox.Version, 0x303, identifier3, identifier3InUse, isInUseEnabled, CanBusType.Melmevo | CanBusType.Vci, new[] { new ChannelNameAndLength(CanChannelDisplayNames.Altitude, 24, Properties.VBoxCan.Altitude), new ChannelNameAndLength(CanChannelDisplayNames.VerticalVelocity_ms, 16, Properties.VBoxCan.Vertical_velocity_ms), new ChannelNameAndLength(CanChannelDisplayNames.Unused, 8, Properties.VBoxCan.Unused), new ChannelNameAndLength(CanChannelDisplayNames.Status1, 8, Properties.VBoxCan.Status9), new ChannelNameAndLength(CanChannelDisplayNames.Status2, 8, status10) }, ByteOrder.LittleEndian),

              new StandardCanOutputChannel(
               vbox.UnitType, vbox.Version, 0x304, identifier4, identifier4InUse, isInUseEnabled, CanBusType.Melmevo | CanBusType.Vci, new[] { new ChannelNameAndLength(CanChannelDisplayNames.TriggerDistance, 32, Properties.VBoxCan.Trigger_Distance), new ChannelNameAndLength(CanChannelDisplayNames.LongitudinalAccelG, 16, Properties.VBoxCan.Longitudinal_Accel_G), new ChannelNameAndLength(CanChannelDisplayNames.LateralAccelG, 16, Properties.VBoxCan.Lateral_Accel_G) }, ByteOrder.LittleEndian),

              new StandardCanOutputChannel(
               vbox.UnitType, vbox.Version, 0x305, identifier5, identifier5InUse, isInUseEnabled, CanBusType.Melmevo | CanBusType.Vci, new[] { new ChannelNameAndLength(CanChannelDisplayNames.DistanceSinceVBoxReset, 32, Properties.VBoxCan.Distance), new ChannelNameAndLength(CanChannelDisplayNames.TriggerTime, 16, Properties.VBoxCan.Trigger_time), new ChannelNameAndLength(CanChannelDisplayNames.TriggerSpeedKnots, 16, Properties.VBoxCan.Trigger_Speed_Knots) }, ByteOrder.LittleEndian),

          };

      // Extra channels are appended after the five standard messages, so they follow them in
      // Output order.
      foreach (StandardCanOutputChannel channels in extraChannels)
      {
        this.Output.Add(channels);
      }

      // AvailableOutput keeps every channel built here, so ShowHideOutput can bring back channels
      // that were removed from Output.
      this.AvailableOutput = new List<StandardCanOutputChannel>();
      foreach (StandardCanOutputChannel channels in this.output)
      {
        this.AvailableOutput.Add(channels);
      }

      if (checkLogEnabledStatus != null)
      {
        // Only channels that exist now are subscribed. Channels added to Output later do not
        // trigger the log-enabled check.
        foreach (StandardCanOutputChannel channel in this.output)
        {
          channel.PropertyChanged += (s, e) =>
          {
            if (string.Equals(e.PropertyName, "IsInUse"))
            {
              checkLogEnabledStatus();
            }
          };
        }
      }

      // The following inner in-line if statement is reached then it has already been determined that IGpsEngine is supported.
      if (this.vbox != null)
      {
        // For these two unit types, CAN delay support comes straight from canDelayEnabled. A null
        // value leaves CAN delay unsupported.
        if (this.vbox.UnitType == 73 || this.vbox.UnitType == 83)
        {
          // VB3i Can Delay is only supported with PPS override (rather than CAN) - see note in CAN specification (document name 1121) - the best method of checking that the PPS override option is available is to check fw version and the PPS option flag.
          if (canDelayEnabled != null)
          {
            this.supportsCanDelay = true;
            this.isCanDelayEnabled = canDelayEnabled.Value;
            foreach (StandardCanOutputChannel channels in output)
            {
              channels.IsCanDelayEnabled = this.isCanDelayEnabled;
            }
          }
        }
        else
        {
          // The value read from the unit is held until the GPS engine type is known, because
          // support depends on that engine type.
          this.oldIsCanDelayEnabled = canDelayEnabled;
          if (((IGpsEngine)this.vbox).Gps.EngineTypeSet)
          {
            SetSupportsCanDelay(this.vbox.Gps.EngineType);
          }
          else
          {
            // This property might change later if the engine type changes - unsubscribe within SetSupportsCanDelay when finished.
            ((IGpsEngine)this.vbox).Gps.PropertyChanged += (s, e) =>
            {
              if (e.PropertyName == "EngineType")
              {
                SetSupportsCanDelay(((GpsEngine)s).EngineType);
              }
            };
          }
        }
      }

      // This assignment goes through the BaudRate setter. For UserEntry, ApplyBaudRate returns
      // customBitTimingSetting, which replaces btr0 and btr1 with the chip default, so the next
      // line must restore the bit timing from the btr0 and btr1 arguments.
      this.BaudRate = GetBaudRate(this.BitTimingSetting, this.CanChipType);
      if (this.BaudRate == DefaultBaudRate.UserEntry)
      {
        // This restores the timing read from the unit after the setter above has replaced it. If
        // the two lines are swapped, the unit's custom timing is lost.
        this.BitTimingSetting = CanBaudRateCalculator.GetBaudRateKhz(this.CanChipType, this.ClockRateMhz, btr0, btr1);
      }

      if (extraChannelsInformation != null)
      {
        // If the information count does not match the output count, OutputInformation stays null
        // and GetCanSignals returns an empty collection.
        if (this.output.Count != extraChannelsInformation.Length)
        {
          MessageBox.Show("VBoxCan constructor error." + Environment.NewLine + "ExtraChannelsInformation does not contain data for all Can outputs.");
        }
        else
        {
          this.OutputInformation = new Collection<VBoxCanChannel>(extraChannelsInformation.ToList());
        }
      }

      // This is assigned only after the BaudRate setter has run above, so the setter's
      // checkLogEnabledStatus call does nothing during construction.
      this.checkLogEnabledStatus = checkLogEnabledStatus;

      // Summary is created after the BaudRate assignment, so the setter's summary update is
      // skipped until now.
      this.Summary = new Summary(Melmevo.VBox.Setup.Properties.BaseModulesResources.Can, GetSummary(BaudRate, null, UpdateRateHz));

      // The summary is rebuilt whenever a CanHub message is broadcast. The registration is removed
      // in the finalizer.
      GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<CanHub>(
        this,
        CanHubModified);

      // The constructor's own assignments can raise PropertyChanged and set IsModified, so it is
      // cleared last to mark a freshly built object as unchanged.
      IsModified = false;
    }


    ~VBoxCan()
    {
      GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<CanHub>(
          this,
          CanHubModified);
    }


    #region Properties
    /// <summary>
    /// Gets or sets the active termination in use on the unit.
    /// </summary>
    /// <value>
    /// The available termination.
    /// </value>
    public CanTermination ActiveTermination
    {
      get { return activeTermination; }

      set
      {
        if (activeTermination != value)
        {
          activeTermination = value;
          this.RaisePropertyChanged("ActiveTermination");
        }
      }
    }


    /// <summary>
    /// Gets available termination of the unit.
    /// </summary>
    /// <value>
    /// The available termination.
    /// </value>
    public ReadOnlyCollection<CanTermination> AvailableActiveTermination { get; private set; }


    /// <summary>
    /// Gets or sets the available CAN bus configurations that the user can select.
    /// </summary>
    /// <value>
    /// The available CAN bus configurations.
    /// </value>
    public ReadOnlyCollection<CanBusConfiguration> AvailableCanBusConfigurations
    {
      get
      {
        return availableCanBusConfigurations;
      }

      private set
      {
        availableCanBusConfigurations = value;
        RaisePropertyChanged("AvailableCanBusConfigurations");
      }
    }


    /// <summary>
    /// Gets or sets the baudrate of this object.
    /// </summary>
    /// <value>
    /// The baudrate.
    /// </value>
    public DefaultBaudRate BaudRate
    {
      // The BTR0/1 values are determined from the BaudRate.
      get
      {
        return VBoxCan.GetBaudRate(this.BitTimingSetting, this.CanChipType);
      }

      // When the user changes the baud rate instead of the btr0/1 values - for example to select a standard CAN baudrate.
      set
      {
        // customBitTimingSetting is passed by reference so that ApplyBaudRate can adopt a
        // default-matching timing as the new custom value.
        this.BitTimingSetting = VBoxCan.ApplyBaudRate(value, this.CanChipType, ref this.customBitTimingSetting);
        SetCanBaudRateViewModel.ResetTolerance();
        this.RaisePropertyChanged("BaudRate");
        // Changing the baud rate re-runs the log-enabled check when one was supplied.
        this.checkLogEnabledStatus?.Invoke();
        if (this.Summary != null)
        {
          this.Summary.Content = GetSummary(BaudRate, null, UpdateRateHz);
        }
      }
    }


    /// <summary>
    /// Gets a value indicating whether the baud rate has been changed since the settings were loaded,
    /// or since the bit timing was last changed in the PC software.
    /// </summary>
    /// <value>
    /// if the baud rate has been changed this value is true, otherwise it will be false.
    /// </value>
    public bool BaudRateChanged
    {
      get
      {
        // True when the BTR bytes differ from those captured at construction or at the last
        // ClearBaudRateChanged.
        return (btr0 != this.oldBtr0) || (btr1 != this.oldBtr1);
      }
    }


    /// <summary>
    /// Gets the baud rate(in KHz) of this object.
    /// If the BaudRate is UserEntry, the the user entered custom baud rate object will be returned,
    /// otherwise the BaudRate is set based on the BTR0/1 values.
    /// </summary>
    /// <value>
    /// The baud rate kh z.
    /// </value>
    public double BaudRateKHz
    {
      get
      {
        // For a default rate, the enum value is the kHz figure, for example 500. Only UserEntry
        // uses the custom timing's rate.
        return ((this.BaudRate != DefaultBaudRate.UserEntry) ? (double)this.BaudRate : this.customBitTimingSetting.BaudRateKHz);
      }
    }


    /// <summary>
    /// Gets or sets the bit timing setting.
    /// </summary>
    /// <value>
    /// The bit timing setting.
    /// </value>
    public BitTimingSetting BitTimingSetting
    {
      get
      {
        // Reading this property also overwrites the numberOfSamples field through the out
        // argument, so any getter call refreshes the sample count from btr0 and btr1.
        return CanBaudRateCalculator.GetBaudRateKhz(this.CanChipType, this.ClockRateMhz, this.btr0, this.btr1, out this.numberOfSamples);
      }

      // Sets the baud rate from BTR0/1 values.
      set
      {
        // Only the two BTR bytes are kept. The BaudRateKHz carried by the value is discarded and
        // derived again from btr0 and btr1 on the next read.
        this.btr0 = value.Btr[0];
        this.btr1 = value.Btr[1];
        RaisePropertyChanged("BitTimingSetting");
        RaisePropertyChanged("BaudRate");
        RaisePropertyChanged("BaudRateKHzAsString");
      }
    }


    /// <summary>
    /// Gets Btr0.
    /// </summary>
    /// <value>
    /// The Btr0.
    /// </value>
    public byte Btr0
    {
      get { return this.btr0; }
    }


    /// <summary>
    /// Gets Btr1.
    /// </summary>
    /// <value>
    /// The Btr1.
    /// </value>
    public byte Btr1
    {
      get { return this.btr1; }
    }


    public void SetCanBusConfigurationNowQuery()
    {
      // The question is never asked while settings are loading or while automatic updates to the
      // unit are prevented.
      if (vbox.PreventAutoUpdateOfSettingsToUnit == false && vbox.IsLoadingSettings == false)
      {
        string question = Melmevo.VBox.Setup.Properties.BaseModulesResources.SetCanBusConfigurationNow;
        if (this.vbox is ISupportsMelmevoCanModules)
        {
          ISupportsMelmevoCanModules melmevoCanModulesUnit = this.vbox as ISupportsMelmevoCanModules;
          // The question mentions the CAN module write only when modules are loaded and modified,
          // because Yes also writes them.
          if (melmevoCanModulesUnit.CanModules != null && melmevoCanModulesUnit.CanModules.Modules != null && melmevoCanModulesUnit.CanModules.IsModified)
          {
            question = question + Environment.NewLine + Properties.BaseModulesResources.SelectingYesWillWriteCanModuleSettingsToUnits;
          }
        }

        MessageBoxResult result = this.vbox.ShowMessageBoxAlwaysOnTop(
            question,
            Melmevo.VBox.Setup.Properties.BaseModulesResources.Confirmation,
            MessageBoxButton.YesNo,
            MessageBoxImage.Question,
            MessageBoxResult.Yes);
        if (result == MessageBoxResult.Yes)
        {
          ExecuteSetCanBusConfiguration();
        }
      }
    }

    /// <summary>
    /// Gets or sets the CAN bus configuration.
    /// </summary>
    /// <value>
    /// The CAN bus configuration.
    /// </value>
    public CanBusConfiguration CanBusConfiguration
    {
      get
      {
        return this.oldCanBusConfiguration;
      }

      set
      {
        if (this.oldCanBusConfiguration != value)
        {
          this.oldCanBusConfiguration = value;
          // The user is asked to write to the unit only when automatic swapping is supported.
          // Otherwise the value is only stored.
          if (_SupportsAutomaticCanBusSwapping)
          {
            SetCanBusConfigurationNowQuery();
          }
          this.RaisePropertyChanged("CanBusConfiguration");
        }
      }
    }


    /// <summary>
    /// Gets the address of the CAN Bus configuration in EEPROM (null if unknown).
    /// </summary>
    /// <value>
    /// The address of the CAN Bus configuration in EEPROM (null if unknown).
    /// </value>
    public int? CanBusConfigurationAddress { get; private set; }


    /// <summary>
    /// Gets a value indicating whether the CAN bus configuration has changed for this module since the last time the data has been exported to a file etc...
    /// </summary>
    /// <value>
    /// True if this module has been changed, otherwise false.
    /// </value>
    public bool CanConfigurationChanged
    {
      get
      {
        // A unit without bus swapping always reports its configuration as changed.
        bool isCanConfigurationChanged = !SupportsCanBusSwapping;
        if (!isCanConfigurationChanged)
        {
          if (this.oldIsVciModeEnabled.HasValue)
          {
            // When a VCI mode has been recorded, the result is true if VCI mode is on and differs
            // from the stored value, and always true if VCI mode is off. isVciModeEnabled must
            // have a value here, or .Value throws.
            isCanConfigurationChanged = (this.isVciModeEnabled.Value && this.isVciModeEnabled.Value != this.oldIsVciModeEnabled) ||
                (!this.isVciModeEnabled.Value);

            if ((!isCanConfigurationChanged) && (this.oldisInternalVciModuleRequired.HasValue))
            {
              // This is checked only when the VCI mode comparison found no change and an old
              // internal-module value exists.
              isCanConfigurationChanged = (this.oldisInternalVciModuleRequired != this.isInternalVciModuleRequired);
            }
          }
          else
          {
            isCanConfigurationChanged = (this.CanBusConfiguration != this.oldCanBusConfiguration);
          }
        }
        return isCanConfigurationChanged;
      }
    }


    /// <summary>
    /// Gets the custom baud rate view model.
    /// </summary>
    /// <value>
    /// The custom baud rate view model.
    /// </value>
    public SetCanBaudRateViewModel CustomBaudRateViewModel
    {
      get
      {
        return this.customBaudRateViewModel;
      }

      set
      {
        this.customBaudRateViewModel = value;
        this.RaisePropertyChanged("CustomBaudRateViewModel");
      }
    }


    /// <summary>
    /// Gets or sets the custom bit timing setting.
    /// </summary>
    /// <value>
    /// The custom bit timing setting.
    /// </value>
    public BitTimingSetting CustomBitTimingSetting
    {
      get
      {
        return this.customBitTimingSetting;
      }

      set
      {
        this.customBitTimingSetting = value;
      }
    }


    /// <summary>
    /// Gets the MelmeVo bus de-allocate Input Stream command.
    /// The Command is used to de-allocate the containers shown on the UI (albeit not visible if no databases open).
    /// </summary>
    /// <value>
    /// The command.
    /// </value>
    public ICommand DeselectAll { get; private set; }


    /// <summary>
    /// Gets or sets a value indicating whether can delay is enabled.  If unit does not support
    /// Can Delay then this will always return false.
    /// </summary>
    /// <value>
    /// True if can delay enabled.
    /// </value>
    public bool IsCanDelayEnabled
    {
      get
      {
        Boolean returnValue = this.isCanDelayEnabled;
        // While the IMU Kalman filter is in use, a unit with fixed or minimum CAN delay always
        // reports CAN delay as enabled. The field is forced to true here without raising
        // PropertyChanged.
        if (supportsCanDelayFixedOrMinimum)
        {
          if (this.vbox is IKalmanFilter && ((IKalmanFilter)this.vbox).KalmanFilter.IsImuInUse)
          {
            returnValue = true;
            if (this.isCanDelayEnabled == false)
            {
              this.isCanDelayEnabled = true;
              // Don't update UI
            }
          }
        }
        return returnValue;
      }
      set
      {
        if (this.isCanDelayEnabled != value)
        {
          // On a unit with neither kind of CAN delay support, any requested value is stored as
          // false.
          this.isCanDelayEnabled = ((this.supportsCanDelay || this.supportsCanDelayFixedOrMinimum) ? value : false);

          this.RaisePropertyChanged("IsCanDelayEnabled");

          // Per-channel delay flags are pushed only for full CAN delay support, not for fixed or
          // minimum-only support.
          if (this.supportsCanDelay)
          {
            foreach (StandardCanOutputChannel channels in output)
            {
              channels.IsCanDelayEnabled = value;
            }
          }
        }

        // This runs when the user asks for false but the getter still returns true because the IMU
        // forces it. The user is told why, but not while settings are loading.
        if ((value == false) && IsCanDelayEnabled && !vbox.IsLoadingSettings)
        {
          if (this.vbox is IKalmanFilter && ((IKalmanFilter)this.vbox).KalmanFilter.IsImuInUse)
          {
            this.vbox.ShowMessageBoxAlwaysOnTop(Melmevo.VBox.Setup.Properties.BaseModulesResources.CanDelayFixedDueToImuKalmanFilter, Melmevo.VBox.Setup.Properties.BaseModulesResources.Information, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
          }
        }
      }
    }


    /// <summary>
    /// Gets or sets a value indicating whether the internal VCI module is required (i.e. if an external VCI is in use then the internal module isn't required).
    /// </summary>
    /// <value>
    /// True if the internal VCI module is in use.
    /// </value>
    public bool? IsInternalVciModuleRequired
    {
      get
      {
        return this.isInternalVciModuleRequired;
      }

      set
      {
        this.isInternalVciModuleRequired = value;
        RaisePropertyChanged("IsInternalVciModuleRequired");
        // A null value is stored and announced without asking the user.
        if (value.HasValue)
        {
          if (value.Value)
          {
            // Setting VCI mode here runs its own setter, which asks the write question too, so the
            // user can be asked twice.
            this.IsVciModeEnabled = true; // We want to use internal VCI.
          }
          SetNewCanBusModeQuery();
        }
      }
    }


    /// <summary>
    /// Gets a value indicating whether the StandardCanOutputChannel.IsOutputEnabled field is enabled or disabled.
    /// </summary>
    /// <value>
    /// True if internal VCI is not enable, other is is enabled.
    /// </value>
    public bool IsOutputEnabled
    {
      get
      {
        // An unknown VCI mode counts as output enabled.
        return ((this.isVciModeEnabled.HasValue == false) || (this.isVciModeEnabled.Value));
      }
    }


    /// <summary>
    /// Gets or sets a value indicating whether the internal VCI module is in use.
    /// </summary>
    /// <value>
    /// True if the internal VCI module is in use.
    /// </value>
    public bool? IsVciModeEnabled
    {
      get
      {
        return this.isVciModeEnabled;
      }

      set
      {
        this.isVciModeEnabled = value;
        RaisePropertyChanged("IsVciModeEnabled");
        RaisePropertyChanged("IsOutputEnabled");
        // Only a non-null mode triggers the write question.
        if (value.HasValue)
        {
          SetNewCanBusModeQuery();
        }
      }
    }


    /// <summary>
    /// Gets or sets the output.
    /// </summary>
    /// <value>
    /// The output.
    /// </value>
    public ObservableCollection<StandardCanOutputChannel> Output
    {
      get
      {
        return this.output;
      }

      private set
      {
        this.output = value;
        this.RaisePropertyChanged("Output");
      }
    }


    /// <summary>
    /// Gets or sets a value indicating whether the Melmevo Bus Band Width Error is to be shown.
    /// </summary>
    /// <value>
    /// True if the Melmevo Bus Band Width Error is thrown, otherwise its False.
    /// </value>
    public bool MelmevoBusBandWidthError
    {
      get { return this.melmevoBusBandWidthError; }
      set
      {
        if (value != this.melmevoBusBandWidthError)
        {
          this.melmevoBusBandWidthError = value;
          RaisePropertyChanged("MelmevoBusBandWidthError");
        }
      }
    }


    /// <summary>
    /// Gets or sets the percentage of Melmevo bus utilised.
    /// </summary>
    /// <value>
    /// The Melmevo bus usage.
    /// </value>
    public double MelmevoBusUsage
    {
      get
      {
        // The usage is truncated toward zero for display, for example 73.9 becomes 73.
        return (int)this.melmevoBusUsage;
      }

      set
      {
        this.melmevoBusUsage = value;
        RaisePropertyChanged("MelmevoBusUsage");
      }
    }


    /// <summary>
    /// Gets the set custom baud rate.
    /// </summary>
    public ICommand SetCustomBaudRate
    {
      get
      {
        // The command is created on first use and then reused.
        return setCustomBaudRate ?? (setCustomBaudRate = new Melmevo.Core.Win.MelmevoCommand(this.ExecuteSetCustomBaudRate, this.CanExecuteSetCustomBaudRate));
      }

      set
      {
        setCustomBaudRate = value;
      }
    }


    /// <summary>
    /// Gets a value indicating whether the unit supports active termination which may be controlled through the VCI coms.
    /// </summary>
    public bool SupportsActiveTermination
    {
      get
      {
        return this.supportsActiveTermination;
      }

      private set
      {
        this.supportsActiveTermination = value;
        RaisePropertyChanged("SupportsActiveTermination");
      }
    }


    /// <summary>
    /// Gets a value indicating whether the unit supports Can Delay.  Only VB3i modules will support this.
    /// </summary>
    public bool SupportsCanDelay
    {
      get
      {
        return this.supportsCanDelay;
      }

      set
      {
        this.supportsCanDelay = value;
        this.RaisePropertyChanged("SupportsCanDelay");
      }
    }



    /// <summary>
    /// Gets or sets a value indicating whether the unit supports Can Delay fixed/minimum.  
    /// See also property below which defines Gps engine based support.
    /// </summary>
    public bool SupportsCanDelayFixedOrMinimum
    {
      get
      {
        return this.supportsCanDelayFixedOrMinimum;
      }

      set
      {
        this.supportsCanDelayFixedOrMinimum = value;
        this.RaisePropertyChanged("SupportsCanDelayFixedOrMinimum");
      }
    }


    /// <summary>
    /// Gets a value indicating whether the unit supports CAN bus configuration.
    /// </summary>
    /// <value>
    /// True if the CAN bus configuration is supported, otherwise null false.
    /// </value>
    public bool SupportsCanBusSwapping { get; private set; }


    /// <summary>
    /// Gets a value indicating whether the UpdateRateHz is supported.
    /// </summary>
    /// <value>The UpdateRate.</value>
    public LogRate? UpdateRateHz
    {
      get
      {
        return updateRateHz;
      }
      set
      {
        updateRateHz = value;
        RaisePropertyChanged("UpdateRateHz");
        if (this.Summary != null)
        {
          this.Summary.Content = GetSummary(BaudRate, null, UpdateRateHz);
        }
      }
    }


    /// <summary>
    /// Gets or sets a value indicating whether the VCI Band Width Error is to be shown.
    /// </summary>
    /// <value>
    /// True if the VCI Band Width Error is thrown, otherwise its False.
    /// </value>
    public bool VciBusBandWidthError
    {
      get { return vciBusBandWidthError; }
      set
      {
        if (value != vciBusBandWidthError)
        {
          vciBusBandWidthError = value;
          RaisePropertyChanged("VciBusBandWidthError");
          // Commands are refreshed so that their CanExecute state follows the new error flag.
          CommandHelper.RefreshCommands();
        }
      }
    }


    /// <summary>
    /// Gets or sets the percentage of internal VCI bus utilised.
    /// </summary>
    /// <value>
    /// The Vci bus usage.
    /// </value>
    public double VciBusUsage
    {
      get
      {
        // The usage is truncated toward zero in the same way as MelmevoBusUsage.
        return (int)this.vciBusUsage;
      }

      set
      {
        this.vciBusUsage = value;
        RaisePropertyChanged("VciBusUsage");
      }
    }


    /// <summary>
    /// Gets or sets a value indicating whether this module has been changed since the last time settings were exported etc...
    /// </summary>
    /// <value>
    /// True if changed, false otherwise.
    /// </value>
    internal bool IsModified { get; private set; }


    /// <summary>
    /// Gets or sets a value indicating whether automatic bus swapping is supported.
    /// </summary>
    /// <value>
    /// True if automatic bus swapping is supported, false otherwise.
    /// </value>
    private bool _SupportsAutomaticCanBusSwapping { get; set; }


    /// <summary>
    /// Gets the version of this product needed to moderate the available output channels.
    /// </summary>
    private List<StandardCanOutputChannel> AvailableOutput { get; set; }


    /// <summary>
    /// Gets the list of all OutputInformation channels available.
    /// </summary>
    public Collection<VBoxCanChannel> OutputInformation { get; private set; }


    /// <summary>
    /// Gets the MelmeVo bus Allocate Input Stream command.
    /// The Command is used to allocate the containers shown on the UI (albeit not visible if no databases open).
    /// </summary>
    /// <value>
    /// The command.
    /// </value>
    public ICommand SelectAll { get; private set; }


    /// <summary>
    /// Gets the summary information.
    /// </summary>
    /// <value>
    /// The summary.
    /// </value>
    public Summary Summary { get; private set; }


    /// <summary>
    /// Gets the type of the CAN bus configuration (may be null if configuration type is unknown).
    /// </summary>
    /// <value>
    /// The type of the variable used to contain the CAN bus configuration.
    /// </value>
    private Type CanBusConfigurationType { get; set; }
    #endregion Properties

    #region Methods

    /// <summary>
    /// Method to set Baud Rate based on intended Baud Rate.
    /// </summary>
    /// <param name="baudRate">Intended Baud Rate</param>
    /// <param name="canChipType">Chip Type</param>
    /// <param name="customBitTimingSetting">If baud rate is User Entry then use the existing CustomBitTimingSetting field.</param>
    /// <returns>BitTimingSetting based on the CanChipType and the Default BaudRate</returns>
    public static BitTimingSetting ApplyBaudRate(DefaultBaudRate baudRate, CanChipType canChipType, ref BitTimingSetting customBitTimingSetting)
    {
      byte btr0;
      byte btr1;

      // For UserEntry, SetBaudRate returns chip placeholder bytes without throwing. Those bytes
      // are replaced below by the caller's custom setting.
      VBoxCan.SetBaudRate(canChipType, baudRate, out btr0, out btr1);
      BitTimingSetting bitTimingSetting = new BitTimingSetting((byte)btr0, (byte)btr1, (double)baudRate);
      if (baudRate == DefaultBaudRate.UserEntry)
      {
        // If baud rate is User Entry then set the BTR0/1 values to the existing CustomBitTimingSetting field.
        bitTimingSetting = customBitTimingSetting;
      }
      else
      {
        // Because you can get multiple BTR0/1 combinations to match a default baudrate, if a custom baud rate is current then the exisitng value will be maintained (otherwise the customer one is moved to the first default baud rate with the same frequency).
        if (GetBaudRate(bitTimingSetting, canChipType) == DefaultBaudRate.UserEntry)
        {
          // This will only get hit when the user defines a 'custom' baud rate which equals a default rate.
          customBitTimingSetting = bitTimingSetting;
        }

        // This sets the same BTR pairs as SetBaudRate for the three known chips. An unrecognised
        // chip keeps the 0 and 0 that SetBaudRate assigned.
        switch (canChipType)
        {
          case CanChipType.Intel:
            btr1 = 0x32;
            switch (baudRate)
            {
              case DefaultBaudRate.OneHundred0Kbps:
                btr0 = 0x80;
                break;

              case DefaultBaudRate.FiveHundredKbps:
                btr0 = 0x81;
                break;

              case DefaultBaudRate.TwoHundredAndFiftyKbps:
                btr0 = 0x83;
                break;

              case DefaultBaudRate.OneHundredAndTwentyFiveKbps:
                btr0 = 0x87;
                break;
            }
            break;

          case CanChipType.Str73:
            btr0 = 0x3A;
            switch (baudRate)
            {
              case DefaultBaudRate.OneHundred0Kbps:
                btr1 = 0xC2;
                break;

              case DefaultBaudRate.FiveHundredKbps:
                btr1 = 0xC5;
                break;

              case DefaultBaudRate.TwoHundredAndFiftyKbps:
                btr1 = 0xCB;
                break;

              case DefaultBaudRate.OneHundredAndTwentyFiveKbps:
                btr1 = 0xD7;
                break;
            }
            break;

          case CanChipType.Mpc5200MsCan:
            switch (baudRate)
            {
              case DefaultBaudRate.OneHundred0Kbps:
                btr0 = 2;
                btr1 = 94;
                break;

              case DefaultBaudRate.FiveHundredKbps:
                btr0 = 5;
                btr1 = 79;
                break;

              case DefaultBaudRate.TwoHundredAndFiftyKbps:
                btr0 = 10;
                btr1 = 111;
                break;

              case DefaultBaudRate.OneHundredAndTwentyFiveKbps:
                btr0 = 21;
                btr1 = 111;
                break;
            }
            break;
        }
        // The returned BaudRateKHz is the enum's numeric value, so DefaultBaudRate values are
        // treated as kHz throughout. BaudRateKHz and GetBaudRate both depend on this.
        bitTimingSetting = new BitTimingSetting((byte)btr0, (byte)btr1, (double)baudRate);
      }

      return bitTimingSetting;
    }


    /// <summary>
    /// Method to get Baud Rate
    /// </summary>
    /// <param name="bitTimingSetting">The Bit Time Setting (Btr1, Btr1 and Bit Rate)</param>
    /// <param name="canChipType">Chip Type</param>
    /// <param name="isCanHub">Indicates whether this module is part of a CAN hub (in which case certain default rates are omitted e.g. 50kb/s)</param>
    /// <returns>Returns Baud Rate</returns>
    public static DefaultBaudRate GetBaudRate(BitTimingSetting bitTimingSetting, CanChipType canChipType, bool isCanHub = false)
    {
      DefaultBaudRate baudRate = DefaultBaudRate.UserEntry;
      // Every enum value is tried, including UserEntry. If more than one matches, the last one in
      // enum order wins. UserEntry is the result when none match.
      foreach (DefaultBaudRate defaultBaudRate in Enum.GetValues(typeof(DefaultBaudRate)))
      {
        // The kHz value must match the enum value to within 1e-11 before the BTR bytes are
        // checked. A timing that gives the right rate with other BTR bytes is reported as
        // UserEntry.
        if (Maths.Compare(bitTimingSetting.BaudRateKHz, (double)defaultBaudRate, 1e-11) == ValueIs.Equal)
        {
          switch (canChipType)
          {
            case CanChipType.Intel:
              if (bitTimingSetting.Btr[1] == 0x32)
              {
                switch (defaultBaudRate)
                {
                  case DefaultBaudRate.OneHundred0Kbps:
                    if (bitTimingSetting.Btr[0] == 0x80)
                    {
                      baudRate = defaultBaudRate;
                    }
                    break;

                  case DefaultBaudRate.FiveHundredKbps:
                    if (bitTimingSetting.Btr[0] == 0x81)
                    {
                      baudRate = defaultBaudRate;
                    }
                    break;

                  case DefaultBaudRate.TwoHundredAndFiftyKbps:
                    if (bitTimingSetting.Btr[0] == 0x83)
                    {
                      baudRate = defaultBaudRate;
                    }
                    break;

                  case DefaultBaudRate.OneHundredAndTwentyFiveKbps:
                    if (bitTimingSetting.Btr[0] == 0x87)
                    {
                      baudRate = defaultBaudRate;
                    }
                    break;
                }
              }
              else if (isCanHub)
              {
                // For a CAN hub, an Intel timing is accepted as a default rate on frequency alone
                // when Btr1 differs.
                baudRate = defaultBaudRate;
              }
              break;

            case CanChipType.Str73:
              if (bitTimingSetting.Btr[0] == 0x3A)
              {
                switch (defaultBaudRate)
                {
                  case DefaultBaudRate.OneHundred0Kbps:
                    if (bitTimingSetting.Btr[1] == 0xC2)
                    {
                      baudRate = defaultBaudRate;
                    }
                    break;

                  case DefaultBaudRate.FiveHundredKbps:
                    if (bitTimingSetting.Btr[1] == 0xC5)
                    {
                      baudRate = defaultBaudRate;
                    }
                    break;

                  case DefaultBaudRate.TwoHundredAndFiftyKbps:
                    if (bitTimingSetting.Btr[1] == 0xCB)
                    {
                      baudRate = defaultBaudRate;
                    }
                    break;

                  case DefaultBaudRate.OneHundredAndTwentyFiveKbps:
                    if (bitTimingSetting.Btr[1] == 0xD7)
                    {
                      baudRate = defaultBaudRate;
                    }
                    break;
                }
              }
              break;

            // On this chip both bytes must match exactly, with no frequency-only fallback for
            // hubs.
            case CanChipType.Mpc5200MsCan:
              switch (defaultBaudRate)
              {
                case DefaultBaudRate.OneHundred0Kbps:
                  if ((bitTimingSetting.Btr[0] == 2) && (bitTimingSetting.Btr[1] == 94))
                  {
                    baudRate = defaultBaudRate;
                  }
                  break;

                case DefaultBaudRate.FiveHundredKbps:
                  if ((bitTimingSetting.Btr[0] == 5) && (bitTimingSetting.Btr[1] == 79))
                  {
                    baudRate = defaultBaudRate;
                  }
                  break;

                case DefaultBaudRate.TwoHundredAndFiftyKbps:
                  if ((bitTimingSetting.Btr[0] == 10) && (bitTimingSetting.Btr[1] == 111))
                  {
                    baudRate = defaultBaudRate;
                  }
                  break;

                case DefaultBaudRate.OneHundredAndTwentyFiveKbps:
                  if ((bitTimingSetting.Btr[0] == 21) && (bitTimingSetting.Btr[1] == 111))
                  {
                    baudRate = defaultBaudRate;
                  }
                  break;
              }
              break;
          }
        }
      }
      return baudRate;
    }


    /// <summary>
    /// The method to set the BTRO and BTR1 values for different Chip - Baud Rate combinations.
    /// </summary>
    /// <param name="chipType">The Chip Type.</param>
    /// <param name="requiredBaudRate">The Required Baud Rate.</param>
    /// <param name="btr0">The output BTRO value.</param>
    /// <param name="btr1">The output BTR1 value.</param>
    public static void SetBaudRate(CanChipType chipType, DefaultBaudRate requiredBaudRate, out byte btr0, out byte btr1)
    {
      // An unrecognised chip type leaves both bytes as 0.
      btr0 = 0;
      btr1 = 0;

      switch (chipType)
      {
        case CanChipType.Intel:
          // 0x81 is the Intel placeholder returned for UserEntry. Btr1 stays 0 in that case.
          btr0 = 0x81;

          if (requiredBaudRate != DefaultBaudRate.UserEntry)
          {
            switch (requiredBaudRate)
            {
              case DefaultBaudRate.OneHundred0Kbps:
                btr0 = 0x80;
                break;
              case DefaultBaudRate.FiveHundredKbps:
                btr0 = 0x81;
                break;
              case DefaultBaudRate.TwoHundredAndFiftyKbps:
                btr0 = 0x83;
                break;
              case DefaultBaudRate.OneHundredAndTwentyFiveKbps:
                btr0 = 0x87;
                break;
              // Any enum value other than UserEntry and the four listed rates throws, so a new
              // DefaultBaudRate needs an entry for each chip.
              default:
                throw new ArgumentException("VBoxCan.BaudRate - unrecognised DefaultBaudRate");
            }

            btr1 = 0x32;
          }
          break;

        case CanChipType.Str73:
          // 0xC5 is the Str73 placeholder returned for UserEntry. Btr0 stays 0 in that case.
          btr1 = 0xC5;

          if (requiredBaudRate != DefaultBaudRate.UserEntry)
          {
            switch (requiredBaudRate)
            {
              case DefaultBaudRate.OneHundred0Kbps:
                btr1 = 0xC2;
                break;
              case DefaultBaudRate.FiveHundredKbps:
                btr1 = 0xC5;
                break;
              case DefaultBaudRate.TwoHundredAndFiftyKbps:
                btr1 = 0xCB;
                break;
              case DefaultBaudRate.OneHundredAndTwentyFiveKbps:
                btr1 = 0xD7;
                break;
              default:
                throw new ArgumentException("VBoxCan.BaudRate - unrecognised DefaultBaudRate");
            }

            btr0 = 0x3A;
          }
          break;

        case CanChipType.Mpc5200MsCan:

          // Note - these CAN timings are quoted in the old CAN specification document name 1033
          if (requiredBaudRate != DefaultBaudRate.UserEntry)
          {
            switch (requiredBaudRate)
            {
              case DefaultBaudRate.OneHundred0Kbps:
                btr0 = 2;
                btr1 = 94;
                break;
              case DefaultBaudRate.FiveHundredKbps:
                btr0 = 5;
                btr1 = 79;
                break;
              case DefaultBaudRate.TwoHundredAndFiftyKbps:
                btr0 = 10;
                btr1 = 111;
                break;
              case DefaultBaudRate.OneHundredAndTwentyFiveKbps:
                btr0 = 21;
                btr1 = 111;
                break;
              default:
                throw new ArgumentException("VBoxCan.BaudRate - unrecognised DefaultBaudRate");
            }
          }

          break;
      }
    }


    /// <summary>
    /// Get the define CAN signal list.
    /// </summary>
    /// <returns>
    /// Returns the signals.
    /// </returns>
    public Collection<CanFullSignal> GetCanSignals(CanBusType? canBus)
    {
      Collection<CanFullSignal> signals = new Collection<CanFullSignal>();
      if (this.OutputInformation != null)
      {
        // A message is included when it is in use and its bus flags contain every flag in canBus.
        // A null canBus includes every bus.
        foreach (StandardCanOutputChannel output in Output.Where(i => i.IsInUse && (!canBus.HasValue || (i.CanBus & canBus.Value) == canBus)))
        {
          // The information is matched on the default identifier, not the user-assigned one.
          foreach (VBoxCanChannel canInformation in OutputInformation.Where(o => o.Identifier == (long)output.DefaultIdentifier))
          {
            CanFullSignal CloneSignal(CanFullSignal signalToClone, uint identifier, bool isExtended)
            {
              var clone = (CanFullSignal)signalToClone.Clone();
              // Outside a Melmevo-only export, each clone takes the message's current identifier
              // and extended flag. A Melmevo export keeps the database identifier.
              if (canBus != CanBusType.Melmevo)
              {
                // When a standard VBox databse for CAN is created all signals must have their identifier updated, except when specifically looking for Melmevo CAN output.
                // The reason for this is that the order in which the Can output puts out signals does not necessarily match the order in which the data is contained in the Can message.
                clone.Identifier = (int)identifier;
                clone.IsExtended = isExtended;
              }
              return clone;
            }

            foreach (ChannelNameAndLength item in output.Channels)
            {
              // Signal names match display names case-insensitively using the current culture.
              foreach (VBoxCanInformation canSignals in canInformation.Signals.Where(i => String.Equals(item.Name, i.DisplayName, StringComparison.CurrentCultureIgnoreCase)))
              {
                signals.Add(CloneSignal(canSignals.Signal, output.Identifier, output.IsExtended));
              }
            }
            // Always-exported signals are added once, unless a signal with the same name, compared
            // case-sensitively, is already in the list.
            foreach (VBoxCanInformation canSignals in canInformation.Signals.Where(i => i.AlwaysExport && !SignalAlreadyAdded(i.Signal.Name)))
            {
              signals.Add(CloneSignal(canSignals.Signal, output.Identifier, output.IsExtended));
            }

            bool SignalAlreadyAdded(string name)
            {
              return signals.Sum(s => string.Equals(s.Name, name) ? 1 : 0) > 0;
            }
          }
        }
      }

      return signals;
    }


    /// <summary>
    /// Called when a property has changed, this updates the device's state.
    /// This method is too be used when there are no extra parameters to export (e.g. Segments).
    /// </summary>
    /// <param name="btr0">
    /// The BTR0 value if it updated.
    /// </param>
    /// <param name="btr1">
    /// The BTR1 value if it updated.
    /// </param>
    /// <param name="e">
    /// The arguments, to determine what the property that has been changed and therefore what needs updated.
    /// </param>
    /// <exception cref="ArgumentException">
    /// If the property is not recognised.
    /// </exception>
    public void PropertyHasChanged(ref byte btr0, ref byte btr1, PropertyChangedEventArgs e)
    {
      byte activeTermination = 0;
      byte canDelayEnabled = 0;
      byte canBusConfiguration = 0;

      PropertyHasChanged(ref btr0, ref btr1, ref activeTermination, ref canDelayEnabled, ref canBusConfiguration, e);
    }


    /// <summary>
    /// Called when a property has changed, this updates the device's state.
    /// This method is too be used when there are no extra parameters to export (e.g. Segments).
    /// </summary>
    /// <param name="btr0">
    /// The BTR0 value if it updated.
    /// </param>
    /// <param name="btr1">
    /// The BTR1 value if it updated.
    /// </param>
    /// <param name="canBusConfiguration">
    /// The CAN bus configuration value if it updated.
    /// </param>
    /// <param name="e">
    /// The arguments, to determine what the property that has been changed and therefore what needs updated.
    /// </param>
    /// <exception cref="ArgumentException">
    /// If the property is not recognised.
    /// </exception>
    public void PropertyHasChanged(ref byte btr0, ref byte btr1, ref byte canBusConfiguration, PropertyChangedEventArgs e)
    {
      byte activeTermination = 0;
      byte canDelayEnabled = 0;

      PropertyHasChanged(ref btr0, ref btr1, ref activeTermination, ref canDelayEnabled, ref canBusConfiguration, e);
    }


    /// <summary>
    /// Called when a property has changed, this updates the device's state.
    /// </summary>
    /// <param name="btr0">
    /// The BTR0 value if it updated.
    /// </param>
    /// <param name="btr1">
    /// The BTR1 value if it updated.
    /// </param>
    /// <param name="activeTermination">
    /// The value of active termination to use (if changed).
    /// </param>
    /// <param name="canDelayEnabled">
    /// Determines whether can delay is enabled.
    /// </param>
    /// <param name="canBusConfiguration">
    /// The CAN bus configuration value if it updated.
    /// </param>
    /// <param name="e">
    /// The arguments, to determine what the property that has been changed and therefore what needs updated.
    /// </param>
    /// <exception cref="ArgumentException">
    /// If the property is not recognised.
    /// </exception>
    public void PropertyHasChanged(ref byte btr0, ref byte btr1, ref byte activeTermination, ref byte canDelayEnabled, ref byte canBusConfiguration, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        // Only btr0 and btr1 are written back. The bit rate in kHz is recomputed from them
        // whenever BitTimingSetting is read.
        case "BitTimingSetting":
          btr0 = this.btr0;
          btr1 = this.btr1;
          // Each property-specific case copies its value into the caller's ref argument and then
          // jumps to the shared case, so every recognised change also sets IsModified.
          goto case "SupportsCanDelay";

        case "ActiveTermination":
          activeTermination = (byte)ActiveTermination;
          goto case "SupportsCanDelay";

        case "IsCanDelayEnabled":
          // Raising IsCanDelayEnabled on a unit with neither kind of CAN delay support throws, so
          // callers must not raise it in that state.
          if (this.SupportsCanDelay || this.SupportsCanDelayFixedOrMinimum)
          {
            // CAN delay is sent as a whole byte, 0xFF when enabled and 0x00 when disabled, not as
            // 1 or 0.
            canDelayEnabled = (this.IsCanDelayEnabled ? (byte)0xFF : (byte)0x00);
            goto case "SupportsCanDelay";
          }
          else
          {
            throw new ArgumentException("IVBoxCanOutput:PropertyHasChanged() - IsCanDelayEnabled changed but unit does not SupportCanDelay.");
          }

        case "CanBusConfiguration":
          // The configuration byte is only produced when swapping is supported. Otherwise the
          // change is treated as invalid and throws.
          if (this.SupportsCanBusSwapping)
          {
            canBusConfiguration = (byte)CanBusConfiguration;
            goto case "SupportsCanDelay";
          }
          else
          {
            throw new ArgumentException("IVBoxCanOutput:PropertyHasChanged() - CanBusConfiguration changed but unit does not SupportsCanBusSwapping.");
          }

        case "SupportsCanDelay":
        case "IsVciModeEnabled":
        case "MelmevoBusUsage":
        case "BaudRateKHzAsString":
        case "BaudRate":
        case "Output":
        case "SupportsCanDelayFixedOrMinimum":
        case "SupportsCanBusSwapping":
        case "IsModified":
        case "CustomBaudRateViewModel":
        case "MelmevoBusBandWidthError":
        case "VciBusBandWidthError":
        case "VciBusUsage":
        case "IsOutputEnabled":
          this.IsModified = true;
          break;

        // Any property name not listed here throws. A new property that raises PropertyChanged
        // must be added to this switch, or callers that forward every change will fail.
        default:
        {
          throw new ArgumentException("VBoxCan property not recognised");
        }
      }
    }

    /// <summary>
    /// Show or hide the Identifiers in the Output Collection.
    /// </summary>
    /// <param name="defaultIdentifiers">These are the defaultIdentifiers which were linked to the Collection.</param>
    /// <param name="show">True for show the Identifiers in the identifiers list, False to Hide them.</param>
    /// <param name="onlyChangeDefaultIdentifiers">
    /// When true, only the IDs defined will be changed.  When false all hidden or shown IDds are updated.
    /// </param>
    public void ShowHideOutput(List<uint> defaultIdentifiers, bool show, bool onlyChangeDefaultIdentifiers = false)
    {
      List<StandardCanOutputChannel> associatedCollection = new List<StandardCanOutputChannel>();
      // In the default mode the result is rebuilt from AvailableOutput. Show restores everything,
      // and hide drops the listed identifiers.
      if (onlyChangeDefaultIdentifiers == false)
      {
        foreach (StandardCanOutputChannel channel in this.AvailableOutput)
        {
          if (show)
          {
            associatedCollection.Add(channel);
          }
          else
          {
            if (!defaultIdentifiers.Contains(channel.DefaultIdentifier))
            {
              associatedCollection.Add(channel);
            }
          }
        }
      }
      else
      {
        if (!show)
        {
          // In identifier-only hide mode the current Output is the starting point, so earlier
          // hides are kept.
          associatedCollection = new List<StandardCanOutputChannel>(output);
          foreach (uint itemToHide in defaultIdentifiers)
          {
            StandardCanOutputChannel channelToHide = associatedCollection.FirstOrDefault(x => x.DefaultIdentifier == itemToHide);
            if ((channelToHide != null))
            {
              associatedCollection.Remove(channelToHide);
            }
          }
        }
        else
        {
          associatedCollection = new List<StandardCanOutputChannel>();
          foreach (StandardCanOutputChannel itemToShow in this.AvailableOutput)
          {
            // In identifier-only show mode a channel is kept if it is visible now or listed, in
            // AvailableOutput order.
            if ((output.FirstOrDefault(x => x.DefaultIdentifier == itemToShow.DefaultIdentifier) != null) || defaultIdentifiers.Contains(itemToShow.DefaultIdentifier))
            {
              associatedCollection.Add(itemToShow);
            }
          }
        }
      }
      // The collection is replaced rather than edited, so bindings must follow the Output property
      // change.
      Output = new ObservableCollection<StandardCanOutputChannel>(associatedCollection);
    }


    /// <summary>
    /// Update the Always Exported status for a signal on the CAN bus.
    /// </summary>
    /// <param name="identifier">The can channel/message identifier.</param>
    /// <param name="name">The signal name.</param>
    /// <param name="alwaysExport">true if always exported.</param>
    public void UpdateAlwaysExportStatus(int identifier, string name, bool alwaysExport)
    {
      // The identifier and name must exist in OutputInformation, or First throws.
      // OutputInformation must not be null.
      VBoxCanChannel can = OutputInformation.First(o => o.Identifier == identifier);
      int alwaysExportIndex = can.Signals.IndexOf(can.Signals.First(s => string.Equals(s.DisplayName, name)));
      // The entry is replaced with a new VBoxCanInformation that differs only in AlwaysExport.
      can.Signals[alwaysExportIndex] = new VBoxCanInformation(can.Signals[alwaysExportIndex].DisplayName, can.Signals[alwaysExportIndex].Signal, can.Signals[alwaysExportIndex].Description, alwaysExport);
    }


    /// <summary>
    /// Updates the CAN bus-configuration oldCanBusConfiguration value.
    /// </summary>
    public void UpdateCanBusConfiguration()
    {
      // Once a VCI mode has been recorded, only that value advances. Otherwise the bus
      // configuration does.
      if (this.oldIsVciModeEnabled.HasValue)
      {
        this.oldIsVciModeEnabled = this.isVciModeEnabled;
      }
      else
      {
        this.oldCanBusConfiguration = this.CanBusConfiguration; // Must have oldCanBusConfiguration in this format so any other items can still call this method (e.g. will always have oldCanBusConfiguration for IGpsDoppler).
      }
    }


    /// <summary>
    /// Clears the baud rate changed.
    /// </summary>
    internal void ClearBaudRateChanged()
    {
      // After this call, BaudRateChanged reports false until the BTR bytes change again.
      this.oldBtr0 = this.btr0;
      this.oldBtr1 = this.btr1;
    }


    /// <summary>
    /// This method is used to create object instances where the constructor is not called at deserialisation time.
    /// </summary>
    internal void Create()
    {
    }


    /// <summary>
    /// Applies the serial port settings to new settings - which differ from the current settings.
    /// Call from outside the GUI thread only.
    /// </summary>
    private void ApplyCanBusConfigurationSettings()
    {
      // The unit is marked busy for the whole write. Other callers of
      // ExecuteSetCanBusConfiguration wait for IsBusy to return to false.
      vbox.IsBusy = true;

      // We need to set up the CAN modules first (if supported).
      if (this.vbox is ISupportsMelmevoCanModules)
      {
        ISupportsMelmevoCanModules melmevoCanModulesUnit = this.vbox as ISupportsMelmevoCanModules;
        if (melmevoCanModulesUnit.CanModules != null && melmevoCanModulesUnit.CanModules.Modules != null && melmevoCanModulesUnit.CanModules.IsModified)
        {
          // Bespoke Melmevo CAN output modules have been loaded.
          this.vbox.UpdateNewCanInformation(true);
        }
      }

      bool commandSuccessful = false;
      // With no UpdateVciMode callback, the Melmevo bus switch command is used. Otherwise the
      // callback performs the switch.
      if (this.UpdateVciMode == null)
      {
        // Set the desired Can Bus configuration.
        byte actualOutput;  // This will hold the physically set Can Bus configuration.
        // actualOutput receives the configuration the unit actually applied, whether or not the
        // command succeeded.
        commandSuccessful = this.vbox.Port.SetMelmevoBus((byte)this.CanBusConfiguration, out actualOutput);

        if (commandSuccessful)
        {
          this.oldCanBusConfiguration = this.CanBusConfiguration;

          // CanBusConfiguration written successfully so update eeprom original values (if possible).
          if (this.CanBusConfigurationAddress != null)
          {
            // The buffer size follows the configuration's storage type, with every byte set to the
            // value the unit reported. For example, a 4-byte type writes that value four times,
            // and a null type writes a single byte.
            byte[] canBusConfigArray = (this.CanBusConfigurationType == null) ? new byte[1] : new byte[Marshal.SizeOf(this.CanBusConfigurationType)];
            for (int i = 0; i < canBusConfigArray.Length; i++)
            {
              canBusConfigArray[i] = actualOutput;
            }
            this.vbox.SetOriginalEeprom((int)this.CanBusConfigurationAddress, canBusConfigArray.ToList());
          }
        }
        else
        {
          this.vbox.ShowMessageBoxAlwaysOnTop(
            Melmevo.VBox.Setup.Properties.BaseModulesResources.FailedToSwitchMelmevoBus,
            Melmevo.VBox.Setup.Properties.BaseModulesResources.Information,
            MessageBoxButton.OK,
            MessageBoxImage.Asterisk,
            MessageBoxResult.OK);
          // On failure, the stored configuration is reset to what the unit reports so that the UI
          // shows the real state.
          this.oldCanBusConfiguration = (CanBusConfiguration)actualOutput;
          this.RaisePropertyChanged("CanBusConfiguration");
        }
      }
      else
      {
        // Set the desired Can Bus configuration.
        commandSuccessful = this.UpdateVciMode();

        if (commandSuccessful)
        {
          // The old values are advanced only on success, so CanConfigurationChanged keeps
          // reporting a pending change after a failure.
          this.oldIsVciModeEnabled = this.isVciModeEnabled;
          this.oldisInternalVciModuleRequired = this.isInternalVciModuleRequired;
        }
      }

      if (commandSuccessful)
      {
        // Units with the second reload mechanism reload through a settings update and are flagged
        // so that the terminal and coms debug windows warn first. Other units use a direct
        // ReloadEeprom.
        if (this.vbox is ISupportsReloadEepromV2 && ((ISupportsReloadEepromV2)this.vbox).IsReloadEepromV2Supported)
        {
          this.vbox.Port.UpdateSettings(Melmevo.Comms.Serial.VBoxSettingsToUpdate.ReloadEeprom);
          // Must now ensure that when the user brings up the Terminal or coms debug windows they get a given 5 second warning.
          ((ISupportsReloadEepromV2)this.vbox).SetReloadEepromRequired();
        }
        else
        {
          this.vbox.ReloadEeprom();
        }

        // The bus is scanned again only after a successful switch, so that the connected devices
        // reflect the new mode.
        this.vbox.ScanCanBus(true);
      }

      this.vbox.IsBusy = false;
    }


    /// <summary>
    /// Validation to determine whether DeselectAll command can be issued.
    /// </summary>
    /// <param name="param">Contains the identifier of the Can Byte order (BitEndian).</param>
    /// <returns>True if command can be issued.</returns>
    private bool CanDeselectAll(object param)
    {
      ByteOrder byteOder;
      return ((param is ByteOrder) && (((byteOder = (ByteOrder)param) != null)
          && (Output.Any(m => ((m.ByteOrder == byteOder) && m.IsInUseEnabled) && m.IsInUse))));
    }


    /// <summary>
    /// Valdates whether the command can be issued.
    /// </summary>
    /// <param name="param">The param not used.</param>
    /// <returns>True if the command can be executed.</returns>
    private bool CanExecuteSetCustomBaudRate(object param)
    {
      return this.BaudRate == DefaultBaudRate.UserEntry;
    }


    /// <summary>
    /// Validation to determine whether SelectAll command can be issued.
    /// </summary>
    /// <param name="param">Contains the identifier of the Can Byte order (BitEndian).</param>
    /// <returns>True if command can be issued.</returns>
    private bool CanSelectAll(object param)
    {
      ByteOrder byteOder;
      return ((param is ByteOrder) && (((byteOder = (ByteOrder)param) != null)
          && (Output.Any(m => ((m.ByteOrder == byteOder) && m.IsInUseEnabled) && !m.IsInUse))));
    }


    /// <summary>
    /// Gets called when the custom baud rate view model is closed.
    /// </summary>
    /// <param name="sender">
    /// The sender of the event.
    /// </param>
    /// <param name="e">
    /// The argements detailing the on close event.
    /// </param>
    private void CustomBaudRateViewModel_OnClose(object sender, OnCloseEventArgs e)
    {
      // A null bit timing leaves the current timing unchanged. The view model is cleared in either
      // case.
      if (e.BitTimingSetting != null)
      {
        this.BitTimingSetting = e.BitTimingSetting;
      }

      this.CustomBaudRateViewModel = null;
    }


    /// <summary>
    /// Called when the user clicks the deselect button.
    /// On Execution will update each item in Output collection against the defined byte order.
    /// </summary>
    /// <param name="param">Contains the identifier of the Can Byte order (BitEndian).</param>
    private void ExecuteDeselectAll(object param)
    {
      ByteOrder byteOrder;
      if (param is ByteOrder)
      {
        byteOrder = (ByteOrder)param;
        IRobotSetup robotDevice = this.vbox as IRobotSetup;
        if (robotDevice != null)
        {
          // The flag is raised only for the duration of the bulk deselect.
          robotDevice.IsDeselectingAllCanTxIdentifiers = true;
        }
        this.Output.ForEach(m =>
        {
          // Channels whose IsInUse change is not enabled are left untouched.
          if (m.ByteOrder == byteOrder && m.IsInUseEnabled && m.IsInUse)
          {
            m.IsInUse = false;
          }
        });
        if (robotDevice != null)
        {
          robotDevice.IsDeselectingAllCanTxIdentifiers = false;
        }
      }
    }


    /// <summary>
    /// Called when the user clicks the select button.
    /// On Execution will update each item in Output collection against the defined byte order.
    /// </summary>
    /// <param name="param">Contains the identifier of the Can Byte order (BitEndian).</param>
    private void ExecuteSelectAll(object param)
    {
      ByteOrder byteOrder;
      if (param is ByteOrder)
      {
        byteOrder = (ByteOrder)param;
        this.Output.ForEach(m =>
        {
          if (m.ByteOrder == byteOrder && m.IsInUseEnabled && !m.IsInUse)
          {
            m.IsInUse = true;
          }
        });
      }
    }


    /// <summary>
    /// Called when the Melmevo bus changes configuration.
    /// </summary>
    private void ExecuteSetCanBusConfiguration()
    {
      // If the unit is busy, the write is deferred until IsBusy becomes false. The handler removes
      // itself before starting the write, so it runs once per request.
      if (this.vbox.IsBusy)
      {
        ((BasePropertyChanged)this.vbox).PropertyChanged += VboxPropertyChanged;
      }
      else
      {
        // The write runs on a worker task because ApplyCanBusConfigurationSettings must not run on
        // the GUI thread.
        System.Threading.Tasks.Task.Factory.StartNew(() => ApplyCanBusConfigurationSettings());
      }
    }


    /// <summary>
    /// Executes the set custom baud rate command.
    /// </summary>
    /// <param name="param">
    /// The param is not used.
    /// </param>
    private void ExecuteSetCustomBaudRate(object param)
    {
      this.CustomBaudRateViewModel = new SetCanBaudRateViewModel(this.BitTimingSetting, this.CanChipType, this.ClockRateMhz, this.CustomBaudRateViewModel_OnClose, 50, 1000);
    }


    /// <summary>
    /// Called with the CAN hub is modified.
    /// </summary>
    /// <param name="canHub">The CAN hub object.</param>
    private void CanHubModified(CanHub canHub)
    {
      // This raises the message above on CanHub broadcasts. Summary must already exist, which is
      // guaranteed once the constructor has completed.
      this.Summary.Content = GetSummary(BaudRate, canHub, UpdateRateHz);
    }


    /// <summary>
    /// Updates the summary.
    /// </summary>
    /// <returns>Returns summary data in string format.</returns>
    private string GetSummary(DefaultBaudRate baudRate, CanHub canHub, LogRate? updateRate)
    {
      string uptRateString = UpdateRateHz != null ? Properties.BaseModulesResources.OutputRate + " " +
                             UpdateRateHz.Value.LocalisedString() + "." + Environment.NewLine : "";
      // Without a hub serial number, the summary shows the unit's own rate. Without ports, it
      // shows the hub's in and out rates.
      if (canHub == null || canHub.SerialNumber == null)
      {
        return uptRateString + Properties.BaseModulesResources.VciBaudRate + " " + baudRate.LocalisedString().ToLower() + ".";
      }
      if (canHub.Ports == null)
      {
        return uptRateString + string.Format(Properties.BaseModulesResources.Vci1BaudRate, "1") + " " + canHub.CanIn.BaudRate.LocalisedString().ToLower() + ", " + string.Format(Properties.BaseModulesResources.Vci1BaudRate, "2") + " " + canHub.CanOut.BaudRate.LocalisedString().ToLower() + ".";
      }
      // There is one line per port, plus one for the rate when present. For example, three ports
      // with a rate give four lines.
      string[] returnString = new string[canHub.Ports.Count + ((updateRate == null) ? 0 : 1)];
      int updateRateOffset = 0;
      if (updateRate != null)
      {
        returnString[0] = Properties.BaseModulesResources.OutputRate + " " + UpdateRateHz.Value.LocalisedString() + ".";
        updateRateOffset = 1;
      }

      for (int i = 0; i < canHub.Ports.Count; i++)
      {
        returnString[i + updateRateOffset] = canHub.Ports[i].PortType.LocalisedString() +
          ((canHub.Ports[i].PortType == CanPortType.Vci1) || (canHub.Ports[i].PortType == CanPortType.Vci2) ? " " : "") +
          " : " + canHub.Ports[i].Mode.LocalisedString() + ", " + canHub.Ports[i].BaudRate.LocalisedString() +
          (canHub.Ports[i].IsTerminationEnabled ? ", " + Properties.BaseModulesResources.Terminated : "");
      }
      return string.Join(Environment.NewLine, returnString);
    }


    private string _GetSummary(DefaultBaudRate baudRate, CanHub canHub)
    {
      if (canHub != null && canHub.SerialNumber != null)
      {
        return string.Format(Properties.BaseModulesResources.Vci1BaudRate, "1") + " " + canHub.CanIn.BaudRate.LocalisedString().ToLower() + ", " + string.Format(Properties.BaseModulesResources.Vci1BaudRate, "2") + " " + canHub.CanOut.BaudRate.LocalisedString().ToLower() + ".";
      }
      return Properties.BaseModulesResources.VciBaudRate + " " + baudRate.LocalisedString().ToLower() + ".";
    }


    /// <summary>
    /// Asks the user if they'd like to set the new VCI mode.
    /// </summary>
    private void SetNewCanBusModeQuery()
    {
      // For these unit types no question is asked and the baud rate is set to 500 kbps instead.
      if (this.vbox.UnitType != 36 && this.vbox.UnitType != 39 && this.vbox.UnitType != 41 &&
          this.vbox.UnitType != 48 && this.vbox.UnitType != 58 &&
          this.vbox.UnitType != 62)
      {
        // Ask the user if they'd like to set the CAN Bus Configuration now.
        string question = Properties.BaseModulesResources.SetCanBusConfigurationNow;
        if (this.vbox is ISupportsMelmevoCanModules)
        {
          ISupportsMelmevoCanModules melmevoCanModulesUnit = this.vbox as ISupportsMelmevoCanModules;
          if (melmevoCanModulesUnit.CanModules != null && melmevoCanModulesUnit.CanModules.Modules != null && melmevoCanModulesUnit.CanModules.IsModified)
          {
            question = question + Environment.NewLine + Properties.BaseModulesResources.SelectingYesWillWriteCanModuleSettingsToUnits;
          }
        }

        MessageBoxResult result = this.vbox.ShowMessageBoxAlwaysOnTop(
            question,
            Melmevo.VBox.Setup.Properties.BaseModulesResources.Confirmation,
            MessageBoxButton.YesNo,
            MessageBoxImage.Question,
            MessageBoxResult.Yes);
        if (result == MessageBoxResult.Yes)
        {
          ExecuteSetCanBusConfiguration();
        }
      }
      else
      {
        this.BaudRate = DefaultBaudRate.FiveHundredKbps;
      }
    }


    /// <summary>
    /// If we have received the Can Delay / GPS Engine type then update the local variable, otherwise wait.
    /// </summary>
    /// <param name="gpsEngineType">The GPS engine type in use.</param>
    private void SetSupportsCanDelay(GpsEngineType gpsEngineType)
    {
      Boolean supportsCanDelay = false;

      // Nothing is applied until a CAN delay value has been read from the unit.
      if (this.oldIsCanDelayEnabled != null)
      {
        switch (this.vbox.UnitType)
        {
          case 73: // VBox 3i
          case 83: // VBox 3i V3
            // Version 1.6.0 or later and the option check must both pass.
            supportsCanDelay = this.vbox.Version.CompareTo(new Version(1, 6, 0)) != -1 && Javad.CheckOptions(this.vbox, "_PPS") != 0;
            break;
          case 107:  // Dual Antenna
            supportsCanDelay = true;
            SupportsCanDelayFixedOrMinimum = true;
            break;
          case 60: // VB3i or Lite
            bool onlyKalmanFilterSupported = false; // Only set this to true when findings notes indicate this - see notes below.
            foreach (String hardwareVersionString in this.vbox.Information.Where(s => s.StartsWith(Melmevo.Comms.Serial.Properties.Resources.HardwareCode)))
            {
              String hardwareVersion = hardwareVersionString.Remove(0, hardwareVersionString.IndexOf(':') + 1).Trim();
              // Hardware 1.1f to 1.1o inclusive, or 1.2g and above, qualifies.
              if ((this.vbox.CompareHardwareVersion(hardwareVersion, 1, 1, 'f') != -1) && (this.vbox.CompareHardwareVersion(hardwareVersion, 1, 1, 'o') != 1))  // Supports hardware version 1.1f -> 1.1o.
              {
                onlyKalmanFilterSupported = true;
              }
              else if (this.vbox.CompareHardwareVersion(hardwareVersion, 1, 2, 'g') != -1)  // Supports hardware version 1.2g and higher.
              {
                onlyKalmanFilterSupported = true;
              }
            }

            if (onlyKalmanFilterSupported)
            {
              // Firmware 1.7.8 to 2.0.52 inclusive is required. A matching engine type breaks out
              // of the switch, skipping the 2.1 check.
              if (this.vbox.Version.CompareTo(new Version(1, 7, 8)) != -1 && this.vbox.Version.CompareTo(new Version(2, 0, 52)) != 1)
              {
                // Within this version range, this unit will support Can Delay.
                if (gpsEngineType == GpsEngineType.DoubleKalmanFilter || gpsEngineType == GpsEngineType.VboxDeluxe ||
                  gpsEngineType == GpsEngineType.TwelveHzKalmanFilter || gpsEngineType == GpsEngineType.KalmanFilterExternalSpeedInput)
                {
                  // Confirmed unit version supports Kalman Filters, another Engine Type wont.
                  supportsCanDelay = true;
                  break;
                }
              }

              if (this.vbox.Version.CompareTo(new Version(2, 1, 0)) != -1)  // Applies for version 2.1 onwards.
              {
                foreach (String xilinxCode in this.vbox.Information.Where(s => s.StartsWith(Melmevo.Comms.Serial.Properties.Resources.XilinxCode)))
                {
                  int xilinxCodeNumber;
                  // Only the first code entry is used. A value that cannot be parsed, or is below
                  // 9, leaves fixed or minimum support unset.
                  if (!int.TryParse(xilinxCode.Remove(0, xilinxCode.IndexOf(':') + 1).Trim(), out xilinxCodeNumber) || xilinxCodeNumber < 9)
                  {
                    break;
                  }
                  SupportsCanDelayFixedOrMinimum = Javad.CheckOptions(vbox, "_PPS") != 0;
                  break;
                }
              }
            }
            break;
        }

        // Fields are assigned directly, so no PropertyChanged is raised for these values.
        this.supportsCanDelay = supportsCanDelay;
        this.isCanDelayEnabled = this.oldIsCanDelayEnabled.Value;
      }
    }


    /// <summary>
    /// Apply the in-progress settings when the VBox modules have finished being set up.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The arguments to compare.</param>
    private void VboxPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // The handler acts only on the change to not busy. Other property changes leave it
      // subscribed.
      if (string.Equals(e.PropertyName, "IsBusy") && !this.vbox.IsBusy)
      {
        ((BasePropertyChanged)this.vbox).PropertyChanged -= VboxPropertyChanged;
        System.Threading.Tasks.Task.Factory.StartNew(() => ApplyCanBusConfigurationSettings());
      }
    }
    #endregion Methods
  }
}
