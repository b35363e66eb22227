/*
 * Holds the ADAS settings of one unit and turns them into EEPROM bytes and CAN output lists along
 * two paths, chosen by which constructor runs. The structure-based path takes an ADAS_EEprom_t and
 * splits it into subject vehicle, remote targets, static targets, lines and sign posts. It watches
 * their change events to keep the summary, the modified flag and the CanOutputV2 groups current,
 * and writes everything back through UpdateEeprom and WriteDataToUnit. The separation-mode path
 * decodes a mode word and a sub-mode string, builds CanOutput from fixed identifier tables and
 * writes two EEPROM locations in ApplyVehicleSeparationModeSettingsMethod. Survey requests arrive
 * through the messenger and replace SurveyModeData, and Destroy detaches what the structure-based
 * constructor attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using GalaSoft.MvvmLight.Messaging;

using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.LaneDefinition;
using Melmevo.FileRoutines.MelmevoDataFile;
using static Melmevo.FileRoutines.VBoxConfigurationFiles;
using Melmevo.Geodetics;
using Melmevo.Maths;
using Melmevo.Maths.RL_Filters;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.VBox.Setup.Properties;
using Melmevo.WPF.Utilities;

using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;

namespace Melmevo.VBox.Setup {
  public partial class Adas : Melmevo.Utilities.Win.BasePropertyChanged, ISummary {

    /// <summary>
    /// The total number of VBOX and Static targets allowed in any one configuration.
    /// </summary>
    public static int TotalNumberOfVboxAndStaticTargetsAllowed {
      // Get-only static with an initializer, so every instance shares the same value of 5.
      get;
    } = 5;

    /// <summary>
    /// Float indicating a locations Lat/Long is not defined. Set by default and cannot be null so have used a value outside of the limits of lat/long.
    /// </summary>
    public const float PointNotSet = -6500000;

    /// <summary>
    /// Payload that WriteDataToUnit sends through Messenger.Default after every call made with
    /// unlockRequired set, whether the upload succeeded or not.
    /// </summary>
    public const string AdasWrittenToUnit = "AdasWrittenToUnit";

    /// <summary>
    /// Smoothing distances offered for selection, held in metres: 0, 0.25, 0.5, 1 and 2. The
    /// constructors and the AvailableAdasSmoothingDistance getter convert each one to the user's
    /// distance units before listing it. The displayed values therefore follow the unit setting
    /// while this list stays in metres.
    /// </summary>
    public static ReadOnlyCollection<float> AvailableSmoothingDistanceInMetres = new ReadOnlyCollection<float>(new List<float> { 0, 0.25f, 0.5f, 1, 2 });

    /// <summary>
    /// Get-only and initialised to true, so the value never changes.
    /// ExecuteLoadSetupForRemoteVboxTargets raises a change for it after an RCF load, which makes
    /// bindings on it read again.
    /// </summary>
    public bool ConfigurationUpdated { get; } = true;

    /// <summary>
    /// In cases where no targets are in use, this collection would be empty.
    /// </summary>
    public ObservableCollection<AdasSyncTargetNumber> AvailableAdasSyncTargets { get; private set; } = new ObservableCollection<AdasSyncTargetNumber>();

    public Brush Colour { get; set; } = Brushes.Transparent;

    public string Description { get; set; } = "";

    public string PolyLineName { get; set; } = "";

    /// <summary>
    /// Nullable flag that UpdateCan reads as false when null. Only an explicit true switches
    /// messages on automatically when they are placed in an ADAS CAN group.
    /// </summary>
    public bool? AutoEnableCanTxIdentifiers { get; set; } = false;

    /// <summary>
    /// GetLinkTextAndHyperlink returns this constant together with the troubleshooting text
    /// whenever at least one radio transmission to a target fails.
    /// </summary>
    public const string ErrorSendingAdasSetupToTargetsCheckRadioCommunicationsLink = "https://support.example/VBOX_Automotive/Product_Info/ADAS_Applications/ADAS_Troubleshooting_Guide/Common_Issues";

    private int AdasEepromAddress;
    /// <summary>
    /// OldAdasModeNewFormat, OldSpeedThreshold and OldSmoothingDistance are baselines.
    /// UpdateOldSettings copies the current values into them, and HasChanged compares the current
    /// values against them.
    /// </summary>
    private AdasMode OldAdasModeNewFormat;
    private StaticTargetSettings staticTargets;
    private float OldSpeedThreshold;
    private float OldSmoothingDistance;
    private ADAS_EEprom_t InitialSettings;
    private byte angleSmoothingLevel;
    /// <summary>
    /// currentAdasMode and currentAdasSubMode drive the separation-mode path. The structure-based
    /// path uses currentAdasModeNewFormat instead.
    /// </summary>
    private AdasMode currentAdasMode;
    private string currentAdasSubMode;
    private bool dataAtTargetRequired;
    private int laneDepartureNumberEepromAddress;
    private AdasMode oldAdasMode;
    private string oldAdasSubMode;
    private float smoothingDistance;
    private byte smoothingLevel;
    private AdasSmoothingMode smoothingMode;
    private float speedThreshold;
    private VBoxModule vbox;
    /// <summary>
    /// The separation-mode constructor sets these addresses.
    /// ApplyVehicleSeparationModeSettingsMethod writes the one-byte mode to the multi-target
    /// address and the two-byte sub-mode word to the separation-mode address.
    /// </summary>
    private int vehicleSeparationModeEepromAddress;
    private int vehicleSeparationMultiTargetModeEepromAddress;
    /// <summary>
    /// Set by each constructor: GetSummaryNewVersion for the structure-based path and
    /// GetSummaryOldVersion for the separation-mode path. Every refresh of Summary.Content calls
    /// through it.
    /// </summary>
    private GetSummaryDelegate GetSummary;

    /// <summary>
    /// Every CAN output channel the unit offers, copied from the constructor argument. UpdateCan
    /// and the GetCanOutput builders pick entries from it by DefaultIdentifier and rewrite their
    /// channel layouts in place. The same channel objects therefore appear both here and in the
    /// output groups.
    /// </summary>
    public List<StandardCanOutputChannel> AllCanOutput {
      get; private set;
    }
    /// <summary>
    /// Builds the structure-based path from an ADAS_EEprom_t image. Both interface checks come
    /// first because later code casts vbox to IAdasV2 and IVBoxApi without checking again.
    /// IsInitializing is set for the duration of setup, and IsModified is cleared at the end. As a
    /// result, the property changes raised while the child settings are created and wired do not
    /// leave the object marked as edited.
    /// </summary>
    public Adas(
      VBoxModule vbox,
      int eepromAddress,
      Action checkLogEnabledStatus,
      ADAS_EEprom_t adasSettings,
      int adasEepromAddress,
      List<StandardCanOutputChannel> canOutputs,
      Func<GEODETICpoint_t> getLocalDatum,
      Func<GEODETICpoint_t> getOldLocalDatum) {

      if (!(vbox is IAdasV2)) {
        throw new ArgumentException("VBOX must implement IAdasV2", nameof(vbox));
      }
      if (!(vbox is IVBoxApi)) {
        throw new ArgumentException("VBOX must implement IVBoxApi", nameof(vbox));
      }

      IsInitializing = true;
      // Both datum callbacks are required. HasChanged, LocalDatumHasChanged and UpdateEeprom call
      // them without null checks.
      GetLocalDatum = getLocalDatum ?? throw new ArgumentException("GetLocalDatum cannot be null.", nameof(getLocalDatum));
      GetOldLocalDatum = getOldLocalDatum ?? throw new ArgumentException("GetOldLocalDatum cannot be null.", nameof(getOldLocalDatum));
      InitialSettings = adasSettings;
      AdasEepromAddress = adasEepromAddress;
      ChangeColourCommand = new MelmevoCommand(ExecuteChangeColour, CanChangeColour);
      this.vbox = vbox;
      AllCanOutput = new List<StandardCanOutputChannel>(canOutputs);
      // The summary delegate must be set before Summary.Content is first filled near the end of
      // this constructor.
      GetSummary = GetSummaryNewVersion;
      Summary = new Summary(Properties.BaseModulesResources.Adas, "", null);

      // Byte image of the settings as received. WriteDataToUnit rebuilds its working structure
      // from these bytes and sends them as the previous image, and it replaces the image after a
      // write when asked to.
      DataAtCreation = StructureFunctions.StructureToByteArray(adasSettings);
      EepromAddress = eepromAddress;
      // Any non-zero TargetRxData counts as data-at-target required. For example, 1.0 gives true
      // and 0.0 gives false.
      dataAtTargetRequired = adasSettings.TargetRxData != 0f;
      oldAdasMode = currentAdasMode;
      oldAdasSubMode = currentAdasSubMode;

      availableAdasSmoothingDistance = new ObservableCollection<float>();

      // Fills the backing list with the offered distances converted from metres to the current
      // user units.
      AvailableSmoothingDistanceInMetres.ForEach(sd => availableAdasSmoothingDistance.Add(
        Convert.ToSingle(GpsUnitsConverter.DistanceMetresToUserUnits(sd, FormatOptions.Instance.Distance.Units))));

      if (AvailableAdasSmoothingDistance.Contains(Convert.ToSingle(GpsUnitsConverter.DistanceMetresToUserUnits(
        smoothingDistance, FormatOptions.Instance.Distance.Units)))) {
        smoothingDistance = (float)adasSettings.SmoothingDistanceThreshold;
      }

      // A named handler rather than a lambda, so that Destroy can detach it from the shared
      // FormatOptions instance. While the handler is attached, that shared object keeps this
      // instance reachable.
      FormatOptions.Instance.Distance.PropertyChanged += Distance_PropertyChanged;
      speedThreshold = (float)adasSettings.SmoothingSpeedThreshold;
      TargetModeSettings = new TargetSettings();

      // InitializeCurrentMode also writes TargetNumber and TotalNumberOfTargets into
      // TargetModeSettings for target modes, so TargetModeSettings must exist before this call.
      currentAdasModeNewFormat = InitializeCurrentMode(adasSettings.Mode.Value, TargetModeSettings);

      ApplyAdasMode = new MelmevoCommand(ExecuteApplyAdasMode, CanApplyAdasMode);

      SubjectVehicle = new SubjectVehicleSettings(adasSettings.SubjectVehicleShape, adasSettings.SubjectContactPoint);
      SubjectVehicle.PropertyChanged += VehicleSettings_PropertyChanged;
      // The target, static target, line and sign post settings all receive the same
      // adasSettings.Reference value. UpdateEeprom later threads one reference through them in
      // turn.
      VBoxTargets = new VBoxTargetSettings(adasSettings, vbox.UiDispatcher);
      StaticTargets = new StaticTargetSettings(adasSettings.Reference, adasSettings.StaticTarget, vbox.UiDispatcher);
      LineSettings = new LineSettings(adasSettings.Reference, vbox.Port, vbox.UiDispatcher);
      SignPosts = new SignPostSettings(adasSettings.Reference, adasSettings.SignpostSettings, adasSettings.Signposts);
      // Each side is told how many targets the other holds. The collection-changed handlers
      // attached below keep both counts current after construction.
      VBoxTargets.NumberOfStaticTargetsInUse = StaticTargets.Targets.Count;
      StaticTargets.NumberOfVboxTargetsInUse = VBoxTargets.Targets.Count;
      UpdateAvailableAdasSyncTargets();
      // Baselines are taken from the values just loaded, before any change handler is attached, so
      // HasChanged compares against what was read.
      UpdateOldSettings();
      //events for updating summary
      VBoxTargets.PropertyChanged += Adas_PropertyChanged;
      StaticTargets.PropertyChanged += Adas_PropertyChanged;
      LineSettings.PropertyChanged += Adas_PropertyChanged;
      SignPosts.PropertyChanged += Adas_PropertyChanged;
      TargetModeSettings.PropertyChanged += TargetModeSettings_PropertyChanged;
      // These collection handlers keep target counts, sync target choices, line reference points
      // and the CAN groups in step with the lists.
      VBoxTargets.Targets.CollectionChanged += VboxTargets_Targets_CollectionChanged;
      StaticTargets.Targets.CollectionChanged += StaticTargets_Targets_CollectionChanged;
      LineSettings.Lines.CollectionChanged += Lines_CollectionChanged;
      SignPosts.SignPosts.CollectionChanged += SignPosts_CollectionChanged;
      //"Load Setup For Remote VBOX Targets"
      LoadSetupForRemoteVboxTargets = new MelmevoCommand(ExecuteLoadSetupForRemoteVboxTargets, CanLoadSetupForRemoteVboxTargets);
      //"Save Setup For Remote VBOX Targets"
      SaveSetupForRemoteVboxTargets = new MelmevoCommand(ExecuteSaveSetupForRemoteVboxTargets, CanSaveSetupForRemoteVboxTargets);
      SendSetupToTargetViaRadio = new MelmevoCommand(ExecuteSendSetupToTargetViaRadio, CanSendSetupToTargetViaRadio);
      GetSummary = GetSummaryNewVersion;
      // Survey requests arrive as a tuple message, and line notifications arrive as a string on
      // the AdasLines token. Destroy unregisters both so that no further messages reach this
      // instance.
      Messenger.Default.Register<(SurveyModeType surveyMode, object surveyNeededData)>(this, SetSurveyMode);
      Messenger.Default.Register<string>(this, "AdasLines", OnAdasLinesChanged);
      // The summary is filled only once all child settings exist, because GetSummaryNewVersion
      // reads their Summary texts.
      Summary.Content = GetSummary();
      // Attached last. From here on, any own property change other than the survey ones marks the
      // object modified, which is why IsModified is reset on the next line.
      this.PropertyChanged += Adas_PropertyChanged;
      IsModified = false;
      IsInitializing = false;
    }

    private ObservableCollection<AdasV2CanGroup> canOutputV2 = new ObservableCollection<AdasV2CanGroup>();

    /// <summary>
    /// UpdateCan replaces this collection as a whole rather than editing items. The setter's change
    /// event reaches Adas_PropertyChanged, which sets IsModified.
    /// </summary>
    public ObservableCollection<AdasV2CanGroup> CanOutputV2 {
      get {
        return canOutputV2;
      }
      private set {
        canOutputV2 = value;
        RaisePropertyChanged(nameof(CanOutputV2));
      }
    }

    private AdasMode currentAdasModeNewFormat = AdasMode.Subject;
    /// <summary>
    /// The setter has no equality check. Assigning the same mode still refreshes the summary,
    /// rebuilds the CAN groups and, through Adas_PropertyChanged, marks the object modified.
    /// </summary>
    public AdasMode CurrentAdasModeNewFormat {
      get {
        return currentAdasModeNewFormat;
      }
      set {
        currentAdasModeNewFormat = value;
        RaisePropertyChanged(nameof(CurrentAdasModeNewFormat));
        Summary.Content = GetSummary();  // Update summary.
        UpdateCan();
      }
    }

    public ICommand ChangeColourCommand { get; set; }

    /// <summary>
    /// Uses the non-short-circuit | operator, so every child's HasChanged getter runs even after an
    /// earlier term is already true. The datum term only counts when lines, static targets or sign
    /// posts exist, since those are the items placed against it.
    /// </summary>
    public bool HasChanged {
      get {
        bool hasChanged = CurrentAdasModeNewFormat != OldAdasModeNewFormat
           | smoothingDistance != OldSmoothingDistance
           | SpeedThreshold != OldSpeedThreshold
           | LineSettings.HasChanged
           | SignPosts.HasChanged
           | SubjectVehicle.HasChanged
           | VBoxTargets.HasChanged
           | StaticTargets.HasChanged
           | TargetModeSettings.HasChanged
           | LocalDatumHasChanged();
        return hasChanged;
      }
    }

    /// <summary>
    /// For example, a moved datum with no lines, no static targets and no sign posts gives false.
    /// </summary>
    private bool LocalDatumHasChanged() => (GetLocalDatum() != GetOldLocalDatum()) && (LineSettings.Lines.Count > 0 || StaticTargets.Targets.Count > 0 || SignPosts.SignPosts.Count > 0);

    private LineSettings lineSettings;
    public LineSettings LineSettings {
      get {
        return lineSettings;
      }
      set {
        lineSettings = value;
        RaisePropertyChanged(nameof(LineSettings));
      }
    }

    /// <summary>
    /// "Load Setup For Remote VBOX Targets"
    /// This loads the ADAS setup from an RCF into VCI - but it is not loaded into the module.
    /// </summary>
    public ICommand LoadSetupForRemoteVboxTargets { get; private set; }

    /// <summary>
    /// "Save Setup For Remote VBOX Targets"
    /// </summary>
    public ICommand SaveSetupForRemoteVboxTargets { get; private set; }

    /// <summary>
    /// The remote VBOX / central processing unit (CPU) that has ADAS object detection system(s) installed, monitors ADAS radar systems and transmits radar information via the on-board serial radio to the VBOXs that are tracking subject and/or target vehicles.
    ///
    /// The Sync target# is a way for the subject vehicle CPU to select which target vehicles to communicate with and sync all CPUs overall communications / time sync.
    /// </summary>
    public ICommand SendSetupToTargetViaRadio { get; private set; }

    private SignPostSettings signPosts;

    public SignPostSettings SignPosts {
      get {
        return signPosts;
      }
      set {
        signPosts = value;
        RaisePropertyChanged(nameof(SignPosts));
      }
    }

    private SubjectVehicleSettings subjectVehicle;

    public SubjectVehicleSettings SubjectVehicle {
      get {
        return subjectVehicle;
      }
      set {
        subjectVehicle = value;
        RaisePropertyChanged(nameof(SubjectVehicle));
      }
    }

    private object surveyModeData;
    /// <summary>
    /// Holds the survey object built by SetSurveyMode, or null when no survey is running.
    /// SetSurveyMode disposes the previous object before replacing it.
    /// </summary>
    public object SurveyModeData {
      get {
        return surveyModeData;
      }
      private set {
        surveyModeData = value;
        RaisePropertyChanged(nameof(SurveyModeData));
      }
    }
    private SurveyModeType surveyMode;
    /// <summary>
    /// The setter only raises a change and asks WPF to requery command states when the value
    /// differs. Command enablement therefore follows the start and end of a survey.
    /// </summary>
    public SurveyModeType SurveyMode {
      get {
        return surveyMode;
      }
      private set {
        if (surveyMode != value) {
          surveyMode = value;
          RaisePropertyChanged(nameof(SurveyMode));
          CommandManager.InvalidateRequerySuggested();
        }
      }
    }
    private TargetSettings targetModeSettings;

    public TargetSettings TargetModeSettings {
      get {
        return targetModeSettings;
      }
      set {
        targetModeSettings = value;
        RaisePropertyChanged(nameof(TargetModeSettings));
      }
    }

    private VBoxTargetSettings vboxTargets;
    ///<summary>
    ///VBox targets
    ///</summary>
    public VBoxTargetSettings VBoxTargets {
      get {
        return vboxTargets;
      }
      set {
        vboxTargets = value;
        RaisePropertyChanged(nameof(VBoxTargets));
      }
    }

    /// <summary>
    /// Computes the mode from the current counts into a throwaway AdasMode_t on every read. When
    /// the combination cannot be mapped, the result is the value cast from -1 that
    /// UpdateEepromAdasMode leaves behind. Four remote targets in subject mode is one such case.
    /// </summary>
    public AdasMode_t.Modes V2Mode {
      get {
        AdasMode_t mode = new AdasMode_t();
        UpdateEepromAdasMode(currentAdasModeNewFormat, VBoxTargets.Targets.Count, StaticTargets.Targets.Count, LineSettings.Lines.Count,
          SignPosts.SignPosts.Count, TargetModeSettings, ref mode, out string _);
        return mode.Value;
      }
    }

    public bool IsSelected { get; set; }

    private byte[] DataAtCreation { get; set; }

    /// <summary>
    /// Start offset of this block in the unit's EEPROM. WriteDataToUnit uploads to this address and
    /// patches the caller's EEPROM copy starting here.
    /// </summary>
    private int EepromAddress { get; set; }

    /// <summary>
    /// Undoes the messenger registrations, the FormatOptions subscription and the child
    /// subscriptions made by the structure-based constructor, and lets each child release its own
    /// resources. Call it before dropping the instance, since FormatOptions.Instance outlives it.
    /// </summary>
    public void Destroy() {
      GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<string>(this, "AdasLines", OnAdasLinesChanged);
      GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<(SurveyModeType, object)>(this, SetSurveyMode);
      FormatOptions.Instance.Distance.PropertyChanged -= Distance_PropertyChanged;

      SignPosts.PropertyChanged -= Adas_PropertyChanged;
      SignPosts.SignPosts.CollectionChanged -= SignPosts_CollectionChanged;
      SignPosts.Destroy();

      SubjectVehicle.PropertyChanged -= VehicleSettings_PropertyChanged;
      SubjectVehicle.Destroy();
      StaticTargets.PropertyChanged -= Adas_PropertyChanged;
      StaticTargets.Targets.CollectionChanged -= StaticTargets_Targets_CollectionChanged;
      StaticTargets.Destroy();
      VBoxTargets.PropertyChanged -= Adas_PropertyChanged;
      VBoxTargets.Targets.CollectionChanged -= VboxTargets_Targets_CollectionChanged;
      VBoxTargets.Destroy();
      LineSettings.PropertyChanged -= Adas_PropertyChanged;
      LineSettings.Lines.CollectionChanged -= Lines_CollectionChanged;
      LineSettings.Destroy();
      TargetModeSettings.PropertyChanged -= TargetModeSettings_PropertyChanged;
    }

    /// <summary>
    /// Updates the adasSettings for new ADAS mode, VBox and static targets and
    /// lines and flash the lines to VBox if the line settings have 'travelled'.
    /// If unlock required is false, flash and EEPROM writes will occur.
    /// </summary>
    /// <param name="adasSettings"></param>
    /// <param name="unlockRequired"></param>
    /// <returns></returns>
    public bool UpdateEeprom(ref ADAS_EEprom_t adasSettings, bool unlockRequired) {
      bool success = true;

      // Nothing below is written when the mode cannot be derived. The method returns false in
      // that case.
      if (UpdateEepromAdasMode(CurrentAdasModeNewFormat, VBoxTargets.Targets.Count, StaticTargets.Targets.Count, LineSettings.Lines.Count,
        SignPosts.SignPosts.Count, TargetModeSettings, ref adasSettings.Mode, out string msg)) {

        // The speed threshold and the metre-based smoothing distance are stored as byte-swapped
        // singles.
        adasSettings.SmoothingSpeedThreshold = (DataTypes.ByteSwapped.Single)SpeedThreshold;
        adasSettings.SmoothingDistanceThreshold = (DataTypes.ByteSwapped.Single)smoothingDistance;
        // Besides the two shape fields, the subject vehicle receives the line count and whether
        // subject mode is selected.
        SubjectVehicle.UpdateEeprom(ref adasSettings.SubjectVehicleShape, ref adasSettings.SubjectContactPoint, LineSettings.Lines.Count, CurrentAdasModeNewFormat == AdasMode.Subject);

        VBoxTargets.UpdateEeprom(ref adasSettings, LineSettings.Lines.Count);
        // Reference is copied to a local so that one value can be passed by ref through the line,
        // static target and sign post updaters in turn and then stored back. Lines go first, so
        // the later updaters see any change the line update makes.
        var reference = adasSettings.Reference;
        var localDatum = GetLocalDatum();
        var oldLocalDatum = GetOldLocalDatum();
        // Only the line update's result decides the return value. The flash and EEPROM writes for
        // lines happen inside this call, controlled by unlockRequired.
        success = LineSettings.UpdateFlashAndEeprom(ref reference, localDatum, oldLocalDatum, vbox.Port, unlockRequired);
        StaticTargets.UpdateEeprom(ref reference, localDatum, ref adasSettings.StaticTarget);
        SignPosts.UpdateEeprom(ref reference, localDatum, ref adasSettings.SignpostSettings, ref adasSettings.Signposts);
        // The reference is stored back before UpdateAdasModel, so the model receives the final
        // structure.
        adasSettings.Reference = reference;
        ((IAdasV2)vbox).UpdateAdasModel(adasSettings);
      } else {
        success = false;
      }

      return success;
    }

    /// <summary>
    /// Copies every current value into its baseline, both here and in each child. Afterwards
    /// HasChanged is false, except for the datum term.
    /// </summary>
    public void UpdateOldSettings() {
      OldSmoothingDistance = smoothingDistance;
      OldSpeedThreshold = speedThreshold;
      OldAdasModeNewFormat = currentAdasModeNewFormat;
      LineSettings.UpdateOldSettings();
      SignPosts.UpdateOldSettings();
      SubjectVehicle.UpdateOldSettings();
      VBoxTargets.UpdateOldSettings();
      StaticTargets.UpdateOldSettings();
      TargetModeSettings.UpdateOldSettings();
    }

    /// <summary>
    /// Clears the modified flag and the baselines after a write. When a byte image is given, it is
    /// copied over the start of DataAtCreation. Array.Copy throws if the image is longer than that
    /// buffer.
    /// </summary>
    public void UpdateSettingsOnWriteSuccess(byte[] adasEeprom) {
      IsModified = false;
      UpdateOldSettings();
      if (adasEeprom != null) {
        Array.Copy(adasEeprom, DataAtCreation, adasEeprom.Length);
      }
    }

    /// <summary>
    /// Rebuilds a structure from the stored byte image, applies the current settings to it and
    /// uploads the resulting bytes with the previous image. newData is null when no mode can be
    /// derived. Otherwise it holds the new bytes, even if the upload then fails.
    /// </summary>
    public bool WriteDataToUnit(bool unlockRequired, bool updateSettingsOnSuccess, List<byte> originalEeprom, out List<byte> newData) {
      bool success = false;
      //This isn't 100% correct we are only using this to create copies for deep cloning, in other circuumstances this becomes an issue but for the moment we know we only case about the required values.
      ADAS_EEprom_t adasSettings = (ADAS_EEprom_t)(StructureFunctions.Create(DataAtCreation, typeof(ADAS_EEprom_t)));
      List<byte> oldADAS_Eprom = DataAtCreation.ToList();
      if (UpdateEeprom(ref adasSettings, unlockRequired)) {
        newData = StructureFunctions.StructureToByteArray(adasSettings).ToList();
        if (vbox.Port.UploadToUnit_StandardProtocol(EepromAddress, newData, oldADAS_Eprom, unlockRequired)) {
          success = true;
          if (updateSettingsOnSuccess) {
            UpdateSettingsOnWriteSuccess(null);
            // DataAtCreation is replaced after UpdateSettingsOnWriteSuccess(null), so the next
            // write starts from the bytes just uploaded.
            DataAtCreation = StructureFunctions.StructureToByteArray(adasSettings);
          }
          //This code updates originalEprom with unlocked writes
          if (!unlockRequired && originalEeprom != null) {
            // Bounds check before patching. With EepromAddress 100 and 50 new bytes,
            // originalEeprom needs at least 150 entries, otherwise ArgumentOutOfRangeException is
            // thrown.
            if ((EepromAddress + newData.Count) > originalEeprom.Count) {
              throw new ArgumentOutOfRangeException();
            }
            // Copies the written bytes into the caller's EEPROM image at the same offset, one byte
            // per entry, and only for writes made without unlocking.
            int offSet = EepromAddress;
            foreach (byte newValue in newData) {
              originalEeprom[offSet++] = newValue;
            }
          }
        }
      } else {
        newData = null;
      }

      // Sent for every call with unlockRequired set, including calls where mode derivation or the
      // upload failed.
      if (unlockRequired) {
        Messenger.Default.Send(AdasWrittenToUnit);
      }
      return success;
    }

    /// <summary>
    /// Given to every survey object as its cancel callback. If a remote-target survey is cancelled
    /// and the last target still has no vehicle points, that target is dropped. UpdateCan runs
    /// after the mode is back to None, because it does nothing while a survey is active.
    /// </summary>
    private void CancelSurveyMode() {
      // Remove last added new target.
      if (SurveyMode == SurveyModeType.RemoteVBox && VBoxTargets.Targets[VBoxTargets.Targets.Count - 1].VehiclePoints.Count == 0) {
        VBoxTargets.Targets.RemoveAt(VBoxTargets.Targets.Count - 1);
      }
      SetSurveyMode((SurveyModeType.None, null));
      UpdateCan();
    }

    /// <summary>
    /// CanChangeColour always answers false, so ChangeColourCommand stays disabled.
    /// </summary>
    private bool CanChangeColour(object param) => false;

    /// <summary>
    /// Loading for remote targets is offered only in target mode. Saving is offered only in subject
    /// mode with at least one remote target.
    /// </summary>
    private bool CanLoadSetupForRemoteVboxTargets(object param) => CurrentAdasModeNewFormat == AdasMode.Target;

    private bool CanSaveSetupForRemoteVboxTargets(object param) => CurrentAdasModeNewFormat == AdasMode.Subject && VBoxTargets?.Targets.Count > 0;

    /// <summary>
    /// Enabled only in subject mode, with an odd number of remote targets and a sync target
    /// parameter whose number does not exceed that count. For example, three targets with target 2
    /// requested gives true. Two targets gives false whatever is requested, since 2 % 2 is 0. A
    /// null VBoxTargets yields null counts, which fail both comparisons.
    /// </summary>
    private bool CanSendSetupToTargetViaRadio(object param) {
      if (CurrentAdasModeNewFormat == AdasMode.Subject && VBoxTargets?.Targets.Count % 2 == 1 && param is AdasSyncTargetNumber requiredSyncTarget) {
        return VBoxTargets?.Targets.Count >= Convert.ToByte(requiredSyncTarget);
      }
      return false;
    }

    /// <summary>
    /// When the distance units change, both smoothing distance properties are raised again so bound
    /// lists and values are read in the new units.
    /// </summary>
    private void Distance_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      if (string.Equals(e.PropertyName, "Units")) {
        RaisePropertyChanged(nameof(AvailableAdasSmoothingDistance));
        RaisePropertyChanged(nameof(SmoothingDistance));
      }
    }

    private void ExecuteChangeColour(object param) {
    }

    /// <summary>
    /// Opens a dialog to allow the user to browse for a *.rcf file and then updaters the settings on all VBOXs that are acting as Remote VBOX / Central Processing Unit.
    /// *Need to create and reference empty RCF file to call methods in RCFfile class.
    /// </summary>
    private void ExecuteLoadSetupForRemoteVboxTargets(object param) {
      // Loads remote-target settings from an RCF chosen through RcfFile into vbox. It then raises
      // ConfigurationUpdated and rebuilds the CAN groups for the loaded setup.
      new RcfFile().LoadAdasSettings(vbox);
      RaisePropertyChanged(nameof(ConfigurationUpdated));
      UpdateCan();
    }

    private void ExecuteSaveSetupForRemoteVboxTargets(object param) {
      RcfFile rcf = new RcfFile();
      rcf.SaveAdasSettings(vbox, vbox.OnSettingsSaved);
    }

    /// <summary>
    /// Runs as async void from a command, so exceptions are not returned to any caller. Unsaved
    /// edits are written to the unit on a worker task first. If IsModified is still set afterwards,
    /// nothing is transmitted and an error box is shown. Otherwise the setup goes to each chosen
    /// target, and the outcome appears as a sliding notice when every target succeeds, or as a
    /// message box with the troubleshooting link when any fails.
    /// </summary>
    private async void ExecuteSendSetupToTargetViaRadio(object param) {
      // The enablement rule is checked again here, and the user must confirm first when lines
      // exist.
      if (CanSendSetupToTargetViaRadio(param) && ShowLinesWarning()) {
        vbox.IsBusy = true;
        List<AdasSyncTargetNumber> targets = GetTargets((AdasSyncTargetNumber)param);
        if (IsModified) {
          await Task.Run(() => {
            ((IAdasV2)vbox).WriteSettingsToUnit(true);
            vbox.IsBusy = true;
          });
        }
        // Pre-filled with a failure for each target. The send result replaces it when the send
        // runs.
        List<(AdasSyncTargetNumber Target, bool Result)> result = new List<(AdasSyncTargetNumber Target, bool Result)>(targets.Count);
        for (int idx = 0; idx < targets.Count; idx++) {
          result.Add((targets[idx], false));
        }
        if (!IsModified) {
          result = await vbox.Port.SendAdasSetupToTargetAsync(targets);
          // Busy is cleared before either message is shown.
          vbox.IsBusy = false;
          if (result.All(r => r.Result)) {
            Messenger.Default.Send(new InformationMessage(GetAdasSetupToTargetTransmitResultMessage(result), Properties.BaseModulesResources.Information, GetLinkTextAndHyperlink(result)), "SlidingInformationMessage");
          } else {
            MessageBoxMessage message = new MessageBoxMessage(null) {
              Buttons = MessageBoxButton.OK,
              Title = Properties.BaseModulesResources.Information,
              Text = GetAdasSetupToTargetTransmitResultMessage(result),
              Hyperlink = GetLinkTextAndHyperlink(result),
              CloseButtonVisibility = Visibility.Collapsed
            };
            Messenger.Default.Send(message, "SlidingMessageBoxMessage");
          }
        } else {
          vbox.IsBusy = false;
          MessageBoxMessage message = new MessageBoxMessage(null) {
            Buttons = MessageBoxButton.OK,
            Title = Properties.BaseModulesResources.Information,
            Text = Properties.BaseModulesResources.ErrorWritingToUnitTryAgain,
            CloseButtonVisibility = Visibility.Collapsed
          };
          Messenger.Default.Send(message, "SlidingMessageBoxMessage");
        }
      }
    }

    /// <summary>
    /// Chooses the result text by counting failures. Exactly one failure names that target, and
    /// more than one defers to GetFailureMessageDetailings. With no failures, a single result names
    /// its target and several results report all targets. For example, target 1 succeeding and
    /// target 2 failing names target 2.
    /// </summary>
    internal static string GetAdasSetupToTargetTransmitResultMessage(List<(AdasSyncTargetNumber Target, bool Result)> result) {
      if (result.Any(r => !r.Result)) {
        if (result.Sum(r => r.Result ? 0 : 1) == 1) {
          return string.Format(Properties.BaseModulesResources.ErrorSendingAdasSetupToTargetX, Convert.ToByte(result.First(r => !r.Result).Target));
        }
        return GetFailureMessageDetailings(ref result);
      }
      if (result.Count == 1) {
        return string.Format(Properties.BaseModulesResources.AdasSetupSentToTargetX, Convert.ToByte(result[0].Target));
      }
      return Properties.BaseModulesResources.AdasSetupSentToAllTargets;
    }

    /// <summary>
    /// Exactly two failures name both targets joined with " &amp; ", first and last failure in list
    /// order, for example "2 &amp; 3". Three or more failures report that all targets failed. The
    /// ref parameter is only read.
    /// </summary>
    private static string GetFailureMessageDetailings(ref List<(AdasSyncTargetNumber Target, bool Result)> result) {
      if (result.Sum(r => r.Result ? 0 : 1) == 2) {
        return string.Format(Properties.BaseModulesResources.ErrorSendingAdasSetupToTargets, $"{Convert.ToByte(result.First(r => !r.Result).Target)} & {Convert.ToByte(result.Last(r => !r.Result).Target)}");
      }
      return Properties.BaseModulesResources.ErrorSendingAdasSetupToAllTargets;
    }

    /// <summary>
    /// Any failure returns the troubleshooting link constant with its text. Full success returns
    /// two nulls, which the caller passes on as no hyperlink.
    /// </summary>
    internal static (string Hyperlink, string CustomText) GetLinkTextAndHyperlink(List<(AdasSyncTargetNumber Target, bool Result)> result) {
      if (result.Any(r => !r.Result)) {
        return (ErrorSendingAdasSetupToTargetsCheckRadioCommunicationsLink, Properties.BaseModulesResources.ErrorSendingAdasSetupToTargetsCheckRadioCommunications);
      }
      return (null, null);
    }

    /// <summary>
    /// AllTargets expands to the numbers 1 up to the remote target count, for example 1, 2, 3 for
    /// three targets. Any other value is sent on its own, and the list capacity matches the count
    /// it will hold.
    /// </summary>
    private List<AdasSyncTargetNumber> GetTargets(AdasSyncTargetNumber requiredTarget) {
      List<AdasSyncTargetNumber> targets = new List<AdasSyncTargetNumber>((requiredTarget == AdasSyncTargetNumber.AllTargets ? VBoxTargets.Targets.Count : 1));
      if (requiredTarget == AdasSyncTargetNumber.AllTargets) {
        for (byte i = 1; i <= VBoxTargets.Targets.Count; i++) {
          targets.Add((AdasSyncTargetNumber)i);
        }
      } else {
        targets.Add(requiredTarget);
      }
      return targets;
    }

    /// <summary>
    /// Returns true straight away when there are no lines. Otherwise it asks the user in a box kept
    /// above other windows and proceeds only on Yes.
    /// </summary>
    private bool ShowLinesWarning() {
      return LineSettings.Lines.Count == 0 || vbox.ShowMessageBoxAlwaysOnTop(Properties.BaseModulesResources.TransmitLinesToTargetViaRadioWarning + Environment.NewLine + Environment.NewLine + Properties.BaseModulesResources.ContinueQuery,
        Properties.BaseModulesResources.Confirmation, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
    }

    private Func<GEODETICpoint_t> GetLocalDatum { get; set; }
    private Func<GEODETICpoint_t> GetOldLocalDatum { get; set; }

    /// <summary>
    /// Builds the summary from the new-format mode. Subject adds the non-blank summaries of remote
    /// targets, static targets, sign posts and lines, plus the data-at-target note. Target uses the
    /// target settings summary, and Off gives only its label. Parts are joined with ", " and closed
    /// with a full stop, for example "Off.".
    /// </summary>
    private string GetSummaryNewVersion() {
      List<string> summary = new List<string>();
      void AddSummary(string s) {
        if (!string.IsNullOrWhiteSpace(s)) {
          summary.Add(s);
        }
      }
      switch (CurrentAdasModeNewFormat) {
        case AdasMode.Subject:
          summary.Add(Properties.BaseModulesResources.Subject.FirstLetterToUpperCase());
          break;
        case AdasMode.Target:
          summary.Add(TargetModeSettings.Summary.FirstLetterToUpperCase());
          break;
        case AdasMode.Off:
          summary.Add(Properties.BaseModulesResources.Off.FirstLetterToUpperCase());
          break;
      }

      if (CurrentAdasModeNewFormat != AdasMode.Off) {
        if (CurrentAdasModeNewFormat == AdasMode.Subject) {
          AddSummary(VBoxTargets.Summary);
          AddSummary(StaticTargets.Summary);
          AddSummary(SignPosts.Summary);
          AddSummary(LineSettings.Summary);
          if (DataAtTargetRequired) {
            summary.Add(Properties.BaseModulesResources.Adas_DataAtTargetEnabled);
          }
        }
      }

      return string.Join(", ", summary) + ".";
    }

    /// <summary>
    /// Maps the stored mode value to Subject, Target or Off, and writes the target number and total
    /// into targetSettings for target modes. Target_1of1 sets only the target number and leaves the
    /// total as targetSettings already holds it. Values not listed here, Off included, give Off.
    /// </summary>
    public AdasMode InitializeCurrentMode(AdasMode_t.Modes mode, TargetSettings targetSettings) {
      AdasMode currentAdasMode = AdasMode.Off;
      switch (mode) {
        case AdasMode_t.Modes.Subject:
        case AdasMode_t.Modes.Subject_Line:
        case AdasMode_t.Modes.Subject_MultiTarget:
        case AdasMode_t.Modes.Subject_TripleTarget:
          currentAdasMode = AdasMode.Subject;
          break;
        case AdasMode_t.Modes.Target_1of1:
          targetSettings.TargetNumber = 1;
          currentAdasMode = AdasMode.Target;
          break;
        case AdasMode_t.Modes.Target_1of2:
          targetSettings.TotalNumberOfTargets = 2;
          targetSettings.TargetNumber = 1;
          currentAdasMode = AdasMode.Target;
          break;
        case AdasMode_t.Modes.Target_1of3:
          targetSettings.TotalNumberOfTargets = 3;
          targetSettings.TargetNumber = 1;
          currentAdasMode = AdasMode.Target;
          break;
        case AdasMode_t.Modes.Target_2of2:
          targetSettings.TotalNumberOfTargets = 2;
          targetSettings.TargetNumber = 2;
          currentAdasMode = AdasMode.Target;
          break;
        case AdasMode_t.Modes.Target_2of3:
          targetSettings.TotalNumberOfTargets = 3;
          targetSettings.TargetNumber = 2;
          currentAdasMode = AdasMode.Target;
          break;
        case AdasMode_t.Modes.Target_3of3:
          targetSettings.TotalNumberOfTargets = 3;
          targetSettings.TargetNumber = 3;
          currentAdasMode = AdasMode.Target;
          break;
      }
      return currentAdasMode;
    }

    /// <summary>
    /// When the last line is removed, points at (0, 0) are stripped from the subject vehicle and
    /// every remote target. While lines exist, each of them gets one default point if it has none,
    /// so a placeholder point exists only while lines are defined.
    /// </summary>
    private void Lines_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
      if (LineSettings.Lines.Count == 0) {
        RemoveLineReferencePoints(SubjectVehicle.LineReferencePoints);
        VBoxTargets.Targets.ForEach(tg => RemoveLineReferencePoints(tg.LineReferencePoints));
      } else {
        AddLineReferencePoints(SubjectVehicle.LineReferencePoints);
        VBoxTargets.Targets.ForEach(tg => AddLineReferencePoints(tg.LineReferencePoints));
      }
    }
    /// <summary>
    /// Only the Delete notification rebuilds the CAN groups. Other line notifications are ignored
    /// here.
    /// </summary>
    private void OnAdasLinesChanged(string str) {
      if (string.Equals(str, LinesOperations.Delete.ToString())) {
        UpdateCan();
      }
    }

    /// <summary>
    /// Adds a default point only to an empty list, so repeated calls never add a second one.
    /// </summary>
    internal static void AddLineReferencePoints(IList<AdasPoint> points) {
      if (points.Count == 0) {
        points.Add(new AdasPoint());
      }
    }

    /// <summary>
    /// Removes every point at exactly (0, 0) in place. The index advances only when nothing was
    /// removed, so adjacent points are not skipped. For example, (0,0), (0,0), (1,2) becomes (1,2).
    /// </summary>
    internal static void RemoveLineReferencePoints(IList<AdasPoint> points) {
      for (int i = 0; i < points.Count;) {
        if (points[i].X == 0 && points[i].Y == 0) {
          points.RemoveAt(i);
        } else {
          i++;
        }
      }
    }

    /// <summary>
    /// Starts or ends a survey from a messenger tuple. The old survey is always torn down first:
    /// the mode goes to None, its data is disposed if disposable and then cleared. The new mode is
    /// then set, and a survey object is built only when the payload has the exact tuple or type
    /// that mode expects. A mismatched payload leaves the mode set with no survey data.
    /// </summary>
    private void SetSurveyMode((SurveyModeType surveyMode, object surveyNeededData) param) {
      //Allow change from none to something else or from something else to none but not between non none values. This prevents an edge case when double notification occurs on the event after a survey always leaving the survey panel active.
      if (SurveyMode != param.surveyMode) {
        SurveyMode = SurveyModeType.None;
        if (SurveyModeData is IDisposable disposable) {
          disposable.Dispose();
        }
        SurveyModeData = null;

        SurveyMode = param.surveyMode;

        switch (SurveyMode) {
          case SurveyModeType.SubjectVehicle:
          case SurveyModeType.RemoteVBox:
            // Vehicle surveys expect a five-part tuple: an id, a structure type, an integer pair,
            // two point collections and a completion callback. The cancel callback and the current
            // line count are added here.
            if (param.surveyNeededData is ValueTuple<Guid, VbcStructureType, ValueTuple<int, int>, ValueTuple<ObservableCollection<AdasPoint>, ObservableCollection<AdasPoint>>, Action<ValueTuple<Guid, IList<AdasPoint>, IList<AdasPoint>>>> vehicleSurveyData) {
              SurveyMode = param.surveyMode;
              SurveyModeType mode = SurveyMode;
              Guid guid = vehicleSurveyData.Item1;
              VbcStructureType type = vehicleSurveyData.Item2;
              (int Value1, int Value2) value = vehicleSurveyData.Item3;
              (ObservableCollection<AdasPoint> adasStaticTargets, ObservableCollection<AdasPoint> groundReferenceTargets) data = vehicleSurveyData.Item4;
              // Each survey gets the IMU flag from the unit's Kalman filter, or false when the
              // filter is null.
              SurveyModeData = new VehicleSurvey(mode, guid, type, value, (data.adasStaticTargets, data.groundReferenceTargets), vehicleSurveyData.Item5, LineSettings.Lines.Count, CancelSurveyMode,
                 vbox.Port, (IVBoxApi)vbox, (vbox as IKalmanFilter).KalmanFilter?.IsImuInUse ?? false);
            }
            break;
          case SurveyModeType.SignPost:
            if (param.surveyNeededData is ValueTuple<int, ObservableCollection<VBoxGeodeticWithHeading>> signPostData) {
              SurveyMode = SurveyModeType.SignPost;
              SurveyModeData = new SignPostSurvey(SurveyMode.LocalisedString(), signPostData.Item1, signPostData.Item2,
                 SetSignPostDataFromSurvey, CancelSurveyMode, vbox.Port, (IVBoxApi)vbox, (vbox as IKalmanFilter).KalmanFilter?.IsImuInUse ?? false);
            }
            break;
          case SurveyModeType.StaticTarget:
            if (param.surveyNeededData is ValueTuple<int, ObservableCollection<VBoxGeodeticWithHeading>> staticTargetData) {
              SurveyMode = SurveyModeType.StaticTarget;
              SurveyModeData = new StaticTargetSurvey(SurveyMode.LocalisedString(), staticTargetData.Item1, staticTargetData.Item2,
                 CancelSurveyMode, vbox.Port, (IVBoxApi)vbox, (vbox as IKalmanFilter).KalmanFilter?.IsImuInUse ?? false);
            }
            break;
          case SurveyModeType.Line:
            if (param.surveyNeededData is LaneTypeIndicator lineType) {
              SurveyMode = SurveyModeType.Line;
              // Circuit lines use the same line survey but show the circuit label.
              SurveyModeData = new LinesSurvey((lineType == LaneTypeIndicator.Circuit) ? SurveyModeType.Circuit.LocalisedString() : SurveyMode.LocalisedString(), null, lineType,
                 SetLineDataFromSurvey, CancelSurveyMode, vbox.Port, (IVBoxApi)vbox, isImuInUse: (vbox as IKalmanFilter).KalmanFilter?.IsImuInUse ?? false);
            }
            break;
          case SurveyModeType.RemoteVBoxHeadingReference:
            if (param.surveyNeededData is Action<float> surveyComplete) {
              SurveyMode = SurveyModeType.RemoteVBoxHeadingReference;
              // This survey reports its result through the supplied Action<float> rather than
              // through a method of this class.
              SurveyModeData = new TestTrackHeadingSurvey(surveyMode.LocalisedString(), surveyComplete, CancelSurveyMode, vbox.Port, (IVBoxApi)vbox, isImuInUse: (vbox as IKalmanFilter).KalmanFilter?.IsImuInUse ?? false);
            }
            break;
        }
      }
    }

    /// <summary>
    /// Completion callback for line surveys. The line is added only if its file exists, keyed by
    /// the bare file name, with a curvature value computed for each surveyed point.
    /// </summary>
    private void SetLineDataFromSurvey((Geodetic pointGPS, IEnumerable<LocalTangentPlane> points, LaneTypeIndicator lineType, int laneNumber, string fileName) line) {
      if (File.Exists(line.fileName)) {
        LineSettings.Lines.Add((Path.GetFileName(line.fileName), new LaneDefinition(VbcStructureType.Lane, Path.GetFileName(line.fileName), new Geodetic(line.pointGPS.Latitude, line.pointGPS.Longitude, line.pointGPS.Altitude),
           line.points.ToList(), line.lineType, line.laneNumber, GetLineCurvature(line.points.ToList(), line.lineType == LaneTypeIndicator.Circuit))));
      }
    }

    /// <summary>
    /// Produces one curvature value per point from GetCurvature over the whole list, with a fixed
    /// argument of 4 and the circuit flag.
    /// </summary>
    private List<float> GetLineCurvature(List<LocalTangentPlane> points, bool isCircuit) => points.Select((LocalTangentPlane p, int i) => GetCurvature(points, i, 4, isCircuit)).ToList();

    /// <summary>
    /// Completion callback for sign post surveys. The existing posts are always cleared, then
    /// replaced by the surveyed ones when any came back. Sensor settings are applied unless all
    /// checked fields are zero. A message carries the counts before and after, for example
    /// (SignPost, 0, 4). Going from empty to filled then applies the sensor defaults.
    /// </summary>
    private void SetSignPostDataFromSurvey(IList<VBoxGeodeticWithHeading> surveyedPosts, StaticPointSettings sensorSettings) {
      int cacheNumberOfSignPosts = SignPosts.SignPosts.Count;
      SignPosts.SignPosts.Clear();

      if (surveyedPosts != null && surveyedPosts.Count > 0) {
        if (SensorSettingsValid(sensorSettings)) {
          SignPosts.Sensor.UpdateFromFileSettings(sensorSettings);
        }

        foreach (var sp in surveyedPosts) {
          // Positions are copied with no heading.
          SignPosts.SignPosts.Add(new VBoxGeodeticWithHeading(sp.AltitudeMetres, sp.LatitudeRadians, sp.LongitudeRadians, default(double?), null));
        }

        Messenger.Default.Send((SurveyModeType.SignPost, cacheNumberOfSignPosts, SignPosts.SignPosts.Count));

        if (cacheNumberOfSignPosts == 0 && SignPosts.SignPosts.Count > 0) {
          SignPosts.Sensor.SetSensorDefaults();
        }
      }
    }

    /// <summary>
    /// All checked sensor fields being zero means the survey brought no sensor settings.
    /// </summary>
    private bool SensorSettingsValid(StaticPointSettings sensorSettings) => !(sensorSettings.XLatOffset == 0 && sensorSettings.YLngOffset == 0 && sensorSettings.DistanceMax == 0
       && sensorSettings.AngleMin == 0 && sensorSettings.AngleMin == 0 && sensorSettings.AngleMax == 0);

    /// <summary>
    /// Any change to the sign post list can add or drop the sign post CAN group.
    /// </summary>
    private void SignPosts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
      UpdateCan();
    }

    /// <summary>
    /// Tells the remote-target side the static target count, then rebuilds the CAN groups, because
    /// the static target messages depend on both counts.
    /// </summary>
    private void StaticTargets_Targets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
      VBoxTargets.NumberOfStaticTargetsInUse = StaticTargets.Targets.Count;
      UpdateCan();
    }

    /// <summary>
    /// A change to the target number or total alters the CAN layout and V2Mode. A change to the
    /// summary text only needs the summary refreshed.
    /// </summary>
    private void TargetModeSettings_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      switch (e.PropertyName) {
        case nameof(TargetModeSettings.TargetNumber):
        case nameof(TargetModeSettings.TotalNumberOfTargets):
          UpdateCan();
          RaisePropertyChanged(nameof(V2Mode));
          break;
        case nameof(TargetModeSettings.Summary):
          Summary.Content = GetSummary();  // Update summary.
          break;
      }
    }
    /// <summary>
    /// Rebuilds the CAN groups while keeping IsModified as it was. UpdateCan replaces CanOutputV2,
    /// and that change would otherwise mark the object modified through Adas_PropertyChanged.
    /// </summary>
    public void UpdateAdasCan() {
      bool _isModified = IsModified;
      UpdateCan();
      IsModified = _isModified;
    }
    /// <summary>
    /// Returns true if a particular module is enabled in the Adas module.
    /// </summary>
    public bool IsModuleActive(VbbFile.RecordId moduleId) {
      bool active = false;
      switch (moduleId) {
        case VbbFile.RecordId.AdasStaticTarget1:
        case VbbFile.RecordId.AdasStaticTarget2:
        case VbbFile.RecordId.AdasStaticTarget3:
          active = CurrentAdasModeNewFormat == AdasMode.Subject && StaticTargets.Targets.Count > (byte)(moduleId - VbbFile.RecordId.AdasStaticTarget1);
          break;
      }
      return active;
    }

    /// <summary>
    /// Updates the CanOutput with ADAS Outputs.
    /// </summary>
    private void UpdateCan() {
      // Does nothing while a survey is running; CancelSurveyMode rebuilds once the mode is back to
      // None. The in-use state of each message in the current groups is recorded by default
      // identifier and extended flag, so the user's choices survive the rebuild.
      if (SurveyMode == SurveyModeType.None) {
        List<(uint Identifier, bool Extended)> outputsInUse = new List<(uint Identifier, bool Extended)>();

        // Check what outputs are currently in use.
        foreach (var canOutputGroups in CanOutputV2) {
          foreach (var output in canOutputGroups.Messages.Where(m => m.IsInUse)) {
            outputsInUse.Add((output.DefaultIdentifier, output.DefaultIsExtended));
          }
        }
        // Groups are rebuilt from scratch for the current mode. Off produces no groups.
        List<StandardCanOutputChannel> newOutput = new List<StandardCanOutputChannel>();
        List<AdasV2CanGroup> adasCanGroups = new List<AdasV2CanGroup>();

        switch (CurrentAdasModeNewFormat) {
          case AdasMode.Subject:
            // Subject mode walks every module type and adds a group for each type that has items.
            foreach (AdasModuleType module in Enum.GetValues(typeof(AdasModuleType)).Cast<AdasModuleType>()) {
              switch (module) {
                case AdasModuleType.RemoteVBox:
                  if (VBoxTargets.Targets.Count > 0) {
                    // One group per remote target, numbered from 1. The first AllCanOutput entry
                    // matching the target's first default message starts a run of consecutive
                    // entries as long as that message set. AllCanOutput must therefore hold those
                    // messages adjacent and in order.
                    for (int i = 1; i <= VBoxTargets.Targets.Count; i++) {
                      newOutput.Clear();
                      VBoxCanChannel[] remoteVBoxCanMessages = DefaultAdasV2CanOutput.RemoteVBoxSubjectToTarget((ushort)i);
                      for (int j = 0; j < AllCanOutput.Count; j++) {
                        if (AllCanOutput[j].DefaultIdentifier == remoteVBoxCanMessages[0].Identifier) {
                          for (int k = 0; k < remoteVBoxCanMessages.Length; k++, j++) {
                            newOutput.Add(AllCanOutput[j]);
                          }
                          break;
                        }
                      }
                      if (newOutput.Count > 0) {
                        adasCanGroups.Add(new AdasV2CanGroup(string.Format(Properties.BaseModulesResources.AdasCan_RemoteVboxSubjectToTarget, i), newOutput, this.vbox as IRobotSetup));
                      }
                    }
                  }
                  break;
                case AdasModuleType.StaticTarget:
                  if (StaticTargets.Targets.Count > 0) {
                    newOutput.Clear();
                    // Static target messages depend on both the static and the remote target
                    // counts. They are taken as a consecutive run from the first matching
                    // identifier, and each message's channel layout is rewritten.
                    VBoxCanChannel[] can = DefaultAdasV2CanOutput.StaticTargets((byte)StaticTargets.Targets.Count, (byte)VBoxTargets.Targets.Count);
                    for (int i = 0; i < AllCanOutput.Count; i++) {
                      if (AllCanOutput[i].DefaultIdentifier == can[0].Identifier) {
                        for (int j = 0; j < can.Length; j++) {
                          List<ChannelNameAndLength> channels = new List<ChannelNameAndLength>(can[j].Signals.Length);
                          int sizeOfChannels = 0;
                          for (int signalNo = 0; signalNo < can[j].Signals.Length; signalNo++) {
                            channels.Add(new ChannelNameAndLength(can[j].Signals[signalNo].Signal.Name, can[j].Signals[signalNo].Signal.Length, can[j].Signals[signalNo].Description));
                            sizeOfChannels += can[j].Signals[signalNo].Signal.Length;
                          }
                          // Each message is padded to 64 bits. For example, signals of 32 and 16
                          // bits leave a 16-bit unused channel.
                          if (sizeOfChannels < 64) {
                            channels.Add(new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 64 - sizeOfChannels, Properties.VBoxCan.Unused));
                          }
                          AllCanOutput[i].SetChannels(channels);
                          newOutput.Add(AllCanOutput[i]);
                          // Moves to the next consecutive entry for the next default message. The
                          // break after the loop then ends the search.
                          i++;
                        } // static target can count
                        break;
                      }
                    }
                    if (newOutput.Count > 0) {
                      adasCanGroups.Add(new AdasV2CanGroup(Properties.BaseModulesResources.AdasCan_StaticTarget, newOutput, this.vbox as IRobotSetup));
                    }
                  }
                  break;
                case AdasModuleType.SignPosts:
                  if (SignPosts.SignPosts.Count > 0) {
                    newOutput.Clear();
                    // Sign post messages are all entries whose identifier lies between the first
                    // and last default sign post identifiers, inclusive.
                    foreach (var can in AllCanOutput.Where(c => c.DefaultIdentifier >= DefaultAdasV2CanOutput.SignPosts[0].Identifier && c.DefaultIdentifier <= DefaultAdasV2CanOutput.SignPosts[DefaultAdasV2CanOutput.SignPosts.Length - 1].Identifier)) {
                      newOutput.Add(can);
                    }
                    adasCanGroups.Add(new AdasV2CanGroup(Properties.BaseModulesResources.AdasCan_SignPost, newOutput, this.vbox as IRobotSetup));
                  }
                  break;
                case AdasModuleType.LinesSubject:
                  if (LineSettings.Lines.Count > 0) {
                    newOutput.Clear();
                    // Line messages depend on the line count, the subject's reference point count
                    // (at least 1) and the remote target count. Each message is looked up anywhere
                    // in AllCanOutput, so order does not matter here, and unmatched messages are
                    // left out.
                    VBoxCanChannel[] can = DefaultAdasV2CanOutput.Lines((byte)LineSettings.Lines.Count, (byte)Math.Max(SubjectVehicle.LineReferencePoints.Count, 1), (byte)VBoxTargets.Targets.Count);
                    for (int j = 0; j < can.Length; j++) {
                      for (int i = 0; i < AllCanOutput.Count; i++) {
                        if (can[j].Identifier == AllCanOutput[i].DefaultIdentifier) {
                          List<ChannelNameAndLength> channels = new List<ChannelNameAndLength>(can[j].Signals.Length);
                          for (int signalNo = 0; signalNo < can[j].Signals.Length; signalNo++) {
                            channels.Add(new ChannelNameAndLength(can[j].Signals[signalNo].Signal.Name, can[j].Signals[signalNo].Signal.Length, can[j].Signals[signalNo].Description));
                          }
                          AllCanOutput[i].SetChannels(channels);
                          newOutput.Add(AllCanOutput[i]);
                          break;
                        }
                      }
                    }
                    if (newOutput.Count > 0) {
                      adasCanGroups.Add(new AdasV2CanGroup(Properties.BaseModulesResources.AdasCan_Lines, newOutput, this.vbox as IRobotSetup));
                    }
                  }
                  break;
              }
            }
            break;
          case AdasMode.Target:
            // Target mode builds groups only when the total is not 2. The target-to-subject
            // messages are found from the end: the last matching identifier is located scanning
            // backwards, entries are collected backwards, and the list is reversed to restore
            // ascending order.
            if (TargetModeSettings.TotalNumberOfTargets != 2) {
              var can = DefaultAdasV2CanOutput.RemoteVBoxTargetToSubject(TargetModeSettings.TotalNumberOfTargets);
              for (int i = AllCanOutput.Count - 1; i >= 0; i--) {
                if (AllCanOutput[i].DefaultIdentifier == can[can.Length - 1].Identifier) {
                  for (int j = can.Length - 1; j >= 0; j--) {
                    List<ChannelNameAndLength> channels = new List<ChannelNameAndLength>(can[j].Signals.Length);
                    for (int signalNo = 0; signalNo < can[j].Signals.Length; signalNo++) {
                      channels.Add(new ChannelNameAndLength(can[j].Signals[signalNo].Signal.Name, can[j].Signals[signalNo].Signal.Length, can[j].Signals[signalNo].Description));
                    }
                    AllCanOutput[i].SetChannels(channels);
                    newOutput.Add(AllCanOutput[i]);
                    i--;
                  }
                  if (newOutput.Count > 0) {
                    newOutput.Reverse();
                    adasCanGroups.Add(new AdasV2CanGroup(Properties.BaseModulesResources.AdasCan_RemoteVboxTarget, newOutput, this.vbox as IRobotSetup));
                  }
                  break;
                }
              }
              // The same list is cleared and reused for the target-mode line messages, which are
              // looked up by identifier as in the subject line group.
              newOutput.Clear();
              {
                var ln = DefaultAdasV2CanOutput.LinesTargetMode((byte)lineSettings.Lines.Count, TargetModeSettings.TargetNumber);
                for (int j = 0; j < ln.Length; j++) {
                  for (int i = 0; i < AllCanOutput.Count; i++) {
                    if (ln[j].Identifier == AllCanOutput[i].DefaultIdentifier) {
                      List<ChannelNameAndLength> channels = new List<ChannelNameAndLength>(ln[j].Signals.Length);
                      for (int signalNo = 0; signalNo < ln[j].Signals.Length; signalNo++) {
                        channels.Add(new ChannelNameAndLength(ln[j].Signals[signalNo].Signal.Name, ln[j].Signals[signalNo].Signal.Length, ln[j].Signals[signalNo].Description));
                      }
                      AllCanOutput[i].SetChannels(channels);
                      newOutput.Add(AllCanOutput[i]);
                      break;
                    }
                  }
                }
              }
              if (newOutput.Count > 0) {
                adasCanGroups.Add(new AdasV2CanGroup(Properties.BaseModulesResources.AdasCan_Lines, newOutput, this.vbox as IRobotSetup));
              }
            }
            break;
        }

        // Every channel that was placed in no group is switched off. Channels in a group are
        // switched on only when AutoEnableCanTxIdentifiers is true.
        bool found = false;
        foreach (var can in AllCanOutput) {
          found = false;
          foreach (var group in adasCanGroups) {
            if (found) {
              break;
            }
            foreach (var output in group.Messages) {
              if (output.DefaultIdentifier == can.DefaultIdentifier && output.DefaultIsExtended == can.DefaultIsExtended) {
                if (AutoEnableCanTxIdentifiers ?? false) {
                  output.IsInUse = true;
                }
                found = true;
                break;
              }
            }
          }
          if (!found) {
            can.IsInUse = found;
          }
        }

        // Every message recorded as in use before the rebuild is switched back on if a new group
        // still contains it.
        foreach (var make in outputsInUse) {
          foreach (var group in adasCanGroups) {
            foreach (var output in group.Messages.Where(m => m.DefaultIdentifier == make.Identifier && m.DefaultIsExtended == make.Extended)) {
              output.IsInUse = true;
            }
          }
        }
        // Assigning a new collection raises the change that bindings and Adas_PropertyChanged
        // react to.
        CanOutputV2 = new ObservableCollection<AdasV2CanGroup>(adasCanGroups);
      }
    }

    /// <summary>
    /// Writes the stored mode for the current configuration into mode and reports whether one was
    /// found. The value starts at the enum cast from -1. For unsupported combinations it stays
    /// there, sometimes with a reason in msg. The branch is chosen by currentAdasModeNewFormat.
    /// </summary>
    private bool UpdateEepromAdasMode(AdasMode currentMode, int vboxTargetsCount, int staticTargetCount, int lineCount, int signPostCount, TargetSettings targetModeSettings, ref AdasMode_t mode, out string msg) {
      msg = "";
      mode.Value = unchecked((AdasMode_t.Modes)(-1));
      switch (currentAdasModeNewFormat) {
        case AdasMode.Off:
          mode.Value = AdasMode_t.Modes.Off;
          break;
        case AdasMode.Subject:
          switch (vboxTargetsCount) {
            case 0:
              // With no remote targets the unit stays Off unless static targets, lines or sign
              // posts exist. For example, one line on its own gives Subject.
              mode.Value = ((staticTargetCount + lineCount + signPostCount) == 0) ? AdasMode_t.Modes.Off : AdasMode_t.Modes.Subject;
              break;
            case 1:
              mode.Value = AdasMode_t.Modes.Subject;
              break;
            case 2:
              mode.Value = AdasMode_t.Modes.Subject_MultiTarget;
              break;
            case 3:
              mode.Value = AdasMode_t.Modes.Subject_TripleTarget;
              break;
            // Four or more remote targets keep the starting value, so the caller sees failure.
            default:
              msg = "Number of Remote VBOX targets defined exceeds maximum allowed.";
              break;
          }
          break;
        case AdasMode.Target:
          // A target number outside 1 to 3 matches no case and keeps the starting value, with msg
          // left empty.
          switch (targetModeSettings.TargetNumber) {
            case 1:
              switch (targetModeSettings.TotalNumberOfTargets) {
                case 1:
                  mode.Value = AdasMode_t.Modes.Target_1of1;
                  break;
                case 2:
                  mode.Value = AdasMode_t.Modes.Target_1of2;
                  break;
                case 3:
                  mode.Value = AdasMode_t.Modes.Target_1of3;
                  break;
                default:
                  msg = "Target settings -> Total number of targets exceeds maximum allowed";
                  break;
              }
              break;
            case 2:
              switch (targetModeSettings.TotalNumberOfTargets) {
                case 1:
                  msg = "Target settings -> Target number cannot be greater than total number of targets";
                  break;
                case 2:
                  mode.Value = AdasMode_t.Modes.Target_2of2;
                  break;
                case 3:
                  mode.Value = AdasMode_t.Modes.Target_2of3;
                  break;
                default:
                  msg = "Target settings -> Total number of targets exceeds maximum allowed";
                  break;
              }
              break;
            case 3:
              switch (targetModeSettings.TotalNumberOfTargets) {
                case 1:
                case 2:
                  msg = "Target settings -> Target number cannot be greater than total number of targets";
                  break;
                case 3:
                  mode.Value = AdasMode_t.Modes.Target_3of3;
                  break;
                default:
                  msg = "Target settings -> Total number of targets exceeds maximum allowed";
                  break;
              }
              break;
          }
          break;
      }
      // Success means any value other than the starting one, so Off counts as success.
      return mode.Value != unchecked((AdasMode_t.Modes)(-1));
    }

    /// <summary>
    /// A change to the remote targets updates, in order, the static side's count, the sync target
    /// choices, the logging control check and the CAN groups.
    /// </summary>
    private void VboxTargets_Targets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
      StaticTargets.NumberOfVboxTargetsInUse = VBoxTargets.Targets.Count;
      UpdateAvailableAdasSyncTargets();
      VBoxTargets.CheckIfCanControlTargetLoggingFromSubject();
      UpdateCan();
    }

    /// <summary>
    /// Lists sync targets 1 to N and adds AllTargets only when there are two or more. For example,
    /// three targets give 1, 2, 3, AllTargets, and no targets give an empty list.
    /// </summary>
    private void UpdateAvailableAdasSyncTargets() {
      AvailableAdasSyncTargets.Clear();
      for (byte i = 1; i <= VBoxTargets.Targets.Count; i++) {
        AvailableAdasSyncTargets.Add((AdasSyncTargetNumber)i);
      }
      if (AvailableAdasSyncTargets.Count > 1) {
        AvailableAdasSyncTargets.Add(AdasSyncTargetNumber.AllTargets);
      }
    }

    private void VehicleSettings_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      Summary.Content = GetSummary();  // Update summary.
    }

    private bool CanSendChannelsOverSerial(bool notUsed) => vbox.TotalChannelsBeingSentOverSerial < MelmevoCanModules.MaximumSerialCount && vbox.GetNumberOfCanChannelsBeingLogged().Item2 < MelmevoCanModules.MaximumSerialCount;

    private delegate string GetSummaryDelegate();

    /// <summary>
    /// Builds the separation-mode path from a raw mode word and flags. Unit type 107 supports both
    /// multi-target and three-target. Type 60 compares its firmware version against BaseModule
    /// thresholds, and any other type supports neither. The mode is decoded before the smoothing
    /// list and CAN output are built, because building CanOutput reads CurrentAdasMode.
    /// </summary>
    public Adas(
        VBoxModule vbox,
        Action checkLogEnabledStatus,
        ushort vehicleSeparationMode,
        bool isMultiTarget,
        float smoothingDistance,
        float speedThreshold,
        bool dataAtTarget,
        int vehicleSeparationModeEepromAddress,
        int vehicleSeparationMultiTargetModeEepromAddress,
        int laneDepartureNumberEepromAddress,
        List<StandardCanOutputChannel> canOutputs) {
      IsInitializing = true;
      ChangeColourCommand = new MelmevoCommand(ExecuteChangeColour, CanChangeColour);
      AllCanOutput = new List<StandardCanOutputChannel>();
      this.vbox = vbox;
      GetSummary = GetSummaryOldVersion;
      Summary = new Summary(Properties.BaseModulesResources.Adas, "", null);
      this.vehicleSeparationModeEepromAddress = vehicleSeparationModeEepromAddress;
      this.vehicleSeparationMultiTargetModeEepromAddress = vehicleSeparationMultiTargetModeEepromAddress;
      this.laneDepartureNumberEepromAddress = laneDepartureNumberEepromAddress;
      dataAtTargetRequired = dataAtTarget;

      if (vbox.UnitType == 107) {
        MultiTargetSupported = true;
        ThreeTargetSupported = true;
      } else if (this.vbox.UnitType == 60) {
        // Versions at or above Vb3i8KEeprom enable multi-target, and versions at or above
        // AdasThreeTargetModeAvailable enable three-target.
        MultiTargetSupported = vbox.Version.CompareTo(BaseModule.Vb3i8KEeprom) != -1;
        ThreeTargetSupported = vbox.Version.CompareTo(BaseModule.AdasThreeTargetModeAvailable) != -1;
      }
      SetAdasMode(isMultiTarget, vehicleSeparationMode);
      oldAdasMode = currentAdasMode;
      oldAdasSubMode = currentAdasSubMode;
      availableAdasSmoothingDistance = new ObservableCollection<float>();
      foreach (var distance in AvailableSmoothingDistanceInMetres) {
        availableAdasSmoothingDistance.Add(Convert.ToSingle(GpsUnitsConverter.DistanceMetresToUserUnits(distance, FormatOptions.Instance.Distance.Units)));
      }

      // smoothingDistance here is the parameter. It is kept only if its converted value is one of
      // the offered distances: 0.5 is kept, while 0.3 leaves the field at its default.
      if (AvailableAdasSmoothingDistance.Contains(Convert.ToSingle(GpsUnitsConverter.DistanceMetresToUserUnits(smoothingDistance, FormatOptions.Instance.Distance.Units)))) {
        this.smoothingDistance = smoothingDistance;
      }

      FormatOptions.Instance.Distance.PropertyChanged += (s, e) => {
        if (string.Equals(e.PropertyName, "Units")) {
          RaisePropertyChanged(nameof(AvailableAdasSmoothingDistance));
          RaisePropertyChanged(nameof(SmoothingDistance));
        }
      };
      this.speedThreshold = speedThreshold;
      AllCanOutput = new List<StandardCanOutputChannel>(canOutputs);
      foreach (StandardCanOutputChannel can in AllCanOutput) {
        // Any change on any channel marks this object modified. IsInUse changes also call
        // checkLogEnabledStatus when one was supplied.
        can.PropertyChanged += (s, e) => {
          ChannelPropertyHasChanged();
          if (string.Equals(e.PropertyName, nameof(StandardCanOutputChannel.IsInUse)) && checkLogEnabledStatus != null) {
            checkLogEnabledStatus();
          }
        };
      }
      // Rebuilds CanOutput for the decoded mode before the in-use flags are cleared below.
      GetCanOutput();
      bool isInUseActive = true;
      foreach (StandardCanOutputChannel allCan in AllCanOutput) {
        isInUseActive = true;
        // A channel belongs to the mode when CanOutput holds any channel with the same default
        // identifier. Every other channel gets ClearIsInUse.
        foreach (StandardCanOutputChannel canOuput in CanOutput.Where(c => c.DefaultIdentifier == allCan.DefaultIdentifier)) {
          isInUseActive = false;
          break;
        }
        if (isInUseActive) {
          allCan.ClearIsInUse();
        }
      }
      ApplyAdasMode = new MelmevoCommand(ExecuteApplyAdasMode, CanApplyAdasMode);
      Summary.Content = GetSummary();  // Update summary.
      // Cleared last, because the setup steps above can set it through the channel handlers.
      IsModified = false;
      IsInitializing = false;
    }

    public byte AngleSmoothingLevel {
      get {
        return angleSmoothingLevel;
      }
      set {
        if (angleSmoothingLevel != value) {
          angleSmoothingLevel = value;
          RaisePropertyChanged(nameof(AngleSmoothingLevel));
        }
      }
    }

    public ICommand ApplyAdasMode { get; set; }

    public ReadOnlyCollection<AdasMode> AvailableAdasModes {
      get {
        // Rebuilt on every read from the unit type and firmware version. The base list is Off, one
        // or single target, static point and lane departure. Unit type 107 gives Off, OneTarget,
        // TwoTarget, ThreeTarget, StaticPoint, LaneDeparture, MultiStaticPoint. Type 60 gets each
        // insert only when its version threshold is met. Other types lose lane departure, leaving
        // three entries.
        List<AdasMode> modes = new List<AdasMode> { AdasMode.Off, ThreeTargetSupported ? AdasMode.OneTarget : AdasMode.SingleTarget, AdasMode.StaticPoint, AdasMode.LaneDeparture };
        switch (vbox.UnitType) {
          case 60:
            if (vbox.Version.CompareTo(BaseModule.Vb3i8KEeprom) != -1) {
              modes.Insert(2, ThreeTargetSupported ? AdasMode.TwoTarget : AdasMode.MultiTarget);
            }
            if (vbox.Version.CompareTo(BaseModule.AdasMultiStaticPointModeAvailable) != -1) {
              modes.Add(AdasMode.MultiStaticPoint);
            }
            if (vbox.Version.CompareTo(BaseModule.AdasThreeTargetModeAvailable) != -1) {
              modes.Insert(3, AdasMode.ThreeTarget);
            }

            break;
          case 107:
            modes.Insert(2, ThreeTargetSupported ? AdasMode.TwoTarget : AdasMode.MultiTarget);
            modes.Add(AdasMode.MultiStaticPoint);
            modes.Insert(3, AdasMode.ThreeTarget);
            break;
          default:
            modes.Remove(AdasMode.LaneDeparture);
            break;
        }
        return new ReadOnlyCollection<AdasMode>(modes);
      }
    }
    public ObservableCollection<float> AvailableAdasSmoothingDistance {
      get {
        // Refilled in place on every read, so the same collection instance always shows the
        // offered distances in the current units.
        availableAdasSmoothingDistance.Clear();
        foreach (float distance in AvailableSmoothingDistanceInMetres) {
          availableAdasSmoothingDistance.Add(Convert.ToSingle(GpsUnitsConverter.DistanceMetresToUserUnits(distance, FormatOptions.Instance.Distance.Units)));
        }
        return availableAdasSmoothingDistance;
      }
    }

    public ReadOnlyCollection<string> AvailableAdasSubModes {
      get {
        List<string> modes = null;
        // Sub-mode choices for each mode. Off, StaticPoint and MultiStaticPoint have none and
        // return null. The order matters: PropertyHasChanged stores the lane departure position as
        // the lane number, and GetCanOutputThreeTarget picks its layout by position.
        switch (currentAdasMode) {
          case AdasMode.Off:
            return null;
          case AdasMode.SingleTarget:
          case AdasMode.OneTarget:
            modes = new List<string> { Properties.BaseModulesResources.Subject, Properties.BaseModulesResources.Target };
            break;
          case AdasMode.MultiTarget:
          case AdasMode.TwoTarget:
            modes = new List<string> { Properties.BaseModulesResources.Subject, Properties.BaseModulesResources.Target1, Properties.BaseModulesResources.Target2 };
            break;
          case AdasMode.StaticPoint:
          case AdasMode.MultiStaticPoint:
            return null;
          case AdasMode.LaneDeparture:
            modes = new List<string> { Properties.BaseModulesResources.Lane1, Properties.BaseModulesResources.Lane2, Properties.BaseModulesResources.Lane3 };
            break;
          case AdasMode.ThreeTarget:
            modes = new List<string> { Properties.BaseModulesResources.Subject, Properties.BaseModulesResources.Target1, Properties.BaseModulesResources.Target2, Properties.BaseModulesResources.Target3 };
            break;
          default:
            break;
        }
        return new ReadOnlyCollection<string>(modes);
      }
    }
    public ObservableCollection<StandardCanOutputChannel> CanOutput {
      get {
        // Created on first read when the field is null, so readers never get null.
        return canOutput ?? (canOutput = new ObservableCollection<StandardCanOutputChannel>());
      }
      private set {
        canOutput = value;
        RaisePropertyChanged(nameof(CanOutput));
      }
    }
    public AdasMode CurrentAdasMode {
      get {
        return currentAdasMode;
      }
      set {
        // Only an actual change resets the sub-mode, to the first one offered for the new mode, or
        // to null when there is none. Setting the sub-mode in turn rebuilds CanOutput and the
        // summary.
        if (value != currentAdasMode) {
          currentAdasMode = value;
          RaisePropertyChanged(nameof(CurrentAdasMode));
          var avlSubMode = AvailableAdasSubModes;
          RaisePropertyChanged(nameof(AvailableAdasSubModes));
          CurrentAdasSubMode = avlSubMode?[0];
        }
      }
    }

    public string CurrentAdasSubMode {
      get {
        return currentAdasSubMode;
      }
      set {
        // No equality check, so every assignment rebuilds CanOutput and the summary.
        currentAdasSubMode = value;
        RaisePropertyChanged(nameof(CurrentAdasSubMode));
        GetCanOutput();
        Summary.Content = GetSummary();  // Update summary.
      }
    }

    public bool DataAtTargetRequired {
      get {
        // Reports true only with three-target support, in one-target or single-target mode, with
        // the Subject sub-mode. In every other case the stored flag is hidden but kept.
        if (!ThreeTargetSupported || (CurrentAdasMode != AdasMode.SingleTarget && CurrentAdasMode != AdasMode.OneTarget) || !string.Equals(CurrentAdasSubMode, BaseModulesResources.Subject)) {
          return false;
        }
        return dataAtTargetRequired;
      }
      set {
        dataAtTargetRequired = value;
        RaisePropertyChanged(nameof(DataAtTargetRequired));
        Summary.Content = GetSummary();  // Update summary.
      }
    }

    public bool UseOldStyleSmoothing {
      get {
        // True when the firmware version is below AdasUseNewSmoothing, which is when CompareTo
        // gives -1.
        return vbox.Version.CompareTo(BaseModule.AdasUseNewSmoothing) == -1;
      }
    }
    public float SmoothingDistance {
      get {
        // Stored in metres and converted on every read and write. A change of units alters only
        // what is shown, not the stored value.
        return Convert.ToSingle(GpsUnitsConverter.DistanceMetresToUserUnits(smoothingDistance, FormatOptions.Instance.Distance.Units));
      }
      set {
        value = Convert.ToSingle(GpsUnitsConverter.DistanceUserUnitsToMetres(value, FormatOptions.Instance.Distance.Units));
        // Compared after conversion to metres, so assigning an equal distance expressed in other
        // units raises nothing.
        if (smoothingDistance != value) {
          smoothingDistance = value;
          RaisePropertyChanged(nameof(SmoothingDistance));
          Summary.Content = GetSummary();  // Update summary.
        }
      }
    }
    public byte SmoothingLevel {
      get {
        return smoothingLevel;
      }
      set {
        if (smoothingLevel != value) {
          smoothingLevel = value;
          RaisePropertyChanged(nameof(SmoothingLevel));
        }
      }
    }
    public AdasSmoothingMode SmoothingMode {
      get {
        return smoothingMode;
      }
      set {
        if (smoothingMode != value) {
          smoothingMode = value;
          RaisePropertyChanged(nameof(SmoothingMode));
          // Each preset fixes both levels: None gives 0 and 0, Low gives 5 and 0, and Medium gives
          // 5 and 4. Other values leave the levels as they were. Setting them through the
          // properties raises their own changes.
          switch (smoothingMode) {
            case AdasSmoothingMode.None:
              SmoothingLevel = 0;
              AngleSmoothingLevel = 0;
              break;
            case AdasSmoothingMode.Low:
              SmoothingLevel = 5;
              AngleSmoothingLevel = 0;
              break;
            case AdasSmoothingMode.Medium:
              SmoothingLevel = 5;
              AngleSmoothingLevel = 4;
              break;
          }
        }
      }
    }
    public float SpeedThreshold {
      get {
        return speedThreshold;
      }
      set {
        // Uses a tolerance of 1e-05, so float rounding alone does not count as a change.
        if (Melmevo.Core.Maths.Compare(speedThreshold, value, 1e-05) != ValueIs.Equal) {
          speedThreshold = value;
          RaisePropertyChanged(nameof(SpeedThreshold));
          Summary.Content = GetSummary();  // Update summary.
        }
      }
    }
    public StaticTargetSettings StaticTargets {
      get {
        return staticTargets;
      }
      set {
        staticTargets = value;
        RaisePropertyChanged(nameof(StaticTargets));
      }
    }
    public Summary Summary {
      get;
      private set;
    }
    public bool IsModified {
      get;
      private set;
    }
    private bool IsInitializing {
      get;
      set;
    }
    private bool MultiTargetSupported {
      get;
      set;
    }

    public bool ThreeTargetSupported {
      get;
      private set;
    }

    private ObservableCollection<float> availableAdasSmoothingDistance = new ObservableCollection<float>();
    private ObservableCollection<StandardCanOutputChannel> canOutput = new ObservableCollection<StandardCanOutputChannel>();

    /// <summary>
    /// Called by the channel handlers that the separation-mode constructor attaches.
    /// </summary>
    public void ChannelPropertyHasChanged() {
      IsModified = true;
    }

    /// <summary>
    /// Encodes mode and sub-mode for the two EEPROM locations. mode is 1 only for two-target or
    /// multi-target, otherwise 0. subMode is one flag word per mode, picked by the sub-mode string;
    /// a string that matches nothing keeps the mode's starting value. Lane departure adds a lane
    /// bit: Lane2 gives 0x0010 | 0x0040 = 0x0050, Lane3 gives 0x0090, and Lane1 stays 0x0010.
    /// SetAdasMode decodes these words.
    /// </summary>
    public void GetAdasMode(AdasMode adasMode, string adasSubMode, out byte mode, out short subMode) {
      mode = (byte)((adasMode == AdasMode.TwoTarget || adasMode == AdasMode.MultiTarget) ? 1 : 0);

      subMode = 1;
      switch (adasMode) {
        case AdasMode.Off:
          subMode = 0x0001;
          break;
        case AdasMode.ThreeTarget:
          subMode = 0x0200; // 3t masks out short base
          // Target1 and Target2 exclude each other. The separate Target3 test overrides whatever
          // value was set before it.
          if (string.Equals(adasSubMode, BaseModulesResources.Target1)) {
            subMode = 0x0400;
          } else if (string.Equals(adasSubMode, BaseModulesResources.Target2)) {
            subMode = 0x0800;
          }
          if (string.Equals(adasSubMode, BaseModulesResources.Target3)) {
            subMode = 0x1000;
          }
          break;
        case AdasMode.TwoTarget:
        case AdasMode.MultiTarget:
          if (string.Equals(adasSubMode, BaseModulesResources.Subject)) {
            subMode = 0x0004;
          } else if (string.Equals(adasSubMode, BaseModulesResources.Target1)) {
            subMode = 0x0002;
          } else if (string.Equals(adasSubMode, BaseModulesResources.Target2)) {
            subMode = 0x0020;
          }
          break;
        case AdasMode.OneTarget:
        case AdasMode.SingleTarget:
          if (string.Equals(adasSubMode, BaseModulesResources.Subject)) {
            subMode = 0x0004;
          } else if (string.Equals(adasSubMode, BaseModulesResources.Target)) {
            subMode = 0x0002;
          }
          break;
        case AdasMode.StaticPoint:
          subMode = 0x0008;
          break;
        case AdasMode.MultiStaticPoint:
          subMode = 0x0100; // multi static
          break;
        case AdasMode.LaneDeparture:
          subMode = 0x0010;
          if (string.Equals(adasSubMode, BaseModulesResources.Lane2)) {
            subMode = (short)(subMode | 0x0040);
          } else if (string.Equals(adasSubMode, BaseModulesResources.Lane3)) {
            subMode = (short)(subMode | 0x0080);
          }
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// A vbox without IAdasV2 gets the separation-mode signals for mode Off. Any other vbox gets
    /// the signals of the V2 groups.
    /// </summary>
    public Collection<CanFullSignal> GetCanSignals(bool onlySignalsInuse = false) {
      if (!(vbox is IAdasV2)) {
        return GetCanSignals(AdasMode.Off, "");
      }

      return GetV2CanSignals(onlySignalsInuse);
    }

    /// <summary>
    /// For each output message, the first default message with the same identifier supplies the
    /// signals, and channels are walked in step with index j. A named channel clones signal j,
    /// renames it with '-' replaced by '_' and '#' by 'x', and takes the output's identifier and
    /// extended flag. An unused channel skips as many default signals as its bits cover. For
    /// example, a 16-bit unused channel spanning two 8-bit signals advances j by two.
    /// </summary>
    public Collection<CanFullSignal> GetV2CanSignals(bool onlySignalsInuse) {
      Collection<CanFullSignal> outputCanSignals = new Collection<CanFullSignal>();
      foreach (var canMessages in this.CanOutputV2) {
        foreach (StandardCanOutputChannel output in canMessages.Messages.Where(o => !onlySignalsInuse || o.IsInUse)) {
          foreach (VBoxCanChannel allCan in DefaultAdasV2CanOutput.AllCan.Where(allCan => allCan.Identifier == output.DefaultIdentifier)) {
            //output.Channels is a list of signals in message which maps 1-1 to the canMessage signal (though it may ignore unused signals)...
            int j = 0;
            foreach (ChannelNameAndLength channel in output.Channels) {
              if (!string.Equals(channel.Name, "unused", StringComparison.InvariantCultureIgnoreCase)) {
                var signal = (CanFullSignal)allCan.Signals[j].Signal.Clone();
                signal.Name = channel.Name.Replace('-', '_').Replace('#', 'x');
                signal.IsExtended = output.IsExtended;
                signal.Identifier = (int)output.Identifier;
                outputCanSignals.Add(signal);
              } else {
                // An unused channel found after the default signals are exhausted ends the walk
                // for this message.
                if (j >= allCan.Signals.Length) {
                  break;
                }
                int sizeLeft = channel.Length - allCan.Signals[j].Signal.Length;
                while (sizeLeft > 0) {
                  j++;
                  if (j >= allCan.Signals.Length) {
                    break;
                  }
                  sizeLeft -= allCan.Signals[j].Signal.Length;
                }
              }
              j++;
            }
            break;
          }
        }
      }

      return outputCanSignals;
    }

    /// <summary>
    /// Builds the separation-mode signal list. For each in-use output, each channel is matched by
    /// display name against the default signals for its identifier under CurrentAdasMode, then
    /// cloned and given the output's identifier and extended flag. The mode and subMode arguments
    /// only affect the start-bit adjustment below.
    /// </summary>
    public Collection<CanFullSignal> GetCanSignals(AdasMode mode, string subMode) {
      Collection<CanFullSignal> outputCanSignals = new Collection<CanFullSignal>();
      foreach (StandardCanOutputChannel output in CanOutput.Where(i => i.IsInUse)) {
        foreach (ChannelNameAndLength channel in output.Channels) {

          foreach (VBoxCanInformation vBoxAllCan in DefaultAdasCanOutput.GetDefault((int)output.DefaultIdentifier, CurrentAdasMode).Signals.Where(s => string.Equals(s.DisplayName, channel.Name))) {
            CanFullSignal outputSignal = (CanFullSignal)vBoxAllCan.Signal.Clone();
            outputSignal.IsExtended = output.IsExtended;
            outputSignal.Identifier = (int)output.Identifier;

            // In the Target3 layout that GetCanOutputThreeTarget sets for 0x030F, Status_tg2
            // follows 32 + 8 + 8 bits, so its start bit is moved to match.
            if (output.DefaultIdentifier == 0x030F && mode == AdasMode.ThreeTarget && string.Equals(subMode, BaseModulesResources.Target3) && string.Equals(outputSignal.Name, DefaultAdasChannelsDisplayNames.Status_tg2)) {
              outputSignal.StartBit = 0x30; // 48;
            }

            outputCanSignals.Add(outputSignal);
          }
        }
      }
      return outputCanSignals;
    }
    /// <summary>
    /// Copies a changed property into the caller's separation-mode EEPROM fields and marks the
    /// object modified. A mode change re-encodes both words. Lane departure also stores the
    /// sub-mode's position as the lane number: Lane1 is 0, Lane2 is 1 and Lane3 is 2.
    /// Data-at-target becomes -1 when true and 0 when false. Any unlisted name throws, so every
    /// property this class raises must appear here.
    /// </summary>
    public void PropertyHasChanged(
        ref ushort vehicleSeparationMode,
        ref byte isMultiTargetMode,
        ref uint laneDepartureNumber,
        ref byte smoothingLevel,
        ref byte angleSmoothingLevel,
        ref float speedThreshold,
        ref float smoothingDistance,
        ref sbyte dataAtTarget,
        PropertyChangedEventArgs e) {
      switch (e.PropertyName) {
        case nameof(CurrentAdasMode):
        case nameof(CurrentAdasSubMode):
          GetAdasMode(currentAdasMode, currentAdasSubMode, out byte currentMode, out short currentSubMode);
          isMultiTargetMode = currentMode;
          vehicleSeparationMode = Convert.ToUInt16(currentSubMode);
          if (currentAdasMode == AdasMode.LaneDeparture) {
            laneDepartureNumber = (uint)AvailableAdasSubModes.IndexOf(currentAdasSubMode);
          }
          IsModified = true;
          break;
        case nameof(SmoothingLevel):
          smoothingLevel = this.SmoothingLevel;
          IsModified = true;
          break;
        case nameof(AngleSmoothingLevel):
          angleSmoothingLevel = AngleSmoothingLevel;
          IsModified = true;
          break;
        case nameof(SpeedThreshold):
          speedThreshold = SpeedThreshold;
          IsModified = true;
          break;
        case nameof(SmoothingDistance):
          // Read back through the user-unit property and converted, which gives the stored metre
          // value.
          smoothingDistance = Convert.ToSingle(GpsUnitsConverter.DistanceUserUnitsToMetres(SmoothingDistance, FormatOptions.Instance.Distance.Units));
          IsModified = true;
          break;
        case nameof(DataAtTargetRequired):
          dataAtTarget = DataAtTargetRequired ? (sbyte)-1 : (sbyte)0;
          IsModified = true;
          break;
        case nameof(SmoothingMode):
        case nameof(AvailableAdasSubModes):
        case nameof(CanOutput):
        case "IsSubject":
        case nameof(CanOutputV2):
        case nameof(AvailableAdasSmoothingDistance):
        case nameof(CurrentAdasModeNewFormat):
        case "Modules":
          IsModified = true;
          break;
        default:
          throw new ArgumentException("Unrecognised property name in class Adas - " + e.PropertyName);
      }
    }

    /// <summary>
    /// Decodes a stored mode word and multi-target flag into CurrentAdasMode and
    /// CurrentAdasSubMode. The mask keeps only the bits the unit's support level understands:
    /// 0x1F3F with three-target support, 0x13F with multi static point firmware, and 0x3F
    /// otherwise. Each mask clears the lane bits 0xC0, which are read from the unmasked word. For
    /// example, 0x0050 masks to 0x0010, which is lane departure, and 0x0050 &amp; 0xC0 is 0x40,
    /// which is Lane2.
    /// </summary>
    public void SetAdasMode(bool isMultiTarget, ushort vehicleSeparationMode) {
      ushort vehicleSeparationModeWithMask = vehicleSeparationMode;
      if (ThreeTargetSupported) {
        vehicleSeparationModeWithMask &= 0x1F3F; // Remove extraneous information, mask of 1F3F ensures first six bits are off.
      } else {
        if (vbox.Version.CompareTo(BaseModule.AdasMultiStaticPointModeAvailable) != -1) {
          vehicleSeparationModeWithMask = (ushort)(vehicleSeparationMode & 0x13F); // Remove extraneous information, mask of 13F ensures first six bits are off.
        } else {
          vehicleSeparationModeWithMask = (ushort)(vehicleSeparationMode & 0x3F); // Remove extraneous information, mask of 3F ensures first six bits are off.
        }
      }

      switch (vehicleSeparationModeWithMask) {
        case 0x0002: // Target 1 or Target
        case 0x0004: // Subject
        case 0x0020: // Target 2 or Target
          // The multi-target flag counts only when the unit supports multi-target, and
          // three-target support selects the OneTarget and TwoTarget names. For example, 0x0020
          // with the flag set on a three-target unit gives TwoTarget with Target2.
          CurrentAdasMode = (MultiTargetSupported && isMultiTarget) ? (ThreeTargetSupported ? AdasMode.TwoTarget : AdasMode.MultiTarget) : (ThreeTargetSupported ? AdasMode.OneTarget : AdasMode.SingleTarget);
          switch (vehicleSeparationModeWithMask) {
            case 0x0002:
              CurrentAdasSubMode = currentAdasMode == AdasMode.MultiTarget || currentAdasMode == AdasMode.TwoTarget ? BaseModulesResources.Target1 : BaseModulesResources.Target;
              break;
            case 0x0004:
              CurrentAdasSubMode = BaseModulesResources.Subject;
              break;
            case 0x0020:
              CurrentAdasSubMode = currentAdasMode == AdasMode.MultiTarget || currentAdasMode == AdasMode.TwoTarget ? BaseModulesResources.Target2 : BaseModulesResources.Target;
              break;
          }
          break;
        case 0x0008: // Static point
          CurrentAdasMode = AdasMode.StaticPoint;
          break;
        case 0x0010: // Lane departure
          CurrentAdasMode = AdasMode.LaneDeparture;
          switch ((vehicleSeparationMode & 0xC0)) {
            case 0x0040: // lane type number 2
              CurrentAdasSubMode = BaseModulesResources.Lane2;
              break;
            case 0x0080: // lane type number 3
              CurrentAdasSubMode = BaseModulesResources.Lane3;
              break;
            default:  // lane type number 1
              CurrentAdasSubMode = BaseModulesResources.Lane1;
              break;
          }
          break;
        case 0x0100: // Multi static point
          CurrentAdasMode = AdasMode.MultiStaticPoint;
          break;
        case 0x0200: // subject 3t
        case 0x0400: // target 1 3t
        case 0x0800: // target 2 3t
        case 0x1000: // target 3 3t
          if (ThreeTargetSupported) {
            CurrentAdasMode = AdasMode.ThreeTarget;
            switch (vehicleSeparationModeWithMask) {
              case 0x0200:
                CurrentAdasSubMode = BaseModulesResources.Subject;
                break;
              case 0x0400:
                CurrentAdasSubMode = BaseModulesResources.Target1;
                break;
              case 0x0800:
                CurrentAdasSubMode = BaseModulesResources.Target2;
                break;
              case 0x1000:
                CurrentAdasSubMode = BaseModulesResources.Target3;
                break;
            }
          } else {
            CurrentAdasMode = AdasMode.Off;
          }
          break;
        default:
          CurrentAdasMode = AdasMode.Off;
          break;
      }
    }

    internal void Create() {
    }

    /// <summary>
    /// Shared handler for this object's own changes and for the children's changes. A change named
    /// Summary refreshes the summary text. Every name except the survey ones and ForceUpdate marks
    /// the object modified.
    /// </summary>
    private void Adas_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      if (string.Equals(e.PropertyName, nameof(Summary))) {
        Summary.Content = GetSummary();
      }
      switch (e.PropertyName) {
        case nameof(SurveyMode):
        case nameof(SurveyModeData):
        case "ForceUpdate":
          break;
        default:
          IsModified = true;
          break;
      }
    }
    /// <summary>
    /// An RCF load applies synchronously on the caller's thread. An interactive change runs on a
    /// worker task so the unit traffic does not block the UI.
    /// </summary>
    private void ApplyVehicleSeparationModeSettings(bool fromRcf) {
      if (fromRcf) {
        ApplyVehicleSeparationModeSettingsMethod(fromRcf);
      } else {
        Task.Factory.StartNew(() => ApplyVehicleSeparationModeSettingsMethod(fromRcf));
      }
    }
    /// <summary>
    /// Writes the separation-mode settings to the unit and resynchronises. The unlock is tried
    /// twice at most, and the negated result is passed as the unlock flag to each write. The mode
    /// byte is written first, and the sub-mode word only if that write succeeded; each is mirrored
    /// into the original EEPROM copy on success. When both succeed and the mode is not Off, the
    /// branches below reload on their own terms. Otherwise the EEPROM is reloaded and the unit
    /// locked at the end.
    /// </summary>
    private void ApplyVehicleSeparationModeSettingsMethod(bool fromRcf) {
      vbox.IsBusy = true;

      bool alreadyUnlocked = vbox.Port.Unlock_StandardProtocol(false);

      if (!alreadyUnlocked) {
        alreadyUnlocked = vbox.Port.Unlock_StandardProtocol(false);
      }

      GetAdasMode(CurrentAdasMode, CurrentAdasSubMode, out byte mode, out short subMode);

      // Interactive changes first switch off the current ADAS outputs and module channels, so the
      // new mode starts with none selected.
      if (!fromRcf) {
        // Remove current outputs.
        foreach (StandardCanOutputChannel canOutput in CanOutput) {
          if (canOutput.IsInUseEnabled) {
            canOutput.IsInUse = false;
          }
        }
        if (Application.Current != null) { // CanModules.Modules.Where(m...) Breaks when Application is null - Line 130 in MelmevoCanModules
          // Module channels are changed on the UI dispatcher when an application exists, and
          // directly otherwise.
          Application.Current.Dispatcher.Invoke(() => DisableAdasModuleLogAndSerial(vbox.CanModules));
        } else {
          DisableAdasModuleLogAndSerial(vbox.CanModules);
        }
      }

      // Needs to go out onto VBOX to make sure bandwith condition occurs, but if it doesn't
      // get a notification it never happens because code freezes at ConfirmChangesToUnit
      if (vbox.CanModules.IsModified) {
        vbox.UpdateNewCanInformation(!alreadyUnlocked);
      }

      bool reload = true;

      if (vbox.Port.UploadToUnit_StandardProtocol(vehicleSeparationMultiTargetModeEepromAddress, new List<byte> { mode }, !alreadyUnlocked)) {
        vbox.SetOriginalEeprom(vehicleSeparationMultiTargetModeEepromAddress, new List<byte> { mode });
        // The sub-mode word is written low byte first, so 0x0050 goes out as 0x50, 0x00.
        if (vbox.Port.UploadToUnit_StandardProtocol(vehicleSeparationModeEepromAddress, new List<byte> { (byte)subMode, (byte)(subMode >> 8) }, !alreadyUnlocked)) {
          vbox.SetOriginalEeprom(vehicleSeparationModeEepromAddress, new List<byte> { (byte)subMode, (byte)(subMode >> 8) });

          CommandHelper.RefreshCommands();
          // The CAN bus is rescanned after both writes, before the mode is read back through the
          // unit's IAdas view.
          vbox.ScanCanBus(true, false); // Scan CAN modules due to VMX-4565.

          IAdas adas = (IAdas)vbox;
          if (adas.Adas.CurrentAdasMode != AdasMode.Off) {
            reload = false;
            // For interactive changes with outputs, the user is offered logging of the ADAS
            // channels. Declining, or an RCF load, leads to the reload branch below.
            if (!fromRcf && adas.Adas.CanOutput.Count > 0 && vbox.ShowMessageBoxAlwaysOnTop(Properties.BaseModulesResources.EnableLoggingAdasChannels + Environment.NewLine + Properties.BaseModulesResources.VciWarning, Properties.BaseModulesResources.Information, MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes) == MessageBoxResult.Yes) {
              bool error = false;
              // An output that cannot be enabled and is not already in use counts as an error. The
              // module channels below follow the same rule.
              foreach (StandardCanOutputChannel canOuput in adas.Adas.CanOutput) {
                if (canOuput.IsInUseEnabled) {
                  canOuput.IsInUse = true;
                } else if (!canOuput.IsInUse) {
                  error = true;
                }
              }

              if (Application.Current != null) {
                Application.Current.Dispatcher.Invoke(() => error |= EnableAdasModuleLogAndSerial(vbox.CanModules));
              } else {
                error |= EnableAdasModuleLogAndSerial(vbox.CanModules);
              }

              foreach (CanBaseModule module in vbox.CanModules.Modules.Where(m => m.UnitType == 63 || m.UnitType == 85 || m.UnitType == 87)) {
                foreach (CanModuleChannel channel in module.Channels) {
                  if (channel.IsLoggingEnabled) {
                    if (!channel.IsBeingLogged) {
                      channel.IsBeingLogged = true;
                    }
                    if (channel.IsSerialEnabled) {
                      channel.IsBeingSentOverSerial = true;
                    }
                  } else if (!channel.IsBeingLogged) {
                    error = true;
                  }
                }
              }

              // On error the user is told and, after a short pause, the EEPROM is reloaded and the
              // unit locked.
              if (error) {
                vbox.ShowMessageBoxAlwaysOnTop(Properties.BaseModulesResources.UnableToLogAllChannels + Environment.NewLine +
                    Properties.BaseModulesResources.LoggingExceedsMaximumThreshold + Environment.NewLine +
                    Properties.BaseModulesResources.PleaseSelectRequiredChannelsToLog, Properties.BaseModulesResources.Information, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                System.Threading.Thread.Sleep(500);
                vbox.IsBusy = true;

                vbox.ReloadEeprom();
                vbox.Port.Lock_StandardProtocol();
                vbox.IsBusy = false;
              } else if (vbox.CanModules.IsModified) {
                vbox.UpdateNewCanInformation(!alreadyUnlocked);
                VBoxModule.CheckSerialAndCanBusBandWidthUsage(vbox.UnitType, vbox.VBoxCan, adas, vbox.CanModules, vbox as ICanPassThrough, vbox as IInternalAnalogueToDigital, vbox.LogOptions, CanBusType.Melmevo);
                vbox.ReloadEeprom();
                vbox.Port.Lock_StandardProtocol();
                vbox.IsBusy = false;
              } else {
                vbox.IsBusy = false;
              }
            } else {
              vbox.IsBusy = true;
              vbox.ReloadEeprom();
              vbox.Port.Lock_StandardProtocol();
              // An RCF load leaves busy set at this point.
              if (!fromRcf) {
                vbox.IsBusy = false;
              }
            }
          } else {
            // Update Serial and CAN bandwidth.
            VBoxModule.CheckSerialAndCanBusBandWidthUsage(vbox.UnitType, vbox.VBoxCan, vbox as IAdas, vbox.CanModules, vbox as ICanPassThrough, vbox as IInternalAnalogueToDigital, vbox.LogOptions, CanBusType.Melmevo);
          }

        } else {
          vbox.ShowMessageBoxAlwaysOnTop("Failed to set vehicleSeparationModeEepromAddress", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
        }
      } else {
        vbox.ShowMessageBoxAlwaysOnTop("Failed to set vehicleSeparationMultiTargetModeEepromAddress", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
      }

      // Reached when a write failed or when the mode that was read back is Off.
      if (reload) {
        vbox.IsBusy = true;
        vbox.ReloadEeprom();

        vbox.Port.Lock_StandardProtocol();
      }

      if (!fromRcf) {
        vbox.IsBusy = false;
      }
    }

    /// <summary>
    /// The apply command is enabled while the mode or sub-mode differs from the oldAdasMode and
    /// oldAdasSubMode baseline.
    /// </summary>
    private bool CanApplyAdasMode(object param) {
      return oldAdasMode != currentAdasMode || oldAdasSubMode != currentAdasSubMode;
    }

    /// <summary>
    /// For modules of unit types 63, 85 and 87, every channel stops being sent over serial, and
    /// channels with logging enabled stop being logged.
    /// </summary>
    private void DisableAdasModuleLogAndSerial(MelmevoCanModules canModules) {
      foreach (CanBaseModule module in canModules.Modules.Where(m => m.UnitType == 63 || m.UnitType == 85 || m.UnitType == 87)) {
        foreach (CanModuleChannel channel in module.Channels) {
          channel.IsBeingSentOverSerial = false;
          if (channel.IsLoggingEnabled) {
            channel.IsBeingLogged = false;
          }
        }
      }
    }

    /// <summary>
    /// The reverse of DisableAdasModuleLogAndSerial for the same unit types. Channels with logging
    /// enabled are logged, and also sent over serial where serial is enabled. A channel without
    /// logging enabled that is not being logged reports an error.
    /// </summary>
    private bool EnableAdasModuleLogAndSerial(MelmevoCanModules canModules) {
      bool error = false;
      foreach (CanBaseModule module in canModules.Modules.Where(m => m.UnitType == 63 || m.UnitType == 85 || m.UnitType == 87)) {
        foreach (CanModuleChannel channel in module.Channels) {
          if (channel.IsLoggingEnabled) {
            if (!channel.IsBeingLogged) {
              channel.IsBeingLogged = true;
            }
            if (channel.IsSerialEnabled) {
              channel.IsBeingSentOverSerial = true;
            }
          } else if (!channel.IsBeingLogged) {
            error = true;
          }
        }
      }
      return error;
    }

    private void ExecuteApplyAdasMode(object param) {
      // A bool parameter marks an RCF load. Any other parameter counts as an interactive change.
      bool fromRcf = param is bool ? (bool)param : false;
      ExecuteSetVehicleSeparationMode(fromRcf);
    }

    /// <summary>
    /// While the unit is busy, an interactive apply is deferred. VboxPropertyChanged waits for
    /// IsBusy to turn false and then applies once.
    /// </summary>
    private void ExecuteSetVehicleSeparationMode(bool fromRcf) {
      if (fromRcf || !vbox.IsBusy) {
        ApplyVehicleSeparationModeSettings(fromRcf);
      } else {
        vbox.PropertyChanged += VboxPropertyChanged;
      }
    }

    /// <summary>
    /// Replaces CanOutput with the channels for the current mode and sub-mode, then refreshes
    /// command states. Two-target and multi-target use the subject layout only when the sub-mode is
    /// the first one listed. Single target, one target and static point share one layout. Modes
    /// with no case leave CanOutput unchanged.
    /// </summary>
    private void GetCanOutput() {
      switch (CurrentAdasMode) {
        case AdasMode.Off:
          CanOutput = new ObservableCollection<StandardCanOutputChannel>();
          break;
        case AdasMode.LaneDeparture:
          CanOutput = GetCanOutputLaneDeparture();
          break;
        case AdasMode.MultiStaticPoint:
          CanOutput = GetCanOutputMultiStaticPoint();
          break;
        case AdasMode.MultiTarget:
        case AdasMode.TwoTarget:
          CanOutput = GetCanOutputMultiTarget(CurrentAdasSubMode == AvailableAdasSubModes[0]); // The first subMode is the Subject.
          break;
        case AdasMode.SingleTarget:
        case AdasMode.StaticPoint:
        case AdasMode.OneTarget:
          CanOutput = new ObservableCollection<StandardCanOutputChannel>(GetCanOutputSingleTarget());
          break;
        case AdasMode.ThreeTarget:
          CanOutput = GetCanOutputThreeTarget(CurrentAdasSubMode);
          break;
        default:
          break;
      }
      CommandHelper.RefreshCommands();
    }

    /// <summary>
    /// Lane departure uses identifiers up to 0x030D, each split into two 32-bit channels. Firmware
    /// 2.1.0 or later adds 0x030E to 0x0310 for the rear values.
    /// </summary>
    private ObservableCollection<StandardCanOutputChannel> GetCanOutputLaneDeparture() {
      List<StandardCanOutputChannel> output = new List<StandardCanOutputChannel>();
      foreach (var can in AllCanOutput.Where(i => i.DefaultIdentifier <= 0x030D)) {
        output.Add(can);
        switch (can.DefaultIdentifier) {
          case 0x030A:
            can.SetChannels(
              new List<ChannelNameAndLength>() {
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Range_FL, 32, Properties.AdasCanOutput.Range_FL),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Range_FR, 32, Properties.AdasCanOutput.Range_FR)
              }
              );
            break;
          case 0x030B:
            can.SetChannels(
              new List<ChannelNameAndLength>() {
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Lat_Spd_FL_kmh, 32, Properties.AdasCanOutput.LatSpd_FL),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Status, 32, Properties.AdasCanOutput.LaneDepartureStatus)
              }
              );
            break;
          case 0x030C:
            can.SetChannels(
              new List<ChannelNameAndLength>() {
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.TTC_FL, 32, Properties.AdasCanOutput.TTC_FL),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Lat_Spd_FR_kmh, 32, Properties.AdasCanOutput.LatSpd_FR)
              }
              );
            break;
          case 0x030D:
            can.SetChannels(
              new List<ChannelNameAndLength>() {
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.TTC_FR, 32, Properties.AdasCanOutput.TTC_FR),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Angle, 32, Properties.AdasCanOutput.LaneDepartureAngle)
              }
              );
            break;
        }
      }
      if (vbox.Version.CompareTo(new Version(2, 1, 0)) != -1) {

        foreach (var can in AllCanOutput.Where(i => i.DefaultIdentifier >= 0x030E && i.DefaultIdentifier <= 0x0310)) {
          output.Add(can);
          switch (can.DefaultIdentifier) {
            case 0x030E:
              can.SetChannels(
                new List<ChannelNameAndLength>() {
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Range_RL, 32, Properties.AdasCanOutput.Range_RL),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Range_RR, 32, Properties.AdasCanOutput.Range_RR)
                }
                );
              break;
            case 0x030F:
              can.SetChannels(
                new List<ChannelNameAndLength>() {
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatSpd_RL_kmh, 32, Properties.AdasCanOutput.LatSpd_RL),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatSpd_RR_kmh, 32, Properties.AdasCanOutput.LatSpd_RR)
                }
                );
              break;
            case 0x0310:
              can.SetChannels(
                new List<ChannelNameAndLength>() {
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.TTC_RL, 32, Properties.AdasCanOutput.TTC_RL),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.TTC_RR, 32, Properties.AdasCanOutput.TTC_RR)
                }
                );
              break;
          }
        }
      }
      return new ObservableCollection<StandardCanOutputChannel>(output);
    }

    /// <summary>
    /// Even identifiers carry ID, range, lateral range and longitudinal range as four 16-bit
    /// channels. Odd identifiers carry TTC and angle plus 32 unused bits. The point number comes
    /// from the identifier: 0x030A and 0x030B give point 1, 0x0312 gives 5 and 0x0315 gives 6.
    /// </summary>
    private ObservableCollection<StandardCanOutputChannel> GetCanOutputMultiStaticPoint() {
      List<StandardCanOutputChannel> output = new List<StandardCanOutputChannel>();
      foreach (var can in AllCanOutput.Where(i => i.DefaultIdentifier <= 0x0312 || i.DefaultIdentifier == 0x0315)) {
        output.Add(can);
        if (can.DefaultIdentifier % 2 == 0) {
          can.SetChannels(
            new List<ChannelNameAndLength>() {
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.ID + (can.DefaultIdentifier - 0x0308u) / 2, 16, Properties.AdasCanOutput.ID),
                  new ChannelNameAndLength("Range" + (can.DefaultIdentifier - 0x0308u) / 2 + " metres", 16, Properties.AdasCanOutput.Range),
                  new ChannelNameAndLength("Lat_Range" + (can.DefaultIdentifier - 0x0308u) / 2 + " metres", 16, Properties.AdasCanOutput.Lat_Range),
                  new ChannelNameAndLength("Lng_Range" + (can.DefaultIdentifier - 0x0308u) / 2 + " metres", 16, Properties.AdasCanOutput.Lng_Range)
            }
            );
        } else {
          can.SetChannels(
            new List<ChannelNameAndLength>() {
                  new ChannelNameAndLength("TTC" + (can.DefaultIdentifier - 0x0309u) / 2 + " (sec)", 16, Properties.AdasCanOutput.TTC),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Angle + (can.DefaultIdentifier - 0x0309u) / 2 + " (degrees)", 16, Properties.AdasCanOutput.Angle),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 32, Properties.VBoxCan.Unused)
            }
            );
        }
      }

      return new ObservableCollection<StandardCanOutputChannel>(output);
    }

    /// <summary>
    /// The subject side gets the single-target layout without 0x0325, followed by 0x0317 to 0x0321,
    /// 0x0325 and 0x0326. This way 0x0325 appears once, after the single-target part. Target
    /// sub-modes get no outputs.
    /// </summary>
    private ObservableCollection<StandardCanOutputChannel> GetCanOutputMultiTarget(bool isSubject) {
      List<StandardCanOutputChannel> output = isSubject ? GetCanOutputSingleTarget(0x0325) : new List<StandardCanOutputChannel>();
      if (isSubject) {
        foreach (var can in AllCanOutput.Where(i => (i.DefaultIdentifier >= 0x0317 && i.DefaultIdentifier <= 0x0321) || i.DefaultIdentifier == 0x0325 || i.DefaultIdentifier == 0x0326)) {
          output.Add(can);
        }
      }

      return new ObservableCollection<StandardCanOutputChannel>(output);
    }

    /// <summary>
    /// Picks identifiers up to 0x0312 plus 0x0315, 0x0316 and 0x0325, drops any listed in
    /// idsToIgnore, and sets each message's channel layout. 0x0325 has no case and keeps its
    /// channels. Each layout fills 64 bits, for example 32 + 8 + 24 for 0x030D.
    /// </summary>
    private List<StandardCanOutputChannel> GetCanOutputSingleTarget(params int[] idsToIgnore) {
      bool add;
      List<StandardCanOutputChannel> output = new List<StandardCanOutputChannel>();
      foreach (var can in AllCanOutput.Where(i => i.DefaultIdentifier <= 0x0312 ||
          i.DefaultIdentifier == 0x0315 || i.DefaultIdentifier == 0x0316 ||
          i.DefaultIdentifier == 0x0325)) {
        add = true;
        if (idsToIgnore != null) {
          for (int i = 0; i < idsToIgnore.Length; i++) {
            if (idsToIgnore[i] == can.DefaultIdentifier) {
              add = false;
              break;
            }
          }
        }

        if (add) {
          output.Add(can);
          switch (can.DefaultIdentifier) {
            case 0x030A:
              can.SetChannels(
                new List<ChannelNameAndLength>() {
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Range_tg1, 32, Properties.AdasCanOutput.Range_tg1),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.RelSpd_tg1_kmh, 32, Properties.AdasCanOutput.RelSpd_tg1_kmh)
                }
                );
              break;
            case 0x030B:
              can.SetChannels(
                new List<ChannelNameAndLength>() {
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LngRsv_tg1, 32, Properties.AdasCanOutput.LngRsv_tg1),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatRsv_tg1, 32, Properties.AdasCanOutput.LatRsv_tg1)
                }
                );
              break;
            case 0x030C:
              can.SetChannels(
                new List<ChannelNameAndLength>() {
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LngSsv_tg1_kmh, 32, Properties.AdasCanOutput.LngSsv_tg1_kmh),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatSsv_tg1_kmh, 32, Properties.AdasCanOutput.LatSsv_tg1_kmh)
                }
                );
              break;
            case 0x030D:
              can.SetChannels(
                new List<ChannelNameAndLength>() {
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Angle_tg1, 32, Properties.AdasCanOutput.Angle_tg1),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Status_tg1, 8, Properties.AdasCanOutput.Status_tg1),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LkTime_tg1, 24, Properties.AdasCanOutput.LkTime_tg1)
                }
                );
              break;
            case 0x030E:
              can.SetChannels(
                new List<ChannelNameAndLength>() {
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LngRtg_tg1, 32, Properties.AdasCanOutput.LngRtg_tg1),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatRtg_tg1, 32, Properties.AdasCanOutput.LatRtg_tg1)
                }
                );
              break;
            case 0x030F:
              can.SetChannels(
                new List<ChannelNameAndLength>() {
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.T2Csv_tg1, 32, Properties.AdasCanOutput.T2Csv_tg1),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Status_sv, 8, Properties.AdasCanOutput.Status_sv),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 8, Properties.VBoxCan.Unused),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Yawdif_tg1, 16, Properties.AdasCanOutput.Yawdif_tg1)
                }
                );
              break;
            case 0x0310:
              can.SetChannels(
                new List<ChannelNameAndLength>() {
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Spd_tg1, 32, Properties.AdasCanOutput.Spd_tg1_ms),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.T2C2sv_tg1, 32, Properties.AdasCanOutput.T2C2sv_tg1)
                }
                );
              break;
            case 0x0311:
              can.SetChannels(
                new List<ChannelNameAndLength>() {
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatRref_tg1, 32, Properties.AdasCanOutput.LatRref_tg1),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Accel_tg1, 32, Properties.AdasCanOutput.Accel_tg1)
                }
                );
              break;
            case 0x0312:
              can.SetChannels(
                new List<ChannelNameAndLength>() {
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.SepTim_tg1, 32, Properties.AdasCanOutput.SepTim_tg1),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.T2Ctg_tg1, 32, Properties.AdasCanOutput.T2Ctg_tg1)
                }
                );
              break;
            case 0x0315:
              can.SetChannels(
                new List<ChannelNameAndLength>() {
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatDif_tg1, 32, Properties.AdasCanOutput.Latdif_tg1),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LngDif_tg1, 32, Properties.AdasCanOutput.Lngdiff_tg1)
                }
                );
              break;
            case 0x0316:
              // Below firmware 2.3 the second half of 0x0316 is unused. Later firmware splits it
              // into two 8-bit point fields and 16 unused bits.
              if (vbox.Version.CompareTo(new Version(2, 3)) == -1) {
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.YawRat_tg1, 32, Properties.AdasCanOutput.YawRat_tg1),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 32, Properties.VBoxCan.Unused)
                  }
                  );
              } else {
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.YawRat_tg1, 32, Properties.AdasCanOutput.YawRat_tg1),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.PntSv_tg1, 8, Properties.AdasCanOutput.PntSv_tg1),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.PntTg1_sv, 8, Properties.AdasCanOutput.PntTg1_sv),
                  new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 16, Properties.VBoxCan.Unused)
                  }
                  );
              }
              break;
          }
        }
      }

      return output;
    }

    /// <summary>
    /// The sub-mode's position picks the layout. Position 0 is the subject, covering 0x030A to
    /// 0x0312, 0x0315 to 0x031B and 0x0327 to 0x0328. Positions 1 to 3 are targets 1 to 3, each
    /// using 0x030A to 0x0310 for its own values and the other vehicles' status bytes. A sub-mode
    /// not in the list gives -1 and no outputs.
    /// </summary>
    private ObservableCollection<StandardCanOutputChannel> GetCanOutputThreeTarget(string subMode) {
      List<StandardCanOutputChannel> output = new List<StandardCanOutputChannel>();
      int subModeIndex = AvailableAdasSubModes.IndexOf(subMode);
      switch (subModeIndex) {
        case 0:
          foreach (var can in AllCanOutput.Where(i => (i.DefaultIdentifier >= 0x030A && i.DefaultIdentifier <= 0x0312) || (i.DefaultIdentifier >= 0x0315 && i.DefaultIdentifier <= 0x031B) || (i.DefaultIdentifier >= 0x0327 && i.DefaultIdentifier <= 0x0328))) {
            output.Add(can);
            switch (can.DefaultIdentifier) {
              case 0x030A:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Range_tg1, 32, Properties.AdasCanOutput.Range_tg1),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LaneR_tg1, 32, Properties.AdasCanOutput.LaneR_tg1)
                  }
                  );
                break;
              case 0x030B:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LngRsv_tg1, 32, Properties.AdasCanOutput.LngRsv_tg1),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatRsv_tg1, 32, Properties.AdasCanOutput.LatRsv_tg1)
                  }
                  );
                break;
              case 0x030C:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LngRef_tg1, 32, Properties.AdasCanOutput.LngRef_tg1),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatRef_tg1, 32, Properties.AdasCanOutput.LatRef_tg1)
                  }
                  );
                break;
              case 0x030D:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Angle_tg1, 32, Properties.AdasCanOutput.Angle_tg1),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Status_tg1, 8, Properties.AdasCanOutput.Status_tg1),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LkTime_tg1, 24, Properties.AdasCanOutput.LkTime_tg1)
                  }
                  );
                break;
              case 0x030E:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LnRtg1_tg1, 32, Properties.AdasCanOutput.LnRtg1_tg1),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LaRtg1_tg1, 32, Properties.AdasCanOutput.LaRtg1_tg1)
                  }
                  );
                break;
              case 0x030F:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LaneR_sv, 32, Properties.AdasCanOutput.LaneR_sv),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Status_sv, 8, Properties.AdasCanOutput.Status_sv),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 24, Properties.VBoxCan.Unused)
                  }
                  );
                break;
              case 0x0310:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Range_tg2, 32, Properties.AdasCanOutput.Range_tg2),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LaneR_tg2, 32, Properties.AdasCanOutput.LaneR_tg2)
                  }
                  );
                break;
              case 0x0311:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LngRsv_tg2, 32, Properties.AdasCanOutput.LngRsv_tg2),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatRsv_tg2, 32, Properties.AdasCanOutput.LatRsv_tg2)
                  }
                  );
                break;
              case 0x0312:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LngRef_tg2, 32, Properties.AdasCanOutput.LngRef_tg2),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatRef_tg2, 32, Properties.AdasCanOutput.LatRef_tg2)
                  }
                  );
                break;
              case 0x0315:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Range_tg3, 32, Properties.AdasCanOutput.Range_tg3),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LaneR_tg3, 32, Properties.AdasCanOutput.LaneR_tg3)
                  }
                  );
                break;
              case 0x0316:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LngRsv_tg3, 32, Properties.AdasCanOutput.LngRsv_tg3),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatRsv_tg3, 32, Properties.AdasCanOutput.LatRsv_tg3)
                  }
                  );
                break;
              case 0x0317:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LngRef_tg3, 32, Properties.AdasCanOutput.LngRef_tg3),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatRef_tg3, 32, Properties.AdasCanOutput.LatRef_tg3)
                  }
                  );
                break;
              case 0x0318:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Angle_tg3, 32, Properties.AdasCanOutput.Angle_tg3),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Status_tg3, 8, Properties.AdasCanOutput.Status_tg3),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LkTime_tg3, 24, Properties.AdasCanOutput.LkTime_tg3)
                  }
                  );
                break;
              case 0x0319:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LnRtg1_tg3, 32, Properties.AdasCanOutput.LnRtg1_tg3),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LaRtg1_tg3, 32, Properties.AdasCanOutput.LaRtg1_tg3)
                  }
                  );
                break;
              case 0x031A:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Spd_tg1, 32, Properties.AdasCanOutput.Spd_tg1),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Spd_tg2, 32, Properties.AdasCanOutput.Spd_tg2)
                  }
                  );
                break;
              case 0x031b:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Spd_tg3, 32, Properties.AdasCanOutput.Spd_tg3),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.TTC1_tg3, 32, Properties.AdasCanOutput.TTC1_tg3)
                  }
                  );
                break;
              case 0x0327:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Angle_tg2, 32, Properties.AdasCanOutput.Angle_tg2),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Status_tg2, 8, Properties.AdasCanOutput.Status_tg2),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LkTime_tg2, 24, Properties.AdasCanOutput.LkTime_tg2)
                  }
                  );
                break;
              case 0x0328:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LnRtg1_tg2, 32, Properties.AdasCanOutput.LnRtg1_tg2),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LaRtg1_tg2, 32, Properties.AdasCanOutput.LaRtg1_tg2)
                  }
                  );
                break;
            }
          }
          break;
        case 1:
          foreach (var can in AllCanOutput.Where(i => i.DefaultIdentifier >= 0x030A && i.DefaultIdentifier <= 0x0310)) {
            output.Add(can);
            switch (can.DefaultIdentifier) {
              case 0x030A:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Range_tg1, 32, Properties.AdasCanOutput.Range_tg1),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 32, Properties.VBoxCan.Unused)
                  }
                  );
                break;
              case 0x030B:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LngRsv_tg1, 32, Properties.AdasCanOutput.LngRsv_tg1),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatRsv_tg1, 32, Properties.AdasCanOutput.LatRsv_tg1)
                  }
                  );
                break;
              case 0x030C:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LngRef_tg1, 32, Properties.AdasCanOutput.LngRef_tg1),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatRef_tg1, 32, Properties.AdasCanOutput.LatRef_tg1)
                  }
                  );
                break;
              case 0x030D:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Angle_tg1, 32, Properties.AdasCanOutput.Angle_tg1),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Status_tg1, 8, Properties.AdasCanOutput.Status_tg1),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LkTime_tg1, 24, Properties.AdasCanOutput.LkTime_tg1)
                  }
                  );
                break;
              case 0x030E:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LnRtg1_tg1, 32, Properties.AdasCanOutput.LnRtg1_tg1),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LaRtg1_tg1, 32, Properties.AdasCanOutput.LaRtg1_tg1)
                  }
                  );
                break;
              case 0x030F:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LaneR_tg1, 32, Properties.AdasCanOutput.LaneR_tg1),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Status_sv, 8, Properties.AdasCanOutput.Status_sv),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Status_tg2, 8, Properties.AdasCanOutput.Status_tg2),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Status_tg3, 8, Properties.AdasCanOutput.Status_tg3),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 8, Properties.VBoxCan.Unused)
                  }
                  );
                break;
              case 0x0310:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Spd_sv, 32, Properties.AdasCanOutput.Spd_sv),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 32, Properties.VBoxCan.Unused)
                  }
                  );
                break;
            }
          }
          break;
        case 2:
          foreach (var can in AllCanOutput.Where(i => i.DefaultIdentifier >= 0x030A && i.DefaultIdentifier <= 0x0310)) {
            output.Add(can);
            switch (can.DefaultIdentifier) {
              case 0x030A:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Range_tg2, 32, Properties.AdasCanOutput.Range_tg2),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 32, Properties.VBoxCan.Unused)
                  }
                  );
                break;
              case 0x030B:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LngRsv_tg2, 32, Properties.AdasCanOutput.LngRsv_tg2),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatRsv_tg2, 32, Properties.AdasCanOutput.LatRsv_tg2)
                  }
                  );
                break;
              case 0x030C:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LngRef_tg2, 32, Properties.AdasCanOutput.LngRef_tg2),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatRef_tg2, 32, Properties.AdasCanOutput.LatRef_tg2)
                  }
                  );
                break;
              case 0x030D:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Angle_tg2, 32, Properties.AdasCanOutput.Angle_tg2),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Status_tg2, 8, Properties.AdasCanOutput.Status_tg2),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LkTime_tg2, 24, Properties.AdasCanOutput.LkTime_tg2)
                  }
                  );
                break;
              case 0x030E:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LnRtg1_tg2, 32, Properties.AdasCanOutput.LnRtg1_tg2),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LaRtg1_tg2, 32, Properties.AdasCanOutput.LaRtg1_tg2)
                  }
                  );
                break;
              case 0x030F:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LaneR_tg2, 32, Properties.AdasCanOutput.LaneR_tg2),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Status_sv, 8, Properties.AdasCanOutput.Status_sv),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Status_tg1, 8, Properties.AdasCanOutput.Status_tg1),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Status_tg3, 8, Properties.AdasCanOutput.Status_tg3),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 8, Properties.VBoxCan.Unused)
                  }
                  );
                break;
              case 0x0310:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Spd_sv, 32, Properties.AdasCanOutput.Spd_sv),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 32, Properties.VBoxCan.Unused)
                  }
                  );
                break;
            }
          }
          break;
        case 3:
          foreach (var can in AllCanOutput.Where(i => i.DefaultIdentifier >= 0x030A && i.DefaultIdentifier <= 0x0310)) {
            output.Add(can);
            switch (can.DefaultIdentifier) {
              case 0x030A:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Range_tg3, 32, Properties.AdasCanOutput.Range_tg3),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 32, Properties.VBoxCan.Unused)
                  }
                  );
                break;
              case 0x030B:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LngRsv_tg3, 32, Properties.AdasCanOutput.LngRsv_tg3),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatRsv_tg3, 32, Properties.AdasCanOutput.LatRsv_tg3)
                  }
                  );
                break;
              case 0x030C:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LngRef_tg3, 32, Properties.AdasCanOutput.LngRef_tg3),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatRef_tg3, 32, Properties.AdasCanOutput.LatRef_tg3)
                  }
                  );
                break;
              case 0x030D:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Angle_tg3, 32, Properties.AdasCanOutput.Angle_tg3),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Status_tg3, 8, Properties.AdasCanOutput.Status_tg3),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LkTime_tg3, 24, Properties.AdasCanOutput.LkTime_tg3)
                  }
                  );
                break;
              case 0x030E:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LnRtg1_tg3, 32, Properties.AdasCanOutput.LnRtg1_tg3),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LaRtg1_tg3, 32, Properties.AdasCanOutput.LaRtg1_tg3)
                  }
                  );
                break;
              case 0x030F:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LaneR_tg3, 32, Properties.AdasCanOutput.LaneR_tg3),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Status_sv, 8, Properties.AdasCanOutput.Status_sv),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Status_tg1, 8, Properties.AdasCanOutput.Status_tg1),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Status_tg2, 8, Properties.AdasCanOutput.Status_tg2),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 8, Properties.VBoxCan.Unused)
                  }
                  );
                break;
              case 0x0310:
                can.SetChannels(
                  new List<ChannelNameAndLength>() {
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Spd_sv, 32, Properties.AdasCanOutput.Spd_sv),
                    new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.TTC1_tg3, 32, Properties.AdasCanOutput.TTC1_tg3)
                  }
                  );
                break;
            }
          }
          break;
      }
      return new ObservableCollection<StandardCanOutputChannel>(output);
    }

    private string GetSummaryDummyBeforeInitialised() => "";

    /// <summary>
    /// Summary for the separation-mode path: the mode name and the lower-case sub-mode come first.
    /// For any mode but Off it adds the speed threshold with no decimals and the smoothing distance
    /// with two, both in user units, plus the data-at-target note.
    /// </summary>
    private string GetSummaryOldVersion() {
      List<string> summary = new List<string>() { currentAdasMode.LocalisedString().ToLower().FirstLetterToUpperCase() };
      if (!string.IsNullOrWhiteSpace(currentAdasSubMode)) {
        summary.Add(currentAdasSubMode.ToLower());
      }
      if (CurrentAdasMode != AdasMode.Off) {
        summary.Add(string.Format(Properties.BaseModulesResources.Adas_SpeedThreshold, SpeedThreshold.ToString("0"), FormatOptions.Instance.Speed.Units.LocalisedString()));
        summary.Add(string.Format(Properties.BaseModulesResources.Adas_SmoothingDistance, SmoothingDistance.ToString("0.00"), FormatOptions.Instance.Distance.Units.LocalisedString()));
        if (DataAtTargetRequired) {
          summary.Add(Properties.BaseModulesResources.Adas_DataAtTargetEnabled);
        }
      }
      return string.Join(", ", summary) ?? "";
    }

    /// <summary>
    /// A one-shot waiter: it unsubscribes itself before applying, so a later change to busy cannot
    /// trigger a second apply.
    /// </summary>
    private void VboxPropertyChanged(object sender, PropertyChangedEventArgs e) {
      if (string.Equals(e.PropertyName, nameof(vbox.IsBusy)) && !vbox.IsBusy) {
        vbox.PropertyChanged -= VboxPropertyChanged;
        ApplyVehicleSeparationModeSettings(false);
      }
    }

    private void WriteToFile(TextWriter writer, string value) {
      writer.WriteLine(value);
      writer.Flush();
    }
  }
}
