using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows.Input;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataSource.Win;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.Setup.Misc;
using Melmevo.VBox.Setup.Properties;
using Melmevo.Utilities;
using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;

namespace Melmevo.VBox.Setup
{
    using Maths = Melmevo.Core.Maths;
  /// <summary>
  /// OutputConfigure class
  /// </summary>
  public class OutputConfigure : BasePropertyChanged
  {
    private bool isBusy;

    private MelmevoGpsModule vbox;
    private double testValue;
    private double oldTestValue;
    private Func<bool> applyChangesCallBack;
    private bool isInTestMode;
    private OutputConfigureFrequencySettings[] frequencySettings;
    private OutputConfigureAnalogueSettings[] analogueSettings;
    private OutputConfigureLevelSettings[] levelSettings;
    private double oldProcessorFrequency;
    private bool SpeedInKnots = true;

    private ICommand applyChanges;
    private ICommand testMode;

    /// <summary>
    /// Initializes a new instance of the <see cref="OutputConfigure" /> class.
    /// VBox3 setup
    /// </summary>
    /// <param name="applyChangesCallBack">Function that will call the callback to apply the changes</param>
    /// <param name="vbox">VBox Module</param>
    /// <param name="frequency">The frequency.</param>
    /// <param name="analogue">The analogue.</param>
    /// <param name="supportsExternalModules">If external modules are supported</param>
    public OutputConfigure(
      Func<bool> applyChangesCallBack,
      MelmevoGpsModule vbox,
      OutputConfigureFrequencyDefinition frequency,
      OutputConfigureFrequencyDefinition analogue, bool supportsExternalModules)
      : this(vbox, applyChangesCallBack, supportsExternalModules)
    {
      FrequencySettings = new OutputConfigureFrequencySettings[1];
      FrequencySettings[0] = new OutputConfigureFrequencySettings(vbox, oldProcessorFrequency, frequency, SpeedInKnots);
      AnalogueSettings = new OutputConfigureAnalogueSettings[1];
      AnalogueSettings[0] = new OutputConfigureAnalogueSettings(oldProcessorFrequency, analogue);
      Initialise();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OutputConfigure" /> class.
    /// VBox3 setup
    /// </summary>
    /// <param name="applyChangesCallBack">Function that will call the callback to apply the changes</param>
    /// <param name="vbox">The VBox.</param>
    /// <param name="analogue">The analogue channel definitions.</param>
    /// <param name="digital">The digital.</param>
    /// <param name="supportsExternalModules">If external modules are supported</param>
    public OutputConfigure(
      Func<bool> applyChangesCallBack,
      MelmevoGpsModule vbox,
      OutputConfigureAnalogueOutputDefinition[] analogue,
      OutputConfigureDigitalOutputDefinition[] digital, bool supportsExternalModules)
      : this(vbox, applyChangesCallBack, supportsExternalModules)
    {
      this.FrequencySettings = new OutputConfigureFrequencySettings[2];
      this.FrequencySettings[0] = new OutputConfigureFrequencySettings(vbox, oldProcessorFrequency, digital[0]);
      this.FrequencySettings[1] = new OutputConfigureFrequencySettings(vbox, oldProcessorFrequency, digital[1]);
      this.AnalogueSettings = new OutputConfigureAnalogueSettings[2];
      this.AnalogueSettings[0] = new OutputConfigureAnalogueSettings(vbox, oldProcessorFrequency, analogue[0]);
      this.AnalogueSettings[1] = new OutputConfigureAnalogueSettings(vbox, oldProcessorFrequency, analogue[1]);
      Initialise();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OutputConfigure" /> class.
    /// VBox3i setup
    /// </summary>
    /// <param name="applyChangesCallBack">Function that will call the callback to apply the changes</param>
    /// <param name="vbox">VBox Module</param>
    /// <param name="frequency">The frequency.</param>
    /// <param name="analogue">The analogue.</param>
    /// <param name="level">The level.</param>
    /// <param name="supportsExternalModules">If external modules are supported</param>
    public OutputConfigure(
      Func<bool> applyChangesCallBack,
      MelmevoGpsModule vbox,
      OutputConfigureFrequencyDefinition frequency,
      VBox3AnalogueOutputDefinition[] analogue,
      DigitalPulseOutputDefinition level,
      bool supportsExternalModules)
      : this(vbox, applyChangesCallBack, supportsExternalModules)
    {
      this.Initialise(frequency, analogue, null, level, null);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OutputConfigure" /> class.
    /// VBox3i setup
    /// </summary>
    /// <param name="applyChangesCallBack">Function that will call the callback to apply the changes</param>
    /// <param name="vbox">VBox Module</param>
    /// <param name="frequency">The frequency.</param>
    /// <param name="analogue">The analogue.</param>
    /// <param name="analogueChannels">The analogue channels.</param>
    /// <param name="level">The level.</param>
    /// <param name="levelChannel">The level channel.</param>
    /// <param name="supportsExternalModules">If external modules are supported</param>
    public OutputConfigure(
      Func<bool> applyChangesCallBack,
      MelmevoGpsModule vbox,
      OutputConfigureFrequencyDefinition frequency,
      VBox3AnalogueOutputDefinition[] analogue,
      AvailableChannel[] analogueChannels,
      DigitalPulseOutputDefinition level,
      AvailableChannel levelChannel,
      bool supportsExternalModules)
      : this(vbox, applyChangesCallBack, supportsExternalModules)
    {
      this.Initialise(frequency, analogue, analogueChannels, level, levelChannel);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OutputConfigure" /> class.
    /// </summary>
    /// <param name="vbox">The VBox.</param>
    /// <param name="applyChangesCallBack">Function that will call the callback to apply the changes</param>
    /// <param name="supportsExternalModules">If external modules are supported</param>
    private OutputConfigure(MelmevoGpsModule vbox, Func<bool> applyChangesCallBack, bool supportsExternalModules)
    {
      this.vbox = vbox;
      this.applyChangesCallBack = applyChangesCallBack;
      SupportsExternalModules = supportsExternalModules;

      switch (this.vbox.UnitType)
      {
        case GpsUnitTypes.VBox3:
        case GpsUnitTypes.VBox3_2:
        case GpsUnitTypes.VBox3_1:
        case GpsUnitTypes.VBox3_3:
        case GpsUnitTypes.VBox3Ftswc:
        case GpsUnitTypes.VBox3FtswcP:
        case GpsUnitTypes.VBox3FtswcV2:
        case GpsUnitTypes.VBox3_1Fts:
        case GpsUnitTypes.VBox3_1Fts_P:
        case GpsUnitTypes.VBoxVidi:
        case GpsUnitTypes.VBox3F_Link:
          this.oldProcessorFrequency = 40000000;

          // V3 and Adasi V2 do not support outputting knots
          if (vbox.IsVBox3iV3() || vbox.IsVBox3iAdas(firmware: Vb3iFirmware.V3))
          {
            this.SpeedInKnots = false;
          }

          break;

        default:
          if ((this.vbox.HardwareRevision & 1) == 1)
          {
            this.oldProcessorFrequency = 40000000;
          }
          else
          {
            this.oldProcessorFrequency = 14745600;
          }

          break;
      }
    }

    /// <summary>
    /// Gets or sets the frequency settings.
    /// </summary>
    public OutputConfigureFrequencySettings[] FrequencySettings
    {
      get
      {
        return this.frequencySettings;
      }

      set
      {
        this.frequencySettings = value;
        this.RaisePropertyChanged("FrequencySettings");
      }
    }

    /// <summary>
    /// Gets or sets the analogue settings.
    /// </summary>
    public OutputConfigureAnalogueSettings[] AnalogueSettings
    {
      get
      {
        return this.analogueSettings;
      }

      set
      {
        this.analogueSettings = value;
        this.RaisePropertyChanged("AnalogueSettings");
      }
    }

    /// <summary>
    /// Gets or sets the level settings.
    /// </summary>
    public OutputConfigureLevelSettings[] LevelSettings
    {
      get
      {
        return this.levelSettings;
      }

      set
      {
        this.levelSettings = value;
        this.RaisePropertyChanged("LevelSettings");
      }
    }

    /// <summary>
    /// Gets or sets the test value.
    /// </summary>
    /// <value>The test value.</value>
    public double TestValue
    {
      get
      {
        return this.testValue;
      }

      set
      {
        this.testValue = Maths.Round(value, 3);
        this.RaisePropertyChanged("TestValue");
        this.ExecuteSetTestValue(null);
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is modified.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is modified; otherwise, <c>false</c>.
    /// </value>
    public bool IsModified
    {
      get
      {
        var isModified = false;

        if (this.FrequencySettings != null)
        {
          foreach (var setting in this.FrequencySettings)
          {
            if (setting.IsModified)
            {
              isModified = true;
            }
          }
        }

        if (this.AnalogueSettings != null)
        {
          foreach (var setting in this.AnalogueSettings)
          {
            if (setting.IsModified)
            {
              isModified = true;
            }
          }
        }

        if (this.LevelSettings != null)
        {
          foreach (var setting in this.LevelSettings)
          {
            if (setting.IsModified)
            {
              isModified = true;
            }
          }
        }

        return isModified;
      }
    }

    /// <summary>
    /// Gets or sets the apply changes to device command.
    /// </summary>
    /// <value>The command to write the new settings to the device.</value>
    public ICommand ApplyChanges
    {
      get
      {
        return this.applyChanges ?? (this.applyChanges = new MelmevoCommand(this.ExecuteApplyChanges, this.CanExecuteApplyChanges));
      }

      set
      {
        this.applyChanges = value;
      }
    }

    /// <summary>
    /// Gets or sets the test mode.
    /// </summary>
    /// <value>
    /// The test mode.
    /// </value>
    public ICommand TestMode
    {
      get
      {
        return this.testMode ?? (this.testMode = new MelmevoCommand(this.ExecuteTestMode, CanExecuteTestMode));
      }

      set
      {
        this.testMode = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is busy.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is busy; otherwise, <c>false</c>.
    /// </value>
    public bool IsBusy
    {
      get
      {
        return this.isBusy;
      }

      set
      {
        this.isBusy = value;
        this.RaisePropertyChangedOnUi("IsBusy", true);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is in test mode.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is in test mode; otherwise, <c>false</c>.
    /// </value>
    public bool IsInTestMode
    {
      get
      {
        return this.isInTestMode;
      }

      set
      {
        this.isInTestMode = value;
        this.RaisePropertyChangedOnUi("IsInTestMode", true);
      }
    }

    private static bool SupportsExternalModules { get; set; } = false;

    /// <summary>
    /// Checks if the test mode can execute.
    /// </summary>
    /// <param name="param">Command param object.</param>
    /// <returns>If the command can execute.</returns>
    public bool CanExecuteTestMode(object param)
    {
      return !this.IsBusy && !this.vbox.IsBusy;
    }

    /// <summary>
    /// Enters the test mode.
    /// </summary>
    /// <param name="port">The COM port.</param>
    /// <param name="enableDebug">if set to <c>true</c> [debug mode is enable].</param>
    /// <param name="vbox">The VBox.</param>
    /// <param name="startStopGpsEngineRequired">If the GPS engine needs to be started/stopped</param>
    /// <param name="speedInKnots">The units.</param>
    /// <returns>If the port after the test mode.</returns>
    public static bool EnterTestMode(ComPort port, bool enableDebug, MelmevoGpsModule vbox, bool startStopGpsEngineRequired, bool speedInKnots = true)
    {
      var result = true;
      if (enableDebug)
      {
        result = result && port.SetDebugMode(enableDebug) && SetFrequencyOutputDebugVelocity(port, 0, speedInKnots);
        if (startStopGpsEngineRequired)
        {
          StartVBoxComms(vbox);
        }
      }
      else
      {
        result = SetFrequencyOutputDebugVelocity(port, 0, speedInKnots) && port.SetDebugMode(enableDebug);
        if (startStopGpsEngineRequired)
        {
          StopVBoxComms(vbox);
        }
      }

      return result;
    }

    /// <summary>
    /// Sets the frequency output debug velocity.
    /// </summary>
    /// <param name="port">The port.</param>
    /// <param name="value">The value.</param>
    /// <param name="speedInKnots">The units.</param>
    /// <returns>If the port can be set.</returns>
    public static bool SetFrequencyOutputDebugVelocity(ComPort port, double value, bool speedInKnots = true)
    {
      if (!speedInKnots)
      {
        return port.SetDebugVelocity((ushort)((value * 100) + 0.5));
      }
      else
      {
        return port.SetDebugVelocity((ushort)((SpeedUserUnitsToKnots(value, FormatOptions.Instance.Speed.Units) * 100) + 0.5));
      }
    }

    /// <summary>
    /// Values the in default units.
    /// </summary>
    /// <param name="api">The VBox.</param>
    /// <param name="value">The display value.</param>
    /// <param name="channel">The channel.</param>
    /// <returns>
    /// The value in the default units.
    /// </returns>
    public static float ValueInDefaultUnits(IVBoxApi api, double value, AvailableChannel channel)
    {
      if (channel != null && channel.Channel != null)
      {
        if (channel.Channel is StandardChannel)
        {
          var standardChan = (channel.Channel as StandardChannel).Channel;
          if (standardChan == (VBoxChannel)(1UL << (int)vehChan.Distance1) || standardChan == (VBoxChannel)(1UL << (int)vehChan.BrakingDistance))
          {
            value = GpsUnitsConverter.DistanceUserUnitsToMetres(value, FormatOptions.Instance.Distance.Units);
          }
          else if (standardChan == VBoxChannel.LongAccelerationG || standardChan == VBoxChannel.LatAccelerationG)
          {
            value = GpsUnitsConverter.AccelerationUserUnitsToG(value, FormatOptions.Instance.Acceleration.Units);
          }
        }
        else
        {
          if (api != null)
          {
            ChannelInfo_t channel_t = AvailableChannel.GetChannel_tFromAvailableChannel(channel);
            if (channel_t.ModuleId == MelmevoDataFile.VbbFile.RecordId.vehModule)
            {
              switch (channel_t.Index)
              {
                case ((byte)vehChan.Speed):
                  value = GpsUnitsConverter.SpeedUserUnitsToKmh(value, FormatOptions.Instance.Speed.Units);
                  break;
                case ((byte)vehChan.Acceleration1):
                case ((byte)vehChan.Acceleration2):
                  value = GpsUnitsConverter.AccelerationUserUnitsToG(value, FormatOptions.Instance.Acceleration.Units);
                  break;
                case ((byte)vehChan.Distance1):
                case ((byte)vehChan.BrakingDistance):
                  value = GpsUnitsConverter.DistanceUserUnitsToMetres(value, FormatOptions.Instance.Distance.Units);
                  break;
              }
            }
          }
        }
      }

      return (float)value;
    }

    /// <summary>
    /// Values the in user units.
    /// </summary>
    /// <param name="api">The VBox.</param>
    /// <param name="value">The value.</param>
    /// <param name="channel">The channel.</param>
    /// <returns>
    /// The value in the user units.
    /// </returns>
    public static float ValueInUserUnits(IVBoxApi api, double value, AvailableChannel channel)
    {
      if (channel != null && channel.Channel != null)
      {
        if (channel.Channel is StandardChannel)
        {
          var standardChan = (channel.Channel as StandardChannel).Channel;
          if (standardChan == VBoxChannel.Speed)
          {
            value = GpsUnitsConverter.SpeedKmhToUserUnits(value, FormatOptions.Instance.Speed.Units);
          }
          else if (standardChan == VBoxChannel.LongAccelerationG || standardChan == VBoxChannel.LatAccelerationG)
          {
            value = GpsUnitsConverter.AccelerationGToUserUnits(value, FormatOptions.Instance.Acceleration.Units);
          }
          else if (standardChan == (VBoxChannel)(1UL << (int)vehChan.Distance1) || standardChan == (VBoxChannel)(1UL << (int)vehChan.BrakingDistance))
          {
            value = GpsUnitsConverter.DistanceMetresToUserUnits(value, FormatOptions.Instance.Distance.Units);
          }
        }
        else
        {
          if (api != null)
          {
            ChannelInfo_t channel_t = AvailableChannel.GetChannel_tFromAvailableChannel(channel);
            if (channel_t.ModuleId == MelmevoDataFile.VbbFile.RecordId.vehModule)
            {
              switch (channel_t.Index)
              {
                case ((byte)vehChan.Speed):
                  value = GpsUnitsConverter.SpeedKmhToUserUnits(value, FormatOptions.Instance.Speed.Units);
                  break;
                case ((byte)vehChan.Acceleration1):
                case ((byte)vehChan.Acceleration2):
                  value = GpsUnitsConverter.AccelerationGToUserUnits(value, FormatOptions.Instance.Acceleration.Units);
                  break;
                case ((byte)vehChan.Distance1):
                case ((byte)vehChan.BrakingDistance):
                  value = GpsUnitsConverter.DistanceMetresToUserUnits(value, FormatOptions.Instance.Distance.Units);
                  break;
              }
            }
          }
        }
      }

      return (float)value;
    }

    /// <summary>
    /// Updates the frequency setup to device.
    /// </summary>
    /// <param name="analogueSetup">The analogue setup.</param>
    /// <returns>The new settings.</returns>
    public OutputConfigureFrequencyDefinition UpdateAnalogueSetup(OutputConfigureFrequencyDefinition analogueSetup)
    {
      analogueSetup.NewFrequencyMaxSpeed = (ushort)System.Math.Round(SpeedUserUnitsToKnots(this.AnalogueSettings[0].FiveVolts, FormatOptions.Instance.Speed.Units) * 100);
      return analogueSetup;
    }

    /// <summary>
    /// Updates the VBox i analogue setup to device.
    /// </summary>
    /// <param name="canConfiguration">The can configuration.</param>
    /// <param name="analogueSetup">The analogue setup.</param>
    /// <returns>
    /// The new settings.
    /// </returns>
    public VBox3AnalogueOutputDefinition[] UpdateAnalogueSetup(CanModuleConfigurationDefinition[] canConfiguration, VBox3AnalogueOutputDefinition[] analogueSetup)
    {
      float value1 = 0;
      float value2 = 0;
      for (var i = 0; i < this.AnalogueSettings.Length; i++)
      {
        if (i < analogueSetup.Length)
        {
          analogueSetup[i].ChannelNumber = this.GetChannelNumber(this.vbox as IVBoxApi, canConfiguration, this.AnalogueSettings[i].Channel);

          value1 = ValueInDefaultUnits(this.vbox as IVBoxApi, this.AnalogueSettings[i].FiveVolts, this.AnalogueSettings[i].Channel);
          value2 = ValueInDefaultUnits(this.vbox as IVBoxApi, this.AnalogueSettings[i].ZeroVolts, this.AnalogueSettings[i].Channel);
          if (analogueSetup[i].ChannelNumber == 4 && SpeedInKnots)
          {
            value1 *= (float)SpeedConstants.KilometresPerHourToKnots;
            value2 *= (float)SpeedConstants.KilometresPerHourToKnots;
          }

          analogueSetup[i].Scale = value1 - value2 == 0 ? 5000000.0f : 5.0f / (value1 - value2);
          analogueSetup[i].Offset = -value2 * analogueSetup[i].Scale;
        }
      }

      return analogueSetup;
    }

    /// <summary>
    /// Updates the frequency setup to device.
    /// </summary>
    /// <param name="frequencySetup">The frequency setup.</param>
    /// <returns>The new settings.</returns>
    public OutputConfigureFrequencyDefinition UpdateFrequencySetup(OutputConfigureFrequencyDefinition frequencySetup)
    {
      frequencySetup.NewFrequencyConstant1 = this.FrequencySettings[0].Constant1;
      frequencySetup.NewFrequencyConstant2 = this.FrequencySettings[0].Constant2;
      ushort speed = this.SpeedInKnots ?
        (ushort)(this.FrequencySettings[0].MinimumValue * SpeedConstants.KilometresPerHourToKnots * 100) :
        (ushort)(this.FrequencySettings[0].MinimumValue * 100);
      frequencySetup.NewFrequencyMinSpeed = speed < 15 ? (ushort)15 : speed;
      frequencySetup.NewFrequencyMaxSpeed = this.SpeedInKnots ?
        (ushort)((this.FrequencySettings[0].MaximumSpeedKilometresPerHour * SpeedConstants.KilometresPerHourToKnots * 100) + 0.5) :
        (ushort)((this.FrequencySettings[0].MaximumSpeedKilometresPerHour * 100) + 0.5);
      return frequencySetup;
    }

    /// <summary>
    /// Updates the level settings setup to device.
    /// </summary>
    /// <param name="canConfiguration">The can configuration.</param>
    /// <param name="levelSettings">The level settings setup.</param>
    /// <returns>
    /// The new settings.
    /// </returns>
    public DigitalPulseOutputDefinition UpdateLevelSettingsSetup(CanModuleConfigurationDefinition[] canConfiguration, DigitalPulseOutputDefinition levelSettings)
    {
      if (vbox.IsVBox3iV3() || vbox.IsVBox3iAdas(firmware: Vb3iFirmware.V3))
      {
        levelSettings.Hysteresis = this.LevelSettings[0].Hysteresis;
      }
      else
      {
        levelSettings.Hysteresis = this.LevelSettings[0].Hysteresis == 0 ? 0.000000000001 : this.LevelSettings[0].Hysteresis;
      }

      levelSettings.TriggerValue = this.LevelSettings[0].TriggerValue;
      levelSettings.ChannelNumber = this.GetChannelNumber(this.vbox as IVBoxApi, canConfiguration, this.LevelSettings[0].Channel);

      if (levelSettings.ChannelNumber == 4)
      {
        if (this.SpeedInKnots)
        {
          var multiplier = GetKnotsMultiplier();
          levelSettings.Hysteresis = levelSettings.Hysteresis * multiplier;
          levelSettings.TriggerValue = levelSettings.TriggerValue * multiplier;
        }
      }
      else if (levelSettings.ChannelNumber == 6)
      {
        var multiplier = GetMetresMultiplier();
        levelSettings.Hysteresis = levelSettings.Hysteresis * multiplier;
        levelSettings.TriggerValue = levelSettings.TriggerValue * multiplier;
      }

      levelSettings.StatusFlags = (byte)((int)this.LevelSettings[0].Condition << 1);
      if (levelSettings.ChannelNumber != 255)
      {
        levelSettings.StatusFlags |= 0x01;
      }

      this.CheckForLevelSettingsChannelUsage();
      return levelSettings;
    }

    /// <summary>
    /// Gets the units for a channel.
    /// </summary>
    /// <param name="channel">The channels to get the units from.</param>
    /// <returns>The units</returns>
    public static string GetChannelUnits(AvailableChannel channel)
    {
      string units = string.Empty;

      switch (channel?.Channel)
      {
        case null:
          units = FormatOptions.Instance.Speed.Units.LocalisedString();
          break;
        case StandardChannel standardChannel:
          switch (standardChannel.Channel)
          {
            case VBoxChannel.Speed:
              units = FormatOptions.Instance.Speed.Units.LocalisedString();
              break;
            case VBoxChannel.Heading:
              units = BaseModulesResources.Degrees;
              break;
            case (VBoxChannel)(1UL << (int)vehChan.Distance1):
              units = FormatOptions.Instance.Distance.Units.LocalisedString();
              break;
            case VBoxChannel.LongAccelerationG:
            case VBoxChannel.LatAccelerationG:
              units = FormatOptions.Instance.Acceleration.Units.LocalisedString();
              break;
            case VBoxChannel.VerticalVelocity:
              units = SpeedUnit.MetresPerSecond.LocalisedString();
              break;
            default:
              break;
          }

          break;
        default:
          switch (channel.Channel)
          {
            case ExternalOutputChannel.Speed:
              units = FormatOptions.Instance.Speed.Units.LocalisedString();
              break;
            case ExternalOutputChannel.GpsLateralAcceleration:
            case ExternalOutputChannel.GpsLongitudinalAcceleration:
              units = FormatOptions.Instance.Acceleration.Units.LocalisedString();
              break;
            case ExternalOutputChannel.Slip:
            case ExternalOutputChannel.Pitch:
            case ExternalOutputChannel.Roll:
              units = BaseModulesResources.Degrees;
              break;
            default:
              break;
          }

          if (channel.Channel is CanModuleChannel canChann)
          {
            units = canChann.Units;
          }
          else if (channel.Channel is string name)
          {
            if (string.Equals(name, BaseModulesResources.Distance) || string.Equals(name, BaseModulesResources.BrakeDistance))
            {
              units = FormatOptions.Instance.Distance.Units.LocalisedString();
            }
          }

          break;
      }

      return units;
    }

    internal static double GetKnotsMultiplier()
    {
      double multiplier = 1;
      switch (FormatOptions.Instance.Speed.Units)
      {
        case SpeedUnit.FeetPerSecond:
          multiplier = SpeedConstants.KilometresPerHourToKnots / SpeedConstants.KilometresPerHourToFeetPerSecond;
          break;
        case SpeedUnit.KilometresPerHour:
          multiplier = SpeedConstants.KilometresPerHourToKnots;
          break;
        case SpeedUnit.MetresPerSecond:
          multiplier = SpeedConstants.KilometresPerHourToKnots / SpeedConstants.KilometresPerHourToMetresPerSecond;
          break;
        case SpeedUnit.MilesPerHour:
          multiplier = SpeedConstants.KilometresPerHourToKnots / SpeedConstants.KilometresPerHourToMilesPerHour;
          break;
        default:
          break;
      }

      return multiplier;
    }

    internal static double GetMetresMultiplier()
    {
      double multiplier = 1;
      switch (FormatOptions.Instance.Distance.Units)
      {
        case DistanceUnit.Feet:
          multiplier = DistanceConstants.MetresToFeet;
          break;
        case DistanceUnit.Kilometres:
          multiplier = 0.001;
          break;
        case DistanceUnit.Miles:
          multiplier = DistanceConstants.MetresToMiles;
          break;
        case DistanceUnit.NauticalMiles:
          multiplier = DistanceConstants.MetresToNauticalMiles;
          break;
        default:
          break;
      }

      return 1 / multiplier;
    }

    internal static AvailableChannel SetChannel(ObservableCollection<AvailableChannel> availableChannels, byte channelIndex, ref float value1, ref float value2)
    {
      AvailableChannel channel = MelmevoModule.GetAvailableChannel(availableChannels, channelIndex);
      double multiplier = 1;
      if (channel.Index == (byte)vehChan.Speed)
      {
        multiplier = GetKnotsMultiplier();
      }

      if (channel.Index == (byte)vehChan.Distance1)
      {
        multiplier = GetMetresMultiplier();
      }

      value1 = value1 / (float)multiplier;
      value2 = value2 / (float)multiplier;
      return channel;
    }

    internal static AvailableChannel SetChannel(ObservableCollection<AvailableChannel> availableChannels, byte channelIndex, ref double value1, ref double value2)
    {
      AvailableChannel channel = MelmevoModule.GetAvailableChannel(availableChannels, channelIndex);
      double multiplier = 1;
      if (channel.Index == (byte)vehChan.Speed)
      {
        multiplier = GetKnotsMultiplier();
      }

      if (channel.Index == (byte)vehChan.Distance1)
      {
        multiplier = GetMetresMultiplier();
      }

      value1 = value1 / multiplier;
      value2 = value2 / multiplier;
      return channel;
    }

    internal void Create()
    {
    }

    private static AvailableChannel _SetChannel(ObservableCollection<AvailableChannel> availableChannels, byte channelIndex)
    {
      AvailableChannel channel = null;
      foreach (var chann in availableChannels)
      {
        if (chann.Index == channelIndex)
        {
          channel = chann;
          break;
        }
      }

      if (channel == null)
      {
        channel = availableChannels[0];
      }

      return channel;
    }

    private static double SpeedUserUnitsToKnots(double value, SpeedUnit units)
    {
      return GpsUnitsConverter.SpeedUserUnitsToKmh(value, units) * SpeedConstants.KilometresPerHourToKnots;
    }

    private static void StartVBoxComms(MelmevoGpsModule vbox)
    {
      bool ok = false;
      int messageCount = 0;
      string data;
      while (!ok && (messageCount < 2))
      {
        data = vbox.Gps.SendGPSMessage(vbox.Port, "%GO%em,,jps{/NP}:0.05", vbox.UnitType, vbox.FirmwareRevision, vbox.Gps.EngineType, true);
        string dataItem = "\x62\x05\x01";
        ok = data.Contains(",ACK") || data.Contains("GO") || data.Contains(dataItem);
        messageCount++;
      }
    }

    /// <summary>
    /// Stop the VBox communications
    /// </summary>
    /// <param name="vbox">The VBox.</param>
    private static void StopVBoxComms(MelmevoGpsModule vbox)
    {
      bool ok = false;
      {
        int messageCount = 0;
        while (!ok && (messageCount < 2))
        {
          string data = vbox.Gps.SendGPSMessage(vbox.Port, "%STOP!%dm", vbox.UnitType, vbox.FirmwareRevision, vbox.Gps.EngineType, true);
          ok = data.Contains(",ACK") || data.Contains("STOP!");
          messageCount++;
        }
      }

      vbox.Port.ReScanCan_StandardProtocol();
    }

    /// <summary>
    /// Writes the new settings to the device.
    /// </summary>
    private void WriteNewSettings()
    {
      if (this.applyChangesCallBack.Invoke())
      {
        if (this.FrequencySettings != null)
        {
          foreach (var setting in this.FrequencySettings)
          {
            setting.ResetOnSave();
          }
        }

        if (this.AnalogueSettings != null)
        {
          foreach (var setting in this.AnalogueSettings)
          {
            setting.ResetOnSave();
          }
        }

        if (this.LevelSettings != null)
        {
          foreach (var setting in this.LevelSettings)
          {
            setting.ResetOnSave();
          }
        }
      }
    }

    /// <summary>
    /// Determines whether this instance [can execute apply changes] the specified parameter.
    /// </summary>
    /// <param name="param">The parameter.</param>
    /// <returns>
    ///   <c>true</c> if this instance [can execute apply changes] the specified parameter; otherwise, <c>false</c>.
    /// </returns>
    private bool CanExecuteApplyChanges(object param)
    {
      return this.IsModified && !this.vbox.IsBusy && !this.IsBusy && this.vbox.Port.IsOpen;
    }

    /// <summary>
    /// Determines whether this instance [can set test value] the specified parameter.
    /// </summary>
    /// <param name="param">The parameter.</param>
    /// <returns>
    ///   <c>true</c> if this instance [can set test value] the specified parameter; otherwise, <c>false</c>.
    /// </returns>
    private bool CanExecuteSetTestValue(object param)
    {
      return !this.IsBusy && this.IsInTestMode && !this.vbox.IsBusy && this.vbox.Port.IsOpen;
    }

    private void CheckForAnalogueSettingsChannelUsage()
    {
      foreach (var analogueSetting in this.AnalogueSettings)
      {
        if (analogueSetting.Channel.Channel is CanModuleChannel)
        {
          ((CanModuleChannel)analogueSetting.Channel.Channel).IsBeingUsedByOutputConfigure = true;
        }

        if (analogueSetting.OldChannel != null
          && analogueSetting.OldChannel.Channel is CanModuleChannel
          && analogueSetting.Channel != analogueSetting.OldChannel)
        {
          ((CanModuleChannel)analogueSetting.OldChannel.Channel).IsBeingUsedByOutputConfigure = false;
        }
      }
    }

    private void CheckForLevelSettingsChannelUsage()
    {
      foreach (var levelSetting in this.LevelSettings)
      {
        if (levelSetting.Channel.Channel is CanModuleChannel)
        {
          ((CanModuleChannel)levelSetting.Channel.Channel).IsBeingUsedByOutputConfigure = true;
        }

        if (levelSetting.OldChannel != null
          && levelSetting.OldChannel.Channel is CanModuleChannel
          && levelSetting.Channel != levelSetting.OldChannel)
        {
          ((CanModuleChannel)levelSetting.OldChannel.Channel).IsBeingUsedByOutputConfigure = false;
        }
      }
    }

    /// <summary>
    /// Executes the apply changes command.
    /// </summary>
    /// <param name="param">The parameter.</param>
    private void ExecuteApplyChanges(object param)
    {
      this.vbox.IsBusy = true;
      this.vbox.Port.SetQuiet_StandardProtocol(true, false, true);
      this.WriteNewSettings();
      this.vbox.Port.SetQuiet_StandardProtocol(false, false, true);
      this.vbox.IsBusy = false;
    }

    /// <summary>
    /// Executes the set test value command.
    /// </summary>
    /// <param name="param">The parameter.</param>
    private void ExecuteSetTestValue(object param)
    {
      if (this.IsInTestMode && !this.vbox.IsBusy && !this.IsBusy)
      {
        Task.Factory.StartNew(() =>
        {
          this.oldTestValue = this.TestValue;
          this.IsBusy = true;
          ((IOutputConfigure)this.vbox).SetTestValue(this.oldTestValue);
          this.IsBusy = false;
          if (this.oldTestValue != this.TestValue)
          {
            this.ExecuteSetTestValue(null);
          }
        });
      }
    }

    /// <summary>
    /// Executes the test mode command.
    /// </summary>
    /// <param name="param">The parameter.</param>
    private void ExecuteTestMode(object param)
    {
      Task.Factory.StartNew(() =>
      {
        var tryParse = false;
        var isInTestMode = false;
        if (param is string)
        {
          tryParse = bool.TryParse((string)param, out isInTestMode);
        }
        else if (param is bool)
        {
          isInTestMode = (bool)param;
          tryParse = true;
        }

        if (tryParse)
        {
          this.vbox.IsBusy = true;

          bool engine = this.vbox.Port.IsReceivingComms;
          if (engine)
          {
            this.vbox.Port.SetQuiet_StandardProtocol(true, false, true);
          }

          this.IsInTestMode = isInTestMode;
          ((IOutputConfigure)this.vbox).StartStopTestMode(this.IsInTestMode, true);
          this.vbox.IsBusy = false;
          if (this.TestValue != 0)
          {
            if (this.IsInTestMode)
            {
              this.ExecuteSetTestValue(null);
            }
            else
            {
              this.TestValue = 0;
            }
          }

          if (engine)
          {
            this.vbox.Port.SetQuiet_StandardProtocol(false, false, true);
          }
        }
      });
    }

    private byte GetChannelNumber(IVBoxApi api, CanModuleConfigurationDefinition[] canConfiguration, AvailableChannel channel)
    {
      byte channelNumber = 255;
      if (api == null)
      {
        channelNumber = MelmevoModule.GetAvailableChannelIndex(canConfiguration, channel);
      }
      else
      {
        var channel_t = AvailableChannel.GetChannel_tFromAvailableChannel(channel);
        if (channel_t.ModuleId == MelmevoDataFile.VbbFile.RecordId.vehModule)
        {
          channelNumber = channel_t.Index;
        }
      }

      return channelNumber;
    }

    /// <summary>
    /// Initialises this instance.
    /// </summary>
    private void Initialise()
    {
      if (FrequencySettings != null)
      {
        foreach (var setting in FrequencySettings)
        {
          setting.PropertyChanged += (s, e) =>
          {
            this.RaisePropertyChanged("FrequencySettings");
          };
        }
      }

      if (AnalogueSettings != null)
      {
        foreach (var setting in AnalogueSettings)
        {
          setting.PropertyChanged += (s, e) =>
          {
            this.RaisePropertyChanged("AnalogueSettings");
          };
        }
      }

      if (LevelSettings != null)
      {
        foreach (var setting in LevelSettings)
        {
          setting.PropertyChanged += (s, e) =>
          {
            this.RaisePropertyChanged("LevelSettings");
          };
        }
      }
    }

    /// <summary>
    /// Initializes the specified frequency.
    /// </summary>
    /// <param name="frequency">The frequency.</param>
    /// <param name="analogue">The analogue.</param>
    /// <param name="analogueChannels">The analogue channels.</param>
    /// <param name="level">The level.</param>
    /// <param name="levelChannel">The level channel.</param>
    private void Initialise(OutputConfigureFrequencyDefinition frequency, VBox3AnalogueOutputDefinition[] analogue, AvailableChannel[] analogueChannels, DigitalPulseOutputDefinition level, AvailableChannel levelChannel)
    {
      this.FrequencySettings = new OutputConfigureFrequencySettings[1];
      this.FrequencySettings[0] = new OutputConfigureFrequencySettings(this.vbox, this.oldProcessorFrequency, frequency, this.SpeedInKnots);

      int i;
      this.AnalogueSettings = new OutputConfigureAnalogueSettings[analogue.Length];
      for (i = 0; i < analogue.Length; i++)
      {
        this.AnalogueSettings[i] = new OutputConfigureAnalogueSettings(
          this.vbox,
          (IStandardChannels)this.vbox,
          this.oldProcessorFrequency,
          analogue[i],
          this.SpeedInKnots);
        if (analogueChannels != null && analogueChannels.Length > i)
        {
          this.AnalogueSettings[i].Channel = analogueChannels[i];
          if ((this.vbox.UnitType == GpsUnitTypes.VBoxVidi) ||
              (this.vbox.UnitType == GpsUnitTypes.VBox3F_Link))
          {
            this.analogueSettings[i].PropertyChanged += (s, e) =>
            {
              this.CheckForAnalogueSettingsChannelUsage();
            };
          }

          if (analogueChannels[i].Channel is ValueTuple<VbbFile.RecordId, VBoxApiChannelBase, ushort> vehTuple)
          {
            vehTuple.Item2.OutputConfigureUsage |= i == 0 ? OutputConfigureUsage.Analog1 : OutputConfigureUsage.Analog2;
          }
        }
      }

      this.levelSettings = new OutputConfigureLevelSettings[1]
      {
          new OutputConfigureLevelSettings(this.vbox, (IStandardChannels)this.vbox, level)
      };

      for (i = 0; i < levelSettings.Length; i++)
      {
        if (levelChannel != null)
        {
          this.levelSettings[i].Channel = levelChannel;
          if (levelChannel.Channel is ValueTuple<VbbFile.RecordId, VBoxApiChannelBase, ushort> vehTuple)
          {
            vehTuple.Item2.OutputConfigureUsage |= OutputConfigureUsage.Digital1;
          }
        }

        this.levelSettings[i].PropertyChanged += (s, e) =>
        {
          this.CheckForLevelSettingsChannelUsage();
        };
      }

      this.Initialise();
    }

    /// <summary>
    /// Raises the PropertyChanged event on UI.
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    /// <param name="invalidateRequeryRequired">if if invalidate requery required</param>
    private void RaisePropertyChangedOnUi(string propertyName, bool invalidateRequeryRequired = false)
    {
      if (System.Threading.Thread.CurrentThread == System.Windows.Application.Current.Dispatcher.Thread)
      {
        this.RaisePropertyChanged(propertyName);
        if (invalidateRequeryRequired)
        {
          CommandHelper.RefreshCommands();
        }
      }
      else
      {
        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action<string, bool>(this.RaisePropertyChangedOnUi), propertyName, invalidateRequeryRequired);
      }
    }
  }
}
