/*
 * Exposes one unit's settings as editable section objects built from a single in-memory eeprom
 * image, and uploads the output configuration to the unit over its port. Each section (standard
 * channels, CAN modules, log options, CAN output, internal analogue, GPS, Kalman filter, output
 * configuration) is built lazily on first read from the current eeprom fields. Each is then
 * subscribed so that its PropertyChanged events write edits back into those same fields by ref.
 * Some sections share fields, such as LogChannels1 and TelemetryChannels1, so an edit in one
 * changes bytes another relies on. CreateModel must run before Version or any section is read,
 * since they all dereference this.model, and BeginEdit snapshots the image for CancelEdit.
 */
namespace Melmevo.VBox.Setup
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.Composition;
  using System.Linq;
  using System.Reflection;
  using System.Runtime.InteropServices;
  using System.Text;
  using Melmevo.Core;
  using Melmevo.Setup;

  [MelmevoModule(UnitType = new short[] { 5802, 6314 })]
  public partial class VBox3 : VBoxModule, IKalmanFilter, IInternalAnalogueToDigital, IExternalBattery, IGetRevisions, IRealTimeClock, IDebugMode, ICurrentUniversalLeapSeconds
  {
    // Set once at construction; when true, StandardChannels, CanModules and LogOptions return null
    // for this instance.
    private readonly bool isSpeedSensor;
    // Live eeprom image; sections take their initial values from it and their handlers write edits
    // back into its fields by ref.
    private Model model;
    // Null until the first BeginEdit; handed to CancelEdit, and ApplyOutputConfigureChanges
    // overwrites parts of it after each successful upload.
    private Model backupModel;
    // Caches for the matching properties; each stays null until first read, and the setters
    // replace it as given.
    private RealTimeClock realTimeClock;
    private KalmanFilter kalmanFilter;
    private InternalAnalogueToDigital internalAnalogueToDigital;
    
    // Reads VersionString right after the base constructor returns, so whatever the base stores
    // there decides isSpeedSensor.
    [ImportingConstructor]
    public VBox3([Import("ModuleSetup")] ModuleSetup moduleSetup)
      : base(moduleSetup, Assembly.GetExecutingAssembly())
    {
      this.isSpeedSensor = this.VersionString.Contains("VB3SS");
    }
    
    public override Version Version
    {
      get 
      {
        // Parsed from the version string held in the eeprom image, so it follows any model
        // replacement and throws before a model exists.
        return GetVersion(this.model.eeprom.EepromVersionString);
      }
    }   

    public Int32? CurrentUniversalLeapSecond
    {
        get 
        {
            // CompareTo returns -1 only for older versions: 2.12.4 yields null, while 2.12.5 or
            // 3.0 read the Dtls field.
            if (this.Version.CompareTo(new Version(2, 12, 5)) == -1)
            {
                return null;
            }

            return model.eeprom.Dtls;
        }
        
        set 
        {
            // A null assignment is ignored rather than clearing the field, and no version check is
            // made here; values outside -128 to 127 do not fit the signed byte.
            if (value.HasValue)
            {
                this.model.eeprom.Dtls = (SByte)value;
                this.RaisePropertyChanged(() => this.CurrentUniversalLeapSecond);
            }
        }
    }

    public override StandardVBoxChannels StandardChannels
    {
      get
      {
        if (this.isSpeedSensor)
        {
          return null;
        }

        // Built once and cached; reading KalmanFilter below also creates that section as a side
        // effect if it does not exist yet.
        if (this.standardChannels == null)
        {
          this.standardChannels = new StandardVBoxChannels(
            this.UnitType, 
            this.Port, 
            this.CalculateLogUsage, 
            this.CalculateSerialUsage,
            ref this.model.eeprom.LogChannels1,
            66,
            this.model.eeprom.TelemetryChannels1,
            this.KalmanFilter, 
            new [] 
            { 
              new StandardChannel(
                Properties.VBox3Resources.SpeedQuality,
                24,
                IsConfigurable.No,
                IsConfigurable.No,
                this.model.eeprom.LogChannels1,
                this.model.eeprom.TelemetryChannels1,
                true,
                true), 
              new StandardChannel(
                Properties.BaseModulesResources.CompactFlashBuffer, 
                26,
                IsConfigurable.No,
                IsConfigurable.No, 
                this.model.eeprom.LogChannels1,
                this.model.eeprom.TelemetryChannels1,
                true,
                true),
            });
          // Every channel writes its selection back into LogChannels1 and TelemetryChannels1, the
          // same fields InternalAnalogueToDigital updates, so both sections edit shared state.
          foreach (var channel in this.standardChannels.Channels)
          {
              channel.PropertyChanged += (s, e) =>
              {
                  StandardChannel.PropertyHasChanged(s, e, this.standardChannels, ref this.model.eeprom.LogChannels1, ref this.model.eeprom.TelemetryChannels1);
              };
          }
        }

        return this.standardChannels;
      }

      set
      {
          // A replacement instance is stored as given; no write-back handlers are attached to it
          // here.
          this.standardChannels = value;
          this.RaisePropertyChanged((() => this.StandardChannels));
      }
    }

    public override MelmevoCanModules CanModules
    {
      get
      {
        if (this.isSpeedSensor)
        {
          return null;
        }

        if (this.canModules == null)
        {
          // Creation goes through the overridable CreateCanModules, which also wires every
          // write-back handler.
          this.canModules = this.CreateCanModules();
        }

        return this.canModules;
      }

      set
      {
          this.canModules = value;
          this.RaisePropertyChanged((() => this.CanModules));
      }
    }

     // Builds the CAN module section from the module table, configuration and telemetry fields,
     // with the module count derived from the table, then wires change handlers at section, module
     // and channel level.
     public override MelmevoCanModules CreateCanModules()
    {
      var result = new MelmevoCanModules(
          this,
          this.CheckLogEnabledStatus,
          this.CalculateSerialUsage,
          this.model.eeprom.CanModules,
          this.model.eeprom.CanModuleConfiguration,
          this.model.eeprom.TelemetryChannels2a,
          GetModuleCount(this.model.eeprom.CanModules),
          this.KalmanFilter,
          this.IsCanLoggingEnabled);

      // All three levels call the same PropertyHasChanged, which receives this.CanModules resolved
      // when the event fires, that is the cached section, and writes the configuration plus both
      // log and telemetry groups back by ref.
      result.PropertyChanged += (s, e) =>
        {
          result.PropertyHasChanged(e.PropertyName, this.CanModules, ref this.model.eeprom.CanModuleConfiguration, ref this.model.eeprom.LogChannels2a, ref this.model.eeprom.TelemetryChannels2a, ref this.model.eeprom.LogChannels2b, ref this.model.eeprom.TelemetryChannels2b);
        };

      for (int i = 0; i < result.Modules.Count; i++)
      {
        // Entries that are not CanModule get no handlers from this method.
        if (result.Modules[i] is CanModule)
        {
          var canModule = (CanModule)result.Modules[i];
          canModule.PropertyChanged += (s, e) =>
            {
              result.PropertyHasChanged(e.PropertyName, this.CanModules, ref this.model.eeprom.CanModuleConfiguration, ref this.model.eeprom.LogChannels2a, ref this.model.eeprom.TelemetryChannels2a, ref this.model.eeprom.LogChannels2b, ref this.model.eeprom.TelemetryChannels2b);
            };
          for (int k = 0; k < canModule.Channels.Count; k++)
          {
            var channel = canModule.Channels[k];
            channel.PropertyChanged += (s, e) =>
            {
              result.PropertyHasChanged(e.PropertyName, this.CanModules, ref this.model.eeprom.CanModuleConfiguration, ref this.model.eeprom.LogChannels2a, ref this.model.eeprom.TelemetryChannels2a, ref this.model.eeprom.LogChannels2b, ref this.model.eeprom.TelemetryChannels2b);
            };
          }
        }
      }

      return result;
    }

    public override LogOptions LogOptions
    {
      get
      {
        if (this.isSpeedSensor)
        {
          return null;
        }

        if (this.logOptions == null)
        {
          LogRate newLogRate = LogRate.OneSecond;
          double existingUpdateRate = 0;
          // GpsSpeed holds the rate as ASCII text; the parsed value times 10000 must be a defined
          // LogRate value, e.g. text 0.1 gives 1000 and is used only if LogRate defines 1000,
          // otherwise OneSecond is kept.
          if (double.TryParse(new ASCIIEncoding().GetString(this.model.eeprom.GpsSpeed), out existingUpdateRate) && Enum.IsDefined(typeof(LogRate), (int)(existingUpdateRate * 10000)))
          {
            newLogRate = (LogRate)(existingUpdateRate * 10000);
          }
          
          byte serialUpdateRate = this.model.eeprom.SerialUpdateRate;
          // The lowest bit is masked off before the lookup, so 0x0B and 0x0A map to the same rate;
          // values SerialOutputRate does not define fall back to VBox100Hz.
          serialUpdateRate = (byte)(serialUpdateRate & 0xFE);
          SerialOutputRate serialRate = !Enum.IsDefined(typeof(SerialOutputRate), (int)serialUpdateRate) ?
            SerialOutputRate.VBox100Hz : (SerialOutputRate)serialUpdateRate;
          this.logOptions = new LogOptions(
            this.UnitType,
            LogRate.HundredthOfASecond,
            newLogRate,
            serialRate,
            this.model.eeprom.KeepLoggingTime,
            this.model.eeprom.GpsMinimumSpeed,
            this.GetAdvancedLoggingSettings(),
            this,
            this.CheckLogEnabledStatus,
            this.CalculateSerialUsage);
          // Option changes write GpsSpeed, SerialUpdateRate and KeepLoggingTime back;
          // GpsMinimumSpeed is read at creation but is not among the fields passed back here.
          this.logOptions.PropertyChanged += (s, e) =>
          {
            this.logOptions.PropertyHasChanged(this.AvailableChannels, ref this.model.eeprom.GpsSpeed, ref this.model.eeprom.SerialUpdateRate, ref this.model.eeprom.KeepLoggingTime, e);
          };
          // Each advanced logging channel writes only AdvancedLoggingFilter, and the sender is
          // cast to AdvancedLoggingChannel.
          foreach (var channel in this.logOptions.AdvancedLogOptions)
          {
            channel.PropertyChanged += (s, e) =>
              {
                this.logOptions.LogOptionPropertyHasChanged((AdvancedLoggingChannel)s, ref this.model.eeprom.AdvancedLoggingFilter);
              };
          }
        }

        return this.logOptions;
      }
      set
      {
        // Assigning the instance already held raises no notification.
        if (!ReferenceEquals(this.logOptions, value))
        {
          this.logOptions = value;
          this.RaisePropertyChanged(() => this.LogOptions);
        }
      }
    }

    public override VBoxCan VBoxCan
    {
      get
      {
        if (this.vBoxCan == null)
        {
          // A CanBusConfig byte that the enum does not define is shown as Off instead of failing.
          CanBusConfiguration canBusConfiguration = Enum.IsDefined(typeof(CanBusConfiguration), this.model.eeprom.CanBusConfig) ?
            (CanBusConfiguration)this.model.eeprom.CanBusConfig : CanBusConfiguration.Off;

          // The first extra output uses identifier 6 with bit 0x20 of ClosedCanBus, the bit after
          // the five masks passed below for identifiers 1 to 5.
          var channels = new List<StandardCanOutputChannel>
          {
            new StandardCanOutputChannel(
              this.UnitType,
              this.Version,
              774,
              this.model.eeprom.CanOutputIdentifier6,
              (this.model.eeprom.ClosedCanBus & 0x20) == 0x20,
              this.IsVBoxCanEnabled,
              CanBusType.GeneralPurposeCanBus,
              new[] { Properties.VBox3Resources.SpeedQuality, })
          };

          // CompareTo is not -1 for 2.16.0 and newer, so only those versions get the identifier G
          // output, enabled by bit 0x40 of the A-to-H enable byte.
          if (this.Version.CompareTo(new Version(2, 16, 0)) != -1)
          {
            channels.Add(
              new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                802,
                this.model.eeprom.CanOutputIdentifierG,
                (this.model.eeprom.CanOutputIdentifierAToIdentifierHEnable & 0x40) == 0x40,
                this.IsVBoxCanEnabled,
                CanBusType.GeneralPurposeCanBus,
                new[] { Properties.VBox3Resources.TriggerEventTime, }));
          }

          this.vBoxCan = new VBoxCan(
            this,
            this.CheckLogEnabledStatus,
            this.IsVBoxCanEnabled,
            CanChipType.CAN,
            16,
            this.model.eeprom.CanBtr0,
            this.model.eeprom.CanBtr1,
            NumberOfSamples.SingleSample,
            canBusConfiguration,
            this.model.eeprom.CanOutputIdentifier1,
            (this.model.eeprom.ClosedCanBus & 0x01) == 0x01,
            this.model.eeprom.CanOutputIdentifier2,
            (this.model.eeprom.ClosedCanBus & 0x02) == 0x02,
            this.model.eeprom.CanOutputIdentifier3,
            (this.model.eeprom.ClosedCanBus & 0x04) == 0x04,
            this.model.eeprom.CanOutputIdentifier4,
            (this.model.eeprom.ClosedCanBus & 0x08) == 0x08,
            this.model.eeprom.CanOutputIdentifier5,
            (this.model.eeprom.ClosedCanBus & 0x10) == 0x10,
            channels.ToArray());

          // The last argument is the bit position in the enable byte: indices 0 to 5 pair with
          // masks 0x01 to 0x20 of ClosedCanBus, so Output[n] must stay paired with the identifier
          // and bit read for it above.
          this.vBoxCan.Output[0].PropertyChanged += (s, e) =>
          {
            StandardCanOutputChannel.PropertyHasChanged(s, e, ref this.model.eeprom.CanOutputIdentifier1, ref this.model.eeprom.ClosedCanBus, 0);
          };

          this.vBoxCan.Output[1].PropertyChanged += (s, e) =>
          {
            StandardCanOutputChannel.PropertyHasChanged(s, e, ref this.model.eeprom.CanOutputIdentifier2, ref this.model.eeprom.ClosedCanBus, 1);
          };

          this.vBoxCan.Output[2].PropertyChanged += (s, e) =>
          {
            StandardCanOutputChannel.PropertyHasChanged(s, e, ref this.model.eeprom.CanOutputIdentifier3, ref this.model.eeprom.ClosedCanBus, 2);
          };

          this.vBoxCan.Output[3].PropertyChanged += (s, e) =>
          {
            StandardCanOutputChannel.PropertyHasChanged(s, e, ref this.model.eeprom.CanOutputIdentifier4, ref this.model.eeprom.ClosedCanBus, 3);
          };

          this.vBoxCan.Output[4].PropertyChanged += (s, e) =>
          {
            StandardCanOutputChannel.PropertyHasChanged(s, e, ref this.model.eeprom.CanOutputIdentifier5, ref this.model.eeprom.ClosedCanBus, 4);
          };

          this.vBoxCan.Output[5].PropertyChanged += (s, e) =>
          {
            StandardCanOutputChannel.PropertyHasChanged(s, e, ref this.model.eeprom.CanOutputIdentifier6, ref this.model.eeprom.ClosedCanBus, 5);
          };

          // Uses the same version test that added the identifier G channel, and its index 6
          // matches mask 0x40 in the A-to-H enable byte rather than ClosedCanBus.
          if (this.Version.CompareTo(new Version(2, 16, 0)) != -1)
          {
            this.vBoxCan.Output[6].PropertyChanged += (s, e) =>
            {
              StandardCanOutputChannel.PropertyHasChanged(s, e, ref this.model.eeprom.CanOutputIdentifierG, ref this.model.eeprom.CanOutputIdentifierAToIdentifierHEnable, 6);
            };
          }

          // Bus-level changes write CanBtr0, CanBtr1 and CanBusConfig back by ref.
          this.vBoxCan.PropertyChanged += (s, e) =>
          {
            this.vBoxCan.PropertyHasChanged(ref this.model.eeprom.CanBtr0, ref this.model.eeprom.CanBtr1, ref this.model.eeprom.CanBusConfig, e);
          };
        }

        return this.vBoxCan;
      }

      set
      {
          this.vBoxCan = value;
          this.RaisePropertyChanged(() => this.VBoxCan);
      }
    }

    public RealTimeClock RealTimeClock
    {
      get
      {
        // Created on first read with no link to the eeprom image; the assignment inside the
        // expression caches it.
        return this.realTimeClock ?? (this.realTimeClock = new RealTimeClock(this, false));
      }
      set
      {
          this.realTimeClock = value;
          this.RaisePropertyChanged(() => this.RealTimeClock);
      }
    }
    
    public InternalAnalogueToDigital InternalAnalogueToDigital
    {
      get
      {
        if (this.internalAnalogueToDigital == null)
        {
          // Built from the shared log and telemetry fields plus InternalAnalogue; each channel
          // change writes all three back by ref, so it can alter selections that StandardChannels
          // also reads.
          this.internalAnalogueToDigital = new InternalAnalogueToDigital(
            this.CalculateLogUsage,
            this.CalculateSerialUsage,
            this.model.eeprom.LogChannels1,
            this.model.eeprom.TelemetryChannels1,
            this.model.eeprom.InternalAnalogue,
            this.Port,
            this.SerialNumber);
          foreach (var channel in this.internalAnalogueToDigital.Channels)
          {
            channel.PropertyChanged += (s, e) =>
            {
                this.internalAnalogueToDigital.PropertyHasChanged((InternalAnalogueToDigitalChannel)s, ref this.model.eeprom.LogChannels1, ref this.model.eeprom.TelemetryChannels1, ref this.model.eeprom.InternalAnalogue);
            };
          }
        }

        return this.internalAnalogueToDigital;
      }

      set
      {
        if (!ReferenceEquals(this.internalAnalogueToDigital, value))
        {
          this.internalAnalogueToDigital = value;
          this.RaisePropertyChanged(() => this.InternalAnalogueToDigital);
        }
      }
    }

    public override GpsEngine Gps
    {
      get
      {
        if (this.gps == null)
        {
          this.gps = new GpsEngine(this, this.GetGpsRevisionCallBack, model.eeprom.SmiLevel, 4, 6, 10);
          // Only SmiLevel is written back when the engine reports a change.
          this.gps.PropertyChanged += (s, e) =>
          {
            this.gps.PropertyHasChanged(ref model.eeprom.SmiLevel, e);
          };

          // The notification fires inside the getter on the first read, so listeners hear about
          // the engine when it is lazily built.
          this.RaisePropertyChanged(() => this.Gps);
        }

        return this.gps;
      }

      set
      {
        this.gps = value;

        this.RaisePropertyChanged(() => this.Gps);
      }
    }

    public KalmanFilter KalmanFilter
    {
      get
      {
        if (this.kalmanFilter == null)
        {
          this.kalmanFilter = new KalmanFilter(this.model.eeprom.KalmanFilter, 
            this.KalmanFilterStatusChanged);
          this.kalmanFilter.PropertyChanged += (s, e) =>
            {
                // The handler goes through the property, so it acts on whatever instance is cached
                // when the event fires, not necessarily the sender.
                this.KalmanFilter.PropertyHasChanged(ref this.model.eeprom.KalmanFilter, e);
            };
        }
        return this.kalmanFilter;
      }
      set
      {
          this.kalmanFilter = value;
          this.RaisePropertyChanged(() => this.KalmanFilter);
      }
    }

    public override OutputConfigure OutputConfigure
    {
      get
      {
        // Created on first read with ApplyOutputConfigureChanges as its apply callback; the
        // frequency, analogue and digital pulse values are passed only at creation.
        return this.outputConfigure ?? (this.outputConfigure = new OutputConfigure(
          this.ApplyOutputConfigureChanges,
          this,
          this.model.eeprom.OutputConfigureFrequency,
          this.model.eeprom.AnalogueOutput,
          this.model.eeprom.DigitalPulseOutput,
          false));
      }

      set
      {
          this.outputConfigure = value;
          this.RaisePropertyChanged(() => this.OutputConfigure);
       }
    }
    
    public override void GetCanLogTelemAddresses(out uint logChannels2, out uint telemetryChannels2)
    {
      logChannels2 = 0x46;
      telemetryChannels2 = 0x4E;
    }        

    public override void GetCanModuleEepromInformation(
        out byte[] eepromData, 
        out int canModuleCountAddress, 
        out int canModulesSize, 
        out int canModulesAddress,
        out int canModuleConfigurationSize, 
        out int canModuleConfigurationAddress)
    {
      eepromData = StructureFunctions.StructureToByteArray(this.model.eeprom);
      canModuleCountAddress = 0x4ff;
      // Sizes are element size times element count, e.g. 8 entries of 12 bytes report 96; indexing
      // [0] requires both arrays to be non-empty.
      canModulesSize = Marshal.SizeOf(this.model.eeprom.CanModules[0]) * this.model.eeprom.CanModules.Length;
      canModulesAddress = 0x100;
      canModuleConfigurationSize = Marshal.SizeOf(this.model.eeprom.CanModuleConfiguration[0]) * this.model.eeprom.CanModuleConfiguration.Length;
      canModuleConfigurationAddress = 0x600;
    }    

    public override GpsEngineType GetGpsRevision(out string gpsRevision)
    {
      return Javad.GetRevision(this, out gpsRevision);
    }

    public void GetBatteryVoltages(out string externalVoltage)
    {
      externalVoltage = this.Port.GetExternalVoltage();
    }

    public List<string> GetRevisions()
    {
      List<string> revisions = new List<string>();
      // With the port closed only the version string is returned; it is always inserted at index
      // 0, ahead of any revisions from the port.
      if (this.Port.IsOpen)
      {
        revisions = this.Port.GetRevisions(this.UnitType);
      }

      revisions.Insert(0, VersionAsString(this.Version));
      return revisions;
    }

    public override bool SetTestValue(double value)
    {
      // Returns whatever the port-level helper reports; no eeprom field changes here.
      return OutputConfigure.SetFrequencyOutputDebugVelocity(this.Port, value);
    }

    public override bool StartStopTestMode(bool startTest, bool stopGpsRequired)
    {
      return OutputConfigure.EnterTestMode(this.Port, startTest, this, stopGpsRequired);
    }

    public override bool ApplyOutputConfigureChanges()
    {
      bool isSuccessful = true;
      // The model is refreshed from the OutputConfigure section first, on every call, even when
      // nothing is uploaded afterwards.
      this.model.eeprom.OutputConfigureFrequency =
          this.OutputConfigure.UpdateFrequencySetup(this.model.eeprom.OutputConfigureFrequency);

      this.model.eeprom.AnalogueOutput = OutputConfigure.UpdateAnalogueSetup(this.model.eeprom.CanModuleConfiguration, this.model.eeprom.AnalogueOutput);

      this.model.eeprom.DigitalPulseOutput =
          this.OutputConfigure.UpdateLevelSettingsSetup(this.model.eeprom.CanModuleConfiguration, this.model.eeprom.DigitalPulseOutput);

      // While IsWritingToUnit is set the method returns true after the model update; otherwise
      // three uploads run in order and each starts only if the previous one succeeded.
      if (!this.IsWritingToUnit)
      {
        // Reset so that any failed upload yields false; it becomes true only after the third
        // upload succeeds.
        isSuccessful = false;

        if (this.Port.UploadToUnit_StandardProtocol(
            132,
            StructureFunctions.StructureToByteArray(this.model.eeprom.OutputConfigureFrequency).ToList()))
        {
          // After each successful upload the matching backup fields take the uploaded values, so
          // the backup matches what has been sent to the unit.
          if (this.backupModel != null)
          {
            this.backupModel.eeprom.OutputConfigureFrequency.NewFrequencyConstant1 =
                this.model.eeprom.OutputConfigureFrequency.NewFrequencyConstant1;
            this.backupModel.eeprom.OutputConfigureFrequency.NewFrequencyConstant2 =
                this.model.eeprom.OutputConfigureFrequency.NewFrequencyConstant2;
            this.backupModel.eeprom.OutputConfigureFrequency.NewFrequencyMaxSpeed =
                this.model.eeprom.OutputConfigureFrequency.NewFrequencyMaxSpeed;
            this.backupModel.eeprom.OutputConfigureFrequency.NewFrequencyMinSpeed =
                this.model.eeprom.OutputConfigureFrequency.NewFrequencyMinSpeed;
          }

          // Analogue definitions are serialised one after another, in array order, into a single
          // upload.
          List<byte> analogueData = new List<byte>();
          foreach (var analogueOutputDefinition in this.model.eeprom.AnalogueOutput)
          {
            var arrayStructure = StructureFunctions.StructureToByteArray(analogueOutputDefinition);
            analogueData.AddRange(arrayStructure);
          }

          if (this.Port.UploadToUnit_StandardProtocol(3898, analogueData))
          {
            if (this.backupModel != null)
            {
              // The loop runs over the backup's array length and indexes the model with it, so the
              // model array must have at least that many entries.
              for (int i = 0; i < this.backupModel.eeprom.AnalogueOutput.Length; i++)
              {
                this.backupModel.eeprom.AnalogueOutput[i].ChannelNumber =
                this.model.eeprom.AnalogueOutput[i].ChannelNumber;
                this.backupModel.eeprom.AnalogueOutput[i].Scale =
                this.model.eeprom.AnalogueOutput[i].Scale;
                this.backupModel.eeprom.AnalogueOutput[i].Offset =
                this.model.eeprom.AnalogueOutput[i].Offset;
                this.backupModel.eeprom.AnalogueOutput[i].TestValue =
                this.model.eeprom.AnalogueOutput[i].TestValue;
              }
            }

            if (this.Port.UploadToUnit_StandardProtocol(
             691,
             StructureFunctions.StructureToByteArray(this.model.eeprom.DigitalPulseOutput).ToList()))
            {
              if (this.backupModel != null)
              {
                this.backupModel.eeprom.DigitalPulseOutput.ChannelNumber =
                this.model.eeprom.DigitalPulseOutput.ChannelNumber;

                this.backupModel.eeprom.DigitalPulseOutput.Hysteresis =
                this.model.eeprom.DigitalPulseOutput.Hysteresis;

                this.backupModel.eeprom.DigitalPulseOutput.StatusFlags =
                this.model.eeprom.DigitalPulseOutput.StatusFlags;

                this.backupModel.eeprom.DigitalPulseOutput.TriggerValue =
                this.model.eeprom.DigitalPulseOutput.TriggerValue;
              }

              isSuccessful = true;
            }
          }
        }
      }

      return isSuccessful;
    }

    public override void BeginEdit()
    {
      // A second BeginEdit while editing keeps the first snapshot; the snapshot is rebuilt from
      // serialised bytes rather than sharing this.model.
      if (!this.IsEditing)
      {
        this.backupModel = new Model(StructureFunctions.StructureToByteArray(this.model.eeprom));
        this.IsEditing = true;
      }
    }

    public override void CancelEdit()
    {
      if (this.IsEditing)
      {
        // The base overload receives both fields by ref; handlers wired earlier read this.model
        // each time they fire, so they follow any replacement.
        this.CancelEdit(ref this.model, ref this.backupModel);
      }
    }

    public override void EndEdit()
    {
      if (this.IsEditing)
      {
        // backupModel is left as a Model built from an empty array rather than null, so
        // ApplyOutputConfigureChanges still writes into it after editing ends.
        this.backupModel = new Model(new byte[] { });
        this.IsEditing = false;
      }
    }

    public void ClearDebugMode()
    {
      this.Port.UploadToUnit_StandardProtocol(0x52, new List<byte> { 0, 0 });
    }

    public override List<byte> GetEepromDataAsByteList()
    {
      return StructureFunctions.StructureToByteArray(this.model.eeprom).ToList();
    }

    protected override void SetEepromSpecialCode(List<byte> data)
    {
      // Only data shorter than the eeprom structure is rejected; longer lists pass the check.
      if (data.Count < this.GetEepromSize())
      {
        throw new ArgumentException("SetEepromSpecialCode length of data does not match EEPROM structure");
      }

      // Bytes read from the unit overwrite data at matching offsets: the first read starts at 0x01
      // and is placed from index 1, the second starts at 0x02C5, which is 709, and is placed from
      // index 709.
      List<byte> param = this.Port.DownloadFromUnit_StandardProtocol(0x01, 0x41);
      for (int i = 0; i < param.Count; i++)
      {
        data[1 + i] = param[i];
      }

      param = this.Port.DownloadFromUnit_StandardProtocol(0x02C5, 0x04);
      for (int i = 0; i < param.Count; i++)
      {
        data[709 + i] = param[i];
      }
    }

    protected override int GetEepromSize()
    {
      // Marshalled size of the eeprom structure, the minimum length SetEepromSpecialCode accepts.
      return Marshal.SizeOf(this.model.eeprom);
    }

    protected override void CreateModel(byte[] data)
    {
      // Replacing the model does not rebuild cached sections: they keep values read from the
      // previous image, while their handlers write into the new one because they read this.model
      // when they fire.
      this.model = new Model(data);
      this.CreateCopyOfOriginalEeprom(data);
    }
  }
}
