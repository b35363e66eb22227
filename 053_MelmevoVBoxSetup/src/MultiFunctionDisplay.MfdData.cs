/*
 * Wraps one display module's EEPROM image in bindable objects. The image is held either as a
 * MultiFunctionDisplayModel or as a Dsp03ApiModel, and throughout a non-null _Model selects the
 * standard path, with ApiModel used otherwise. MfdData builds one child wrapper per settings area
 * on first read and re-raises each child's PropertyChanged under its own property name, calling
 * ApiModel.UpdateUnit when an API model is attached. Initialise must run when a new model is read
 * so that existing children point at it. The configuration wrappers keep nullable baselines, set
 * at construction and by ResetOnSave, which IsModified compares against.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A view model wrapper for the DSP-03 CAN Protocol Converter specifically
    /// </summary>
    public partial class MultiFunctionDisplay
    {
        #region MfdData
        /// <summary>
        /// A wrapper for the MFD data
        /// </summary>
        public class MfdData : BasePropertyChanged, ISendOverCan_Dsp03
        {

            #region Private member variables

            /// <summary>
            /// Backing fields for the child wrappers, which are built on first read of their
            /// properties. Initialise reads through those properties, so after it runs every one of
            /// them exists and points at the new model.
            /// </summary>
            DisplayScreen mainScreen1;
            DisplayScreen mainScreen2;
            DisplayScreen lapTimingScreen;
            TargetParameters target;
            LapTimingSettings lapTiming;
            MfdConfiguration configuration;
            /// <summary>
            /// The beep flag is cached here instead of being derived on each read. The constructors
            /// and SetBeepAtSpeed seed it from whether the stored speed text parses as non-zero.
            /// </summary>
            bool beepAtSpeedIsEnabled;
            AccelDecelSettings accelerationTest;
            AccelDecelSettings decelerationTest;
            ObservableCollection<PreSetTestSettings> preSetTests;
            VBoxModule VBox;
            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="MfdData"/> class.
            /// </summary>
            /// <param name="model">The file to parse for the data.</param>
            internal MfdData(MultiFunctionDisplayModel model, Action<bool> setInitialising)
            {
                // Only the callback and the model are stored here; the children are built later,
                // against _Model, when first read. The stored speed text must parse as a uint, so
                // empty or non-numeric data makes uint.Parse throw.
                SetInitialising = setInitialising;
                this._Model = model;
                // A stored "000" gives false and any non-zero speed gives true. Unlike Initialise,
                // this constructor leaves the model text untouched and does not run it through
                // SetBeepAtSpeed.
                this.beepAtSpeedIsEnabled = uint.Parse(_Model.Eeprom.BeepAtSpeed.Data) != 0;
            }

            internal MfdData(Dsp03ApiModel model, VBoxModule vbox, Action<bool> setInitialising)
            {
                SetInitialising = setInitialising;
                // With _Model left null, every child built on first read takes its ApiModel
                // branch.
                ApiModel = model;
                this.VBox = vbox;
                this.beepAtSpeedIsEnabled = uint.Parse(this.ApiModel.Eeprom.BeepAtSpeed.Data) != 0;
            }

            #endregion Constructors

            #region Public Api

            internal void Initialise(MultiFunctionDisplayModel model)
            {
                // Replaces the model and then re-points every child. ApiModel is not cleared here,
                // and the getters test _Model first, so from now on the standard model wins.
                this._Model = model;

                // If the speed from the saved data is not '0', the assume that BeepAtSpeed is enabled.
                this._Model.Eeprom.BeepAtSpeed.Data = SetBeepAtSpeed(this._Model.Eeprom.BeepAtSpeed.Data);

                // Children are re-pointed from a fixed list. A new child wrapper added to MfdData
                // needs a matching SetModel call here and in the API overload; otherwise it keeps
                // reading the model it was built with.
                this.MainScreen1.SetModel(model);
                this.MainScreen2.SetModel(model);
                this.LapTimingScreen.SetModel(model);
                this.Target.SetModel(model);
                this.LapTiming.SetModel(model);
                this.Configuration.SetModel(model);
                this.AccelerationTest.SetModel(model);
                this.DecelerationTest.SetModel(model);
                // The preset collection is not rebuilt; each existing entry only gets the new
                // model. The test type and conditions that a preset worked out in its constructor
                // therefore stay as they were.
                foreach (var item in this.PreSetTests)
                {
                    item.SetModel(model);
                }
            }

            internal void Initialise(Dsp03ApiModel model)
            {
                // Mirror of the standard overload. _Model is not touched, so if it is already set,
                // the getters keep choosing it over this ApiModel.
                this.ApiModel = model;

                // If the speed from the saved data is not '0', the assume that BeepAtSpeed is enabled.
                this.ApiModel.Eeprom.BeepAtSpeed.Data = SetBeepAtSpeed(this.ApiModel.Eeprom.BeepAtSpeed.Data);

                this.MainScreen1.SetModel(model);
                this.MainScreen2.SetModel(model);
                this.LapTimingScreen.SetModel(model);
                this.Target.SetModel(model);
                this.LapTiming.SetModel(model);
                this.Configuration.SetModel(model);
                this.AccelerationTest.SetModel(model);
                this.DecelerationTest.SetModel(model);
                foreach (var item in this.PreSetTests)
                {
                    item.SetModel(model);
                }
            }

            /* Private Api */

            string SetBeepAtSpeed(string data)
            {
                // A stored 0 means beep is off. The flag is cleared through the property, and the
                // caller stores the returned "100" in place of the 0. Re-enabling later then keeps
                // 100, because the enable branch of BeepAtSpeedIsEnabled keeps the current speed
                // when the remembered one is 0.
                if (uint.Parse(data) == 0)
                {
                    data = "100";
                    // Going through the property rather than the field raises
                    // BeepAtSpeedIsEnabled. Its setter records the current speed, which is still
                    // 0, as the remembered speed and writes "000" into the model. Initialise then
                    // overwrites that text with the "100" returned below.
                    BeepAtSpeedIsEnabled = false;
                }
                else
                {
                    // The enabled case sets the field directly, so no notification is raised, and
                    // the model text is returned unchanged.
                    this.beepAtSpeedIsEnabled = true;
                }

                return data;
            }

            #endregion

            #region Public Properties

            /// <summary>
            /// Gets or sets the display configuration for screen 1.
            /// </summary>
            public DisplayScreen MainScreen1
            {
                get
                {
                    if (this.mainScreen1 == null)
                    {
                        // Screens 1 and 2 are built with CAN support and the lap timing screen
                        // without it. That flag decides whether the screen's slots read and write
                        // an IsCan flag in the model.
                        this.mainScreen1 = this._Model != null ? new DisplayScreen(true, this._Model, DisplayScreenType.Main1) : new DisplayScreen(true, this.ApiModel, DisplayScreenType.Main1);
                        // Any change inside the screen is re-raised as "MainScreen1". The owning
                        // MultiFunctionDisplay turns that into IsModified unless its Initialising
                        // flag is set.
                        this.mainScreen1.PropertyChanged += (s, e) => { this.RaisePropertyChanged("MainScreen1"); ApiModel?.UpdateUnit(); };
                    }

                    return this.mainScreen1;
                }

                // A screen assigned here gets no handler from this class, so its own changes are
                // not re-raised. The same holds for every child property setter below; only
                // instances built by the getters are wired up.
                set
                {
                    this.mainScreen1 = value;
                    this.RaisePropertyChanged("MainScreen1");
                }
            }

            /// <summary>
            /// Gets or sets the display configuration for screen 2.
            /// </summary>
            public DisplayScreen MainScreen2
            {
                get
                {
                    if (this.mainScreen2 == null)
                    {
                        this.mainScreen2 = this._Model != null ? new DisplayScreen(true, this._Model, DisplayScreenType.Main2) : new DisplayScreen(true, ApiModel, DisplayScreenType.Main2);
                        this.mainScreen2.PropertyChanged += (s, e) => { this.RaisePropertyChanged("MainScreen2"); ApiModel?.UpdateUnit(); };
                    }

                    return this.mainScreen2;
                }

                set
                {
                    this.mainScreen2 = value;
                    this.RaisePropertyChanged("MainScreen2");
                }
            }

            /// <summary>
            /// Gets or sets the display configuration for the lap timer screen.
            /// </summary>
            public DisplayScreen LapTimingScreen
            {
                get
                {
                    if (this.lapTimingScreen == null)
                    {
                        // The lap timing screen is the one built without CAN support: its slots
                        // hold bare indices, and IsCan reads false on them.
                        this.lapTimingScreen = this._Model != null ? new DisplayScreen(false, this._Model, DisplayScreenType.LapTiming) : new DisplayScreen(false, ApiModel, DisplayScreenType.LapTiming);
                        this.lapTimingScreen.PropertyChanged += (s, e) => { this.RaisePropertyChanged("LapTimingScreen"); ApiModel?.UpdateUnit(); };
                    }

                    return this.lapTimingScreen;
                }

                set
                {
                    this.lapTimingScreen = value;
                    this.RaisePropertyChanged("LapTimingScreen");
                }
            }

            /// <summary>
            /// Gets or sets the target configuration for the lap timer screen.
            /// </summary>
            public TargetParameters Target
            {
                get
                {
                    if (this.target == null)
                    {
                        // The target wrapper builds its single slot on demand; see
                        // TargetParameters.Parameter.
                        this.target = this._Model != null ? new TargetParameters(this._Model) : new TargetParameters(ApiModel);
                        this.target.PropertyChanged += (s, e) => { this.RaisePropertyChanged("Target"); ApiModel?.UpdateUnit(); };
                    }

                    return this.target;
                }

                set
                {
                    this.target = value;
                    this.RaisePropertyChanged("Target");
                }
            }

            /// <summary>
            /// Gets or sets the lap timing configuration.
            /// </summary>
            public LapTimingSettings LapTiming
            {
                get
                {
                    if (this.lapTiming == null)
                    {
                        // Lap timing settings read and write the split, lap time and mode fields
                        // of the model directly; the wrapper holds no copy of them.
                        this.lapTiming = this._Model != null ? new LapTimingSettings(this._Model) : new LapTimingSettings(ApiModel);
                        this.lapTiming.PropertyChanged += (s, e) => { this.RaisePropertyChanged("LapTiming"); ApiModel?.UpdateUnit(); };
                    }

                    return this.lapTiming;
                }

                set
                {
                    this.lapTiming = value;
                    this.RaisePropertyChanged("LapTiming");
                }
            }

            /// <summary>
            /// Gets or sets the general settings of the DSP-03 CAN Protocol Converter.
            /// </summary>
            public MfdConfiguration Configuration
            {
                get
                {
                    if (this.configuration == null)
                    {
                        // Configuration groups units, display and miscellaneous settings. Their
                        // own changes reach here through MfdConfiguration's handlers and are
                        // re-raised as "Configuration".
                        this.configuration = this._Model != null ? new MfdConfiguration(this._Model) : new MfdConfiguration(ApiModel);
                        this.configuration.PropertyChanged += (s, e) => { this.RaisePropertyChanged("Configuration"); ApiModel?.UpdateUnit(); };
                    }

                    return this.configuration;
                }

                set
                {
                    this.configuration = value;
                    this.RaisePropertyChanged("Configuration");
                }
            }

            /// <summary>
            /// Gets or sets the state of whether or not to even use the speed.
            /// </summary>
            public bool BeepAtSpeedIsEnabled
            {
                get 
                { 
                    return this.beepAtSpeedIsEnabled; 
                }

                set 
                { 
                    this.beepAtSpeedIsEnabled = value;
                    this.RaisePropertyChanged("BeepAtSpeedIsEnabled");

                    // Disabling first remembers the current speed, and the assignment below then
                    // writes 0. For example, at 120, disabling stores 120 in BeepAtSpeedDisabled
                    // and makes the model "000"; re-enabling writes 120 back. The remembered value
                    // is not cleared on enable, so the next disable overwrites it.
                    if (value == false)
                        this.BeepAtSpeedDisabled = this.BeepAtSpeed;

                    // When enabled, the model gets the remembered value, or keeps its current
                    // value when the remembered one is 0.
                    this.BeepAtSpeed = value ? (this.BeepAtSpeedDisabled != 0 ? this.BeepAtSpeedDisabled : this.BeepAtSpeed) : 0;
                }
            }

            /// <summary>
            /// Speed remembered by the last disable. It is 0 until then, and in that case enabling
            /// keeps whatever the model holds.
            /// </summary>
            uint BeepAtSpeedDisabled { get; set; }

            /// <summary>
            /// Sets the beep at speed value.
            /// </summary>
            public uint BeepAtSpeed
            {
                get
                {
                    // Parsed on every read from the three-character text in the model, so "085"
                    // gives 85. No copy is cached, and text that does not parse as a uint throws
                    // here.
                    return this._Model != null
                        ? uint.Parse(this._Model.Eeprom.BeepAtSpeed.Data)
                        : uint.Parse(this.ApiModel.Eeprom.BeepAtSpeed.Data);
                }

                set
                {
                    // SetString writes the value with at least three digits, so 85 becomes "085".
                    // Only the API path calls UpdateUnit; the standard path reaches the device
                    // only when the whole EEPROM is written.
                    if (_Model != null)
                        SetString(ref this._Model.Eeprom.BeepAtSpeed, value);
                    else
                    {
                        SetString(ref this.ApiModel.Eeprom.BeepAtSpeed, value);
                        ApiModel?.UpdateUnit();
                    }
                    this.RaisePropertyChanged("BeepAtSpeed");
                }
            }

            /// <summary>
            /// Gets or sets the acceleration settings from a normal start-up configuration.
            /// </summary>
            public AccelDecelSettings AccelerationTest
            {
                get
                {
                    if (accelerationTest == null)
                    {
                        // Index -1 tells AccelDecelSettings to use the main acceleration fields of
                        // the model rather than a preset entry.
                        accelerationTest = this._Model != null
                            ? new AccelDecelSettings(this._Model, MfdPresetTestType.Acceleration, -1)
                            : new AccelDecelSettings(this.ApiModel, MfdPresetTestType.Acceleration, -1);

                        accelerationTest.PropertyChanged += (s, e) => { RaisePropertyChanged("AccelerationTest"); ApiModel?.UpdateUnit(); };
                    }
                    return accelerationTest;
                }

                set
                {
                    this.accelerationTest = value;
                    RaisePropertyChanged("AccelerationTest");
                }
            }

            /// <summary>
            /// Gets or sets the deceleration settings from a normal start-up configuration.
            /// </summary>
            public AccelDecelSettings DecelerationTest
            {
                get
                {
                    if (decelerationTest == null)
                    {
                        // Also index -1, with the deceleration type, so the main deceleration
                        // start and end speed fields are used.
                        decelerationTest = this._Model != null
                            ? new AccelDecelSettings(this._Model, MfdPresetTestType.Deceleration, -1)
                            : new AccelDecelSettings(this.ApiModel, MfdPresetTestType.Deceleration, -1);

                        decelerationTest.PropertyChanged += (s, e) => { RaisePropertyChanged("DecelerationTest"); ApiModel?.UpdateUnit(); };
                    }
                    return decelerationTest;
                }

                set
                {
                    this.decelerationTest = value;
                    RaisePropertyChanged("DecelerationTest");
                }
            }

            /// <summary>
            /// Gets or sets the PreSet test configurations.
            /// </summary>
            public ObservableCollection<PreSetTestSettings> PreSetTests
            {
                get
                {
                    if (this.preSetTests == null)
                    {
                        // Initialising stays raised while all eight entries are built, so
                        // notifications raised meanwhile, including those from each preset's own
                        // Initialize, are not counted as edits by the owner.
                        this.SetInitialising?.Invoke(true);
                        this.preSetTests = new ObservableCollection<PreSetTestSettings>();
                        // Eight entries, indexed 0 to 7, and each is bound to its own slot of the
                        // model's preset array. For the API model, PreSetTestsAsRcf likewise takes
                        // eight preset structures' worth of bytes.
                        for (int i = 0; i < 8; i++)
                        {
                            this.preSetTests.Add(this._Model != null
                                ? new PreSetTestSettings(this._Model, i, SetInitialising)
                                : new PreSetTestSettings(this.ApiModel, i, SetInitialising));
                            // The handler goes on the entry just added, found through Count - 1.
                            // Re-raising as "PreSetTests" is what lets a single preset edit set
                            // IsModified on the owner.
                            this.preSetTests[this.preSetTests.Count - 1].PropertyChanged += (s, e) => { this.RaisePropertyChanged("PreSetTests"); ApiModel?.UpdateUnit(); };
                        }

                        this.SetInitialising?.Invoke(false);
                    }

                    return this.preSetTests;
                }

                set
                {
                    // Only a first assignment, while the field is still null, is treated as
                    // initialisation. Replacing an existing collection raises PreSetTests with the
                    // flag down, so the owner counts it as an edit.
                    bool notInitialising = this.preSetTests == null;
                    if (notInitialising)
                        this.SetInitialising?.Invoke(true);

                    this.preSetTests = value;
                    this.RaisePropertyChanged("PreSetTests");

                    if (notInitialising)
                        this.SetInitialising?.Invoke(false);
                }
            }

            /// <summary>
            /// Gets the PreSet test info formatted as a string for an RCF file.
            /// </summary>
            public string PreSetTestAsRcfString
            {
                get
                {
                    // The preset bytes and the six beep tokens are joined with one space. For the
                    // standard model that is 184 + 6 = 190 tokens, the count ParseRcfLine requires
                    // on its "PreSet - {" line.
                    return this.PreSetTestsAsRcf + " " + this.BeepAtSpeedAsRcf;
                }
            }

            /// <summary>
            /// Gets the PreSets as a RCF line.
            /// </summary>
            private string PreSetTestsAsRcf
            {
                get
                {
                    // The struct is serialised to bytes and a fixed span is taken at a fixed
                    // offset, so these offsets and lengths must follow the struct layouts. Each
                    // byte becomes its decimal text, joined by single spaces.
                    return _Model == null
                        ? string.Join(" ", StructureFunctions.StructureToByteArray(this.ApiModel.Eeprom).Skip(244).Take(Marshal.SizeOf(typeof(Dsp03ApiModel.PreSetTest_t)) * 8))
                        : string.Join(" ", StructureFunctions.StructureToByteArray(this._Model.Eeprom).Skip(1552).Take(184));
                }
            }

            /// <summary>
            /// Gets the BeepAtSpeed information formatted as a string for an RCF file.
            /// </summary>
            string BeepAtSpeedAsRcf
            {
                get
                {
                    // When beep is off, a fixed six-token text is written instead of the model
                    // bytes, so the placeholder speed kept in the model while disabled does not
                    // reach the file. The API path takes three bytes and appends " 0 0 0", so both
                    // paths give six tokens.
                    if (_Model != null)
                        return this.BeepAtSpeedIsEnabled == false
                            ? "48 48 48 0 0 0"
                            : string.Join(" ", StructureFunctions.StructureToByteArray(this._Model.Eeprom).Skip(1736).Take(6));
                    else
                        return this.BeepAtSpeedIsEnabled == false
                            ? "48 48 48 0 0 0"
                            : new StringBuilder().Append(string.Join(" ", StructureFunctions.StructureToByteArray(this.ApiModel.Eeprom).Skip(492).Take(3)) + " 0 0 0").ToString();
                }
            }

            /// <summary>
            /// Gets the general parameters.
            /// </summary>
            [SuppressMessage("Potential Code Quality Issues", "RECS0165:Asynchronous methods should return a Task instead of void", Justification = "The method does not have the async modifier and does not use await statements")]
            [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Method is only called from within a Lambda function, and so nothing else is needed")]
            public List<string> GeneralParameters
            {
                get
                {
                    // A new list is built on each read from the parameter names between the two
                    // stored indices, both ends included. GetParameters drops indices that fall
                    // outside the name list.
                    return _Model == null
                        ? this.GetParameters(ApiModel.GeneralParameters.startIndex, ApiModel.GeneralParameters.endIndex)
                        : this.GetParameters(this._Model.Eeprom.GeneralParameterStart, this._Model.Eeprom.GeneralParameterEnd);
                }
            }

            /// <summary>
            /// Gets the index of the first general parameter in the parameter list.
            /// </summary>
            public int GeneralParametersStart
            {
                get
                {
                    // For the standard model, the ranges below are positions in the four lists
                    // laid end to end, not the EEPROM's stored indices. With 10 general, 5
                    // acceleration, 6 brake and 4 lap names, the ranges are 0–9, 10–14, 15–20 and
                    // 21–24. The API model supplies its own stored ranges instead.
                    return _Model == null
                        ? ApiModel.GeneralParameters.startIndex
                        : 0;
                }
            }

            /// <summary>
            /// Gets the index of the last general parameter in the parameter list.
            /// </summary>
            public int GeneralParametersEnd
            {
                get
                {
                    // An empty general list gives -1 here, so the acceleration range then starts
                    // at 0.
                    return _Model == null
                        ? ApiModel.GeneralParameters.endIndex
                        : GeneralParameters.Count - 1;
                }
            }

            /// <summary>
            /// Gets the index of the first acceleration parameter in the parameter list.
            /// </summary>
            public int AccelParametersStart
            {
                get
                {
                    return _Model == null
                        ? ApiModel.AccelParameters.startIndex
                        : GeneralParametersEnd + 1;
                }
            }

            /// <summary>
            /// Gets the index of the last acceleration parameter in the parameter list.
            /// </summary>
            public int AccelParametersEnd
            {
                get
                {
                    // Each start is the previous end plus one, and each end adds that list's count
                    // minus one. A list with no names therefore has an end one below its start.
                    return _Model == null
                        ? ApiModel.AccelParameters.endIndex
                        : AccelParametersStart + this.AccelerationParameters.Count - 1;
                }
            }

            /// <summary>
            /// Gets the index of the first deceleration parameter in the parameter list.
            /// </summary>
            public int BrakeParametersStart
            {
                get
                {
                    return _Model == null
                        ? ApiModel.DecelParameters.startIndex
                        : AccelParametersEnd + 1;
                }
            }

            /// <summary>
            /// Gets the index of the last deceleration parameter in the parameter list.
            /// </summary>
            public int BrakeParametersEnd
            {
                get
                {
                    return _Model == null
                        ? ApiModel.DecelParameters.endIndex
                        : BrakeParametersStart + this.BrakeParameters.Count - 1;
                }
            }

            /// <summary>
            /// Gets the index of the start of the lap timing parameters in the parameter list.
            /// </summary>
            public int LapTimingParametersStart
            {
                get
                {
                    return _Model == null
                        ? ApiModel.LapTimingParameters.startIndex
                        : BrakeParametersEnd + 1;
                }
            }

            /// <summary>
            /// Gets the index of the end of the lap timing parameters in the parameter list.
            /// </summary>
            public int LapTimingParametersEnd
            {
                get
                {
                    // Each range property calls the previous one, so reading this end value
                    // rebuilds all four parameter lists from the model.
                    return _Model == null
                        ? ApiModel.LapTimingParameters.endIndex
                        : LapTimingParametersStart + this.LapTimingParameters.Count - 1;
                }
            }

            /// <summary>
            /// Gets the acceleration parameters.
            /// </summary>
            public List<string> AccelerationParameters
            {
                get
                {
                    return _Model == null
                        ? this.GetParameters(ApiModel.AccelParameters.startIndex, ApiModel.AccelParameters.endIndex)
                        : this.GetParameters(this._Model.Eeprom.AccelParameterStart, this._Model.Eeprom.AccelParameterEnd);
                }
            }

            /// <summary>
            /// Gets the brake parameters.
            /// </summary>
            public List<string> BrakeParameters
            {
                get
                {
                    return _Model == null
                        ? this.GetParameters(ApiModel.DecelParameters.startIndex, ApiModel.DecelParameters.endIndex)
                        : this.GetParameters(this._Model.Eeprom.DecelParameterStart, this._Model.Eeprom.DecelParameterEnd);
                }
            }

            /// <summary>
            /// Gets the lap timing parameters.
            /// </summary>
            public List<string> LapTimingParameters
            {
                get
                {
                    return _Model == null
                        ? this.GetParameters(ApiModel.LapTimingParameters.startIndex, ApiModel.LapTimingParameters.endIndex)
                        : this.GetParameters(this._Model.Eeprom.LapParameterStart, this._Model.Eeprom.LapParameterEnd);
                }
            }

            /// <summary>
            /// Gets the parameters from the Can channels
            /// For use with the 'serial number list box'
            /// </summary>
            public ObservableCollection<string> CanParameters
            {
                get
                {
                    // A fresh collection is returned on each read. ForceCanParametersRefresh only
                    // raises the notification, so that bindings read it again after
                    // IsSendOverCanSupported is known.
                    if (_Model == null)
                        return new ObservableCollection<string>(ApiModel.CanParameters);

                    return this.CanParametersStandard;
                }
            }

            /// <summary>
            /// Used to cause the CanParameters property to raise property changed to reset when <see cref="IsSendOverCanSupported"/> has been loaded
            /// </summary>
            public void ForceCanParametersRefresh() => RaisePropertyChanged("CanParameters");

            /// <summary>
            /// Gets the Can Channels from the MultiFunctionDisplayModel
            /// </summary>
            private ObservableCollection<string> CanParametersStandard
            {
                get
                {
                    List<string> toSort = new List<string>();
                    if (this.IsSendOverCanSupported)
                    {
                        toSort = this.ChannelsBeingSentOverCan;
                    }
                    else
                    {
                        // Lengths of the two channel arrays; the in-use count below runs across
                        // both of them.
                        int count = this._Model.Eeprom.CanChannels.Length;
                        int count2 = this._Model.Eeprom.CanChannels2.Length;
                        // The CAN channels can are in two separate arrays CanChannels, and CanChannels2.
                        for (int i = 0; i < this._Model.Eeprom.CanChannelsInUse; i++)
                        {
                            // An in-use index first runs through the first array and then
                            // continues into the second. With 16 entries in the first array and 20
                            // channels in use, indices 16 to 19 read entries 0 to 3 of the second
                            // array. Indices beyond both arrays are dropped.
                            if (i < count)
                            {
                                toSort.Add(this._Model.Eeprom.CanChannels[i].Name.Data);
                            }
                            else if ((i - count) < count2)
                            {
                                toSort.Add(this._Model.Eeprom.CanChannels2[i - count].Name.Data);
                            }
                        }
                    }

                    // The names are returned in channel order; nothing is sorted here.
                    return new ObservableCollection<string>(toSort);
                }
            }

            public List<string> ChannelsBeingSentOverCan { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

            /// <summary>
            /// Count of the full parameter-name list that the index ranges above point into.
            /// </summary>
            public int ParameterCount => _Model != null ? _Model.Parameters.Count : ApiModel.Parameters.Count;

            #endregion Public Properties

            /// <summary>
            /// Set by the standard constructor and by Initialise. Whenever it is non-null it takes
            /// precedence over ApiModel, here and in every child wrapper.
            /// </summary>
            internal MultiFunctionDisplayModel _Model { get; private set; }

            internal Dsp03ApiModel ApiModel { get; private set; }

            /// <summary>
            /// Copied in by the owning module's constructor and read by CanParametersStandard to
            /// choose where channel names come from.
            /// </summary>
            public bool IsSendOverCanSupported { get; set; }

            /// <summary>
            /// The owner's callback that raises or lowers its Initialising flag. It is also handed
            /// to each preset, so presets can hide their own setup notifications.
            /// </summary>
            Action<bool> SetInitialising { get; set; }

            #region Public Methods

            /// <summary>
            /// Resets all eeprom settings data for the display
            /// </summary>
            public void Reset()
            {
                // Set general defaults first

                this.GeneralParameters.Clear();
                this.AccelerationParameters.Clear();
                this.BrakeParameters.Clear();
                this.LapTimingParameters.Clear();

                // Defaults are applied through the wrappers, not the raw model. Each assignment
                // therefore raises notifications and, outside initialisation, marks the owner
                // modified.
                this.LapTiming.SynchroniseSplits = MfdSynchroniseSplits.NoSynchronisation;

                this.CanParameters.Clear();

                // These enumeration defaults are written as their byte values. Language goes
                // through MfdMiscellaneousConfiguration, which stores only 0 or 1.
                this.Configuration.Miscellaneous.Language = MfdLanguage.English;
                this.Configuration.Miscellaneous.NumberOfParameters = DisplayParameterCount.Four;
                this.Configuration.Units.Speed = MfdSpeedUnits.KilometresPerHour;
                this.Configuration.Units.Distance = MfdDistanceUnits.Metres;
                // Brightness and contrast pass through the 0 to 19 range check in MfdDisplaySetup
                // before being stored.
                this.Configuration.Display.Brightness = 10;
                this.Configuration.Display.Contrast = 10;

                // Assigning null makes the LapTimes setter zero every stored lap time and write
                // nothing back.
                this.LapTiming.LapTimes = null;

                // Acceleration defaults to 0 to 100 and deceleration to 100 to 0, with no
                // distance. Both pairs satisfy the ordering rule that AccelDecelSettings reports
                // through IDataErrorInfo.
                this.AccelerationTest.StartSpeedKmh = 0;
                this.AccelerationTest.EndSpeedKmh = 100;
                this.AccelerationTest.DistanceMetres = 0;

                this.DecelerationTest.StartSpeedKmh = 100;
                this.DecelerationTest.EndSpeedKmh = 0;
                this.DecelerationTest.DistanceMetres = 0;

                // Now set PreSet test defaults

                foreach (PreSetTestSettings item in this.PreSetTests)
                {
                    // Every preset becomes an acceleration test from 0 to 100 with no name.
                    // TestType is set before StartCondition, so the Speed choice is remembered
                    // under acceleration, and setting StartCondition to Speed also writes 0 into
                    // the preset's trigger byte.
                    item.TestType = MfdPresetTestType.Acceleration;
                    item.StartCondition = MfdTestCondition.Speed;
                    item.EndCondition = MfdTestCondition.Speed;
                    item.DistanceMetres = 0;
                    item.StartSpeedKmh = 0;
                    item.EndSpeedKmh = 100;
                    item.Name = string.Empty;
                }
            }

            internal static string GetRcfString(uint value, int length)
            {
                // Pads the decimal digits with leading zeros and puts a space between characters,
                // so 7 at length 3 gives "0 0 7". A value longer than the length, such as 1234 at
                // length 3, is not shortened and gives four tokens.
                return string.Join(" ", value.ToString().PadLeft(length, '0').ToCharArray());
            }

            internal static string GetRcfString(float value, int length)
            {
                // The float is formatted with the invariant culture, so 12.5 at length 5 gives "0 1
                // 2 . 5". SetTargetData joins these tokens
                // back together.
                return string.Join(" ", value.ToString(CultureInfo.InvariantCulture).PadLeft(length, '0').ToCharArray());
            }

            /// <summary>
            /// Gets the screen parameter indices as a RCF string based on what is loaded.
            /// </summary>
            /// <param name="screen">The screen to get the parameters from.</param>
            /// <param name="model">The MFD model to get the screen from.</param>
            /// <returns>The string list of indices.</returns>
            internal static string ScreenParameterIndicesAsRcfString(DisplayScreenType screen, MultiFunctionDisplayModel model)
            {
                // Main screens give an "index IsCan" pair per slot (8 tokens each), the target one
                // pair, and the lap timing screen four bare indices: 22 tokens in all, the count
                // the standard ParseRcfLine expects on its Display line. A screen type with no
                // case here gives an empty string.
                string result = "";

                switch (screen)
                {
                    case DisplayScreenType.Main1:
                        result = ScreenParameterIndicesAsRcfString(model.Eeprom.MainScreen1);
                        break;
                    case DisplayScreenType.Main2:
                        result = ScreenParameterIndicesAsRcfString(model.Eeprom.MainScreen2);
                        break;
                    case DisplayScreenType.LapTiming:
                        result = string.Format("{0} {1} {2} {3}", model.Eeprom.LapTimingScreen.TopLeft, model.Eeprom.LapTimingScreen.TopRight, model.Eeprom.LapTimingScreen.BottomLeft, model.Eeprom.LapTimingScreen.BottomRight);
                        break;
                    case DisplayScreenType.Target:
                        result = ScreenParameterIndicesAsRcfString(model.Eeprom.TargetScreen);
                        break;
                }

                return result;
            }

            static string ScreenParameterIndicesAsRcfString(MultiFunctionDisplayModel.MainScreenDefinition screen)
            {
                // Slots are emitted in the order top left, top right, bottom left, bottom right,
                // which is the order ParseRcfLine reads them back.
                return ScreenParameterIndicesAsRcfString(screen.TopLeft) + " " + ScreenParameterIndicesAsRcfString(screen.TopRight) + " " + ScreenParameterIndicesAsRcfString(screen.BottomLeft) + " " + ScreenParameterIndicesAsRcfString(screen.BottomRight);
            }

            static string ScreenParameterIndicesAsRcfString(MultiFunctionDisplayModel.ScreenParameterDefinition screenDefinition)
            {
                // The CAN flag is written as its stored byte, so a CAN slot at index 12 gives "12
                // 255". The reader treats any non-zero value as CAN.
                return string.Format("{0} {1}", screenDefinition.Index, screenDefinition.IsCan);
            }

            internal static string ScreenParameterIndicesAsRcfString(DisplayScreenType screen, Dsp03ApiModel model) 
            {
                // API form: each slot is one RCF channel index from AvailableChannel. Main screens
                // give 4 tokens each, the target 1 and lap timing 4, which is 13 in all and
                // matches the API ParseRcfLine Display count.
                string result = "";

                switch (screen)
                {
                    case DisplayScreenType.Main1:
                        result = ScreenParameterIndicesAsRcfString(model.Eeprom.Screen1TL)
                            + " " + ScreenParameterIndicesAsRcfString(model.Eeprom.Screen1TR)
                            + " " + ScreenParameterIndicesAsRcfString(model.Eeprom.Screen1BL)
                            + " " + ScreenParameterIndicesAsRcfString(model.Eeprom.Screen1BR);
                        break;
                    case DisplayScreenType.Main2:
                        result = ScreenParameterIndicesAsRcfString(model.Eeprom.Screen2TL)
                            + " " + ScreenParameterIndicesAsRcfString(model.Eeprom.Screen2TR)
                            + " " + ScreenParameterIndicesAsRcfString(model.Eeprom.Screen2BL)
                            + " " + ScreenParameterIndicesAsRcfString(model.Eeprom.Screen2BR);
                        break;
                    case DisplayScreenType.LapTiming:
                        result = string.Format("{0} {1} {2} {3}", model.Eeprom.ScreenLapTimingTL, model.Eeprom.ScreenLapTimingTR, model.Eeprom.ScreenLapTimingBL, model.Eeprom.ScreenLapTimingBR);
                        break;
                    case DisplayScreenType.Target:
                        result = ScreenParameterIndicesAsRcfString(model.Eeprom.ScreenTarget);
                        break;
                }

                return result;
            }

            /// <summary>
            /// Converts the channel struct, module id and index, into the single index used in RCF
            /// files; ParseRcfLine applies the reverse conversion.
            /// </summary>
            static string ScreenParameterIndicesAsRcfString(ChannelInfo_t channel) => string.Format("{0}", AvailableChannel.GetRcfChannelIndexFromChannel_t(channel));

            #endregion

            #region Private Helper

            List<string> GetParameters(int startIndex, int endIndex)
            {
                // Both ends are inclusive, and indices outside the list are skipped rather than
                // thrown. For example, start 3 and end 6 over five names returns the names at 3
                // and 4; a start above the end returns an empty list.
                List<string> results = new List<string>();

                List<string> parameters = this._Model != null ? this._Model.Parameters : ApiModel.Parameters;
                for (int i = startIndex; i <= endIndex; i++)
                {
                    if (i >= 0 && i < parameters.Count)
                        results.Add(parameters[i]);
                }

                return results;
            }

            #endregion // Private Helper
        }
        #endregion // MfdData

        #region MfdConfiguration
        /// <summary>
        /// A wrapper for the general configuration settings
        /// </summary>
        public class MfdConfiguration : BasePropertyChanged
        {
            #region Private member variables

            /// <summary>
            /// Built on first read of their properties and discarded by SetModel, which makes each
            /// one take fresh baselines from the model it is rebuilt against.
            /// </summary>
            MfdUnits units;
            MfdDisplaySetup display;
            MfdMiscellaneousConfiguration miscellaneous;

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="MfdConfiguration"/> class.
            /// </summary>
            internal MfdConfiguration(MultiFunctionDisplayModel model)
            {
                this._Model = model;
            }

            internal MfdConfiguration(Dsp03ApiModel model)
            {
                this.ApiModel = model;
            }

            #endregion // Constructors

            #region Properties

            /// <summary>
            /// Gets or sets the units settings.
            /// </summary>
            public MfdUnits Units
            {
                get
                {
                    if (this.units == null)
                    {
                        // The units wrapper takes its baselines from the model in its constructor.
                        // Its changes are re-raised as "Units" here and then as "Configuration" by
                        // MfdData.
                        this.units = this._Model != null ? new MfdUnits(this._Model) : new MfdUnits(this.ApiModel);
                        this.units.PropertyChanged += (s, e) => { this.RaisePropertyChanged("Units"); };
                    }

                    return this.units;
                }

                set
                {
                    this.units = value;
                    this.RaisePropertyChanged("Units");
                }
            }

            /// <summary>
            /// Gets or sets the display settings.
            /// </summary>
            public MfdDisplaySetup Display
            {
                get
                {
                    if (this.display == null)
                    {
                        // The display wrapper likewise records brightness and contrast baselines
                        // when it is constructed.
                        this.display = this._Model != null ? new MfdDisplaySetup(this._Model) : new MfdDisplaySetup(this.ApiModel);
                        this.display.PropertyChanged += (s, e) => { this.RaisePropertyChanged("Display"); };
                    }

                    return this.display;
                }

                set
                {
                    this.display = value;
                    this.RaisePropertyChanged("Display");
                }
            }

            /// <summary>
            /// Gets or sets the miscellaneous settings.
            /// </summary>
            public MfdMiscellaneousConfiguration Miscellaneous
            {
                get
                {
                    if (this.miscellaneous == null)
                    {
                        // Building this wrapper fixes its language list and baselines from the
                        // model at that moment.
                        this.miscellaneous = this._Model != null ? new MfdMiscellaneousConfiguration(this._Model) : new MfdMiscellaneousConfiguration(this.ApiModel);
                        this.miscellaneous.PropertyChanged += (s, e) => { this.RaisePropertyChanged("Miscellaneous"); };
                    }

                    return this.miscellaneous;
                }

                set
                {
                    this.miscellaneous = value;
                    this.RaisePropertyChanged("Miscellaneous");
                }
            }

            #endregion // Properties

            #region Private Properties

            MultiFunctionDisplayModel _Model { get; set; }

            Dsp03ApiModel ApiModel { get; set; }

            #endregion // Private Properties

            #region Public Methods

            internal void SetModel(MultiFunctionDisplayModel model)
            {
                this._Model = model;
                // Nulling the children goes through the setters, so each raises a notification.
                // The next read then builds new children against the new model, with baselines
                // taken afresh from it.
                this.Units = null;
                this.Display = null;
                this.Miscellaneous = null;
            }

            internal void SetModel(Dsp03ApiModel model)
            {
                this.ApiModel = model;
                // Same reset for the API model. The standard reference is left as it is, and the
                // children test it first when they are rebuilt.
                this.Units = null;
                this.Display = null;
                this.Miscellaneous = null;
            }

            #endregion // Public Methods
        }
        #endregion // MfdConfiguration

        #region MfdDisplaySetup
        /// <summary>
        /// A wrapper for the display eeprom settings
        /// </summary>
        public class MfdDisplaySetup : BasePropertyChanged
        {
            #region Constructors
            /// <summary>
            /// Initializes a new instance of the <see cref="MfdDisplaySetup"/> class.
            /// </summary>
            internal MfdDisplaySetup(MultiFunctionDisplayModel model)
            {
                _Model = model;
                // Runs ResetOnSave straight away, so the values the model holds now become the
                // baseline.
                this.ResetOnSave();
            }

            internal MfdDisplaySetup(Dsp03ApiModel model)
            {
                ApiModel = model;
                this.ResetOnSave();
            }

            #endregion // Constructors

            #region Properties

            /// <summary>
            /// Gets a value indicating whether the configuration has been modified.
            /// </summary>
            public bool IsModified
            {
                // Modified means the current value differs from the value at
                // construction or the last ResetOnSave.
                get { return this.Contrast != this.OldContrast || this.Brightness != this.OldBrightness; }
            }

            /// <summary>
            /// Sets the brightness.
            /// </summary>
            public byte Brightness
            {
                // The two models name this field differently: Brightness in the standard EEPROM,
                // BrightnessPosition in the API one.
                get => _Model != null
                        ? _Model.Eeprom.Brightness
                        : ApiModel.Eeprom.BrightnessPosition;
                set
                {
                    // The value goes through CheckValueInRange with bounds 0 and 19 and is then
                    // cast back to a byte before storing. The same bounds apply to contrast below.
                    if (_Model != null)
                        this._Model.Eeprom.Brightness = (byte)MelmevoModule.CheckValueInRange(0.0, 19.0, (float)value);
                    else
                        ApiModel.Eeprom.BrightnessPosition = (byte)MelmevoModule.CheckValueInRange(0.0, 19.0, (float)value);

                    // The baseline is taken from the model at construction, and it is only
                    // replaced by ResetOnSave.
                    if (this.OldBrightness.HasValue == false)
                    {
                        this.OldBrightness = value;
                    }

                    this.RaisePropertyChanged("Brightness");
                }
            }

            /// <summary>
            /// Sets the contrast.
            /// </summary>
            public byte Contrast
            {
                get => _Model != null
                        ? _Model.Eeprom.Contrast
                        : ApiModel.Eeprom.ContrastPosition;
                set
                {
                    if (_Model != null)
                        this._Model.Eeprom.Contrast = (byte)MelmevoModule.CheckValueInRange(0.0, 19.0, (float)value);
                    else
                        this.ApiModel.Eeprom.ContrastPosition = (byte)MelmevoModule.CheckValueInRange(0.0, 19.0, (float)value);

                    if (this.OldContrast.HasValue == false)
                    {
                        this.OldContrast = value;
                    }

                    this.RaisePropertyChanged("Contrast");
                }
            }
            #endregion // Properties

            #region Private Properties

            MultiFunctionDisplayModel _Model { get; set; }

            Dsp03ApiModel ApiModel { get; set; }

            /// <summary>
            /// The brightness set in the eeprom
            /// </summary>
            private byte? OldBrightness { get; set; }

            /// <summary>
            /// The contrast set in the eeprom
            /// </summary>
            private byte? OldContrast { get; set; }

            #endregion // Private Properties

            #region Public Methods
            public void ResetOnSave()
            {
                // Called after a successful save so the values just written become the new
                // reference for IsModified.
                this.OldContrast = this.Contrast;
                this.OldBrightness = this.Brightness;
            }
            #endregion // Public Methods
        }
        #endregion

        #region MfdMiscellaneousConfiguration
        /// <summary>
        /// A wrapper for general miscellaneous settings
        /// </summary>
        public class MfdMiscellaneousConfiguration : BasePropertyChanged
        {
            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="MfdMiscellaneousConfiguration"/> class.
            /// </summary>
            internal MfdMiscellaneousConfiguration(MultiFunctionDisplayModel model)
            {
                this._Model = model;
                // Initialize records the baselines and builds the language list. It must run
                // before IsModified is read, because IsModified reads the nullable baselines
                // through .Value.
                this.Initialize();
            }

            internal MfdMiscellaneousConfiguration(Dsp03ApiModel model)
            {
                this.ApiModel = model;
                this.Initialize();
            }

            #endregion

            #region Properties

            /// <summary>
            /// Gets a value indicating whether the configuration has been modified.
            /// </summary>
            public bool IsModified
            {
                get
                {
                    // Any of the four settings differing from its baseline counts as modified. The
                    // values are read back through the getters, so stored bytes that fall back to
                    // defaults are compared as those defaults.
                    return this.Language != this.OldLanguage.Value
                        || this.NumberOfParameters != this.OldNumberOfParameters
                        || this.CanBaudRate != this.OldCanBaudRate.Value
                        || this.BrakeTriggerNotification != this.OldBrakeTriggerNotification.Value;
                }
            }

            /// <summary>
            /// Gets or sets the language
            /// </summary>
            public MfdLanguage Language
            {
                // The model keeps only a flag: 0 reads as English and any other value as the
                // alternate language. Which language that is comes from AlternateLanguage.
                get => (_Model != null ? this._Model.Eeprom.DefaultLanguage : ApiModel.Eeprom.DefaultLanguage) != 0
                        ? this.AlternateLanguage
                        : MfdLanguage.English;
                set
                {
                    // A language whose enum value is 0 stores 0, and every other language stores
                    // 1. Picking the alternate therefore writes 1, and the getter then returns
                    // whatever AlternateLanguage resolves to.
                    if (_Model != null)
                        this._Model.Eeprom.DefaultLanguage = (int)value == 0 ? (byte)value : (byte)1;
                    else
                        ApiModel.Eeprom.DefaultLanguage = (int)value == 0 ? (byte)value : (byte)1;

                    if (this.OldLanguage.HasValue == false)
                    {
                        this.OldLanguage = value;
                    }

                    this.RaisePropertyChanged("Language");
                }
            }

            /// <summary>
            /// Gets the alternate language
            /// </summary>
            public MfdLanguage AlternateLanguage
            {
                get 
                { 
                    if (_Model != null)
                    {
                        // A stored byte that is not a defined MfdLanguage value falls back to
                        // English.
                        return Enum.IsDefined(typeof(MfdLanguage), (int)this._Model.Eeprom.AlternateLanguage)
                            ? (MfdLanguage)this._Model.Eeprom.AlternateLanguage
                            : MfdLanguage.English;
                    }
                    else
                    {
                        return Enum.IsDefined(typeof(MfdLanguage), (int)ApiModel.Eeprom.OtherLanguage)
                            ? (MfdLanguage)ApiModel.Eeprom.OtherLanguage
                            : MfdLanguage.English;
                    }
                }
            }

            /// <summary>
            /// Gets the available languages.
            /// </summary>
            public ReadOnlyCollection<MfdLanguage> AvailableLanguages { get; private set; }

            /// <summary>
            /// Gets or sets the number of parameters
            /// </summary>
            public DisplayParameterCount NumberOfParameters
            {
                get
                {
                    if (_Model != null)
                    {
                        // A stored byte that is not a defined count reads as Four. The setter
                        // writes the enum value as a byte with no check.
                        return Enum.IsDefined(typeof(DisplayParameterCount), (int)this._Model.Eeprom.IsFourParams)
                            ? (DisplayParameterCount)this._Model.Eeprom.IsFourParams
                            : DisplayParameterCount.Four;
                    }
                    else
                    {
                        return Enum.IsDefined(typeof(DisplayParameterCount), (int)ApiModel.Eeprom.FourParamsPerPage)
                            ? (DisplayParameterCount)ApiModel.Eeprom.FourParamsPerPage
                            : DisplayParameterCount.Four;
                    }
                }
                set
                {
                    if (_Model != null)
                        this._Model.Eeprom.IsFourParams = (byte)value;
                    else
                        this.ApiModel.Eeprom.FourParamsPerPage = (byte)value;

                    if (this.OldNumberOfParameters.HasValue == false)
                    {
                        this.OldNumberOfParameters = value;
                    }

                    this.RaisePropertyChanged("NumberOfParameters");
                }
            }

            /// <summary>
            /// Gets or sets the CAN baud rate
            /// </summary>
            public MfdCanBaudRate CanBaudRate
            {
                get
                {
                    if (_Model != null)
                    {
                        // Bytes outside the defined baud rates read as FiveHundredKBit, and that
                        // fallback is also what Initialize records as the baseline.
                        return Enum.IsDefined(typeof(MfdCanBaudRate), (int)this._Model.Eeprom.CanBaudRate)
                            ? (MfdCanBaudRate)this._Model.Eeprom.CanBaudRate
                            : MfdCanBaudRate.FiveHundredKBit;
                    }
                    else
                    {
                        return Enum.IsDefined(typeof(MfdCanBaudRate), (int)ApiModel.Eeprom.CanBaudRate)
                            ? (MfdCanBaudRate)ApiModel.Eeprom.CanBaudRate
                            : MfdCanBaudRate.FiveHundredKBit;
                    }
                }

                set
                {
                    if (_Model != null)
                        this._Model.Eeprom.CanBaudRate = (byte)value;
                    else
                        ApiModel.Eeprom.CanBaudRate = (byte)value;

                    if (this.OldCanBaudRate.HasValue == false)
                    {
                        this.OldCanBaudRate = value;
                    }

                    this.RaisePropertyChanged("CanBaudRate");
                }
            }

            /// <summary>
            /// Gets or sets the setting for showing trigger notifications
            /// </summary>
            public bool BrakeTriggerNotification
            {
                // Any non-zero byte reads as on. The setter writes 255 for on and 0 for off.
                get => _Model != null
                        ? this._Model.Eeprom.NotifyOnBrakeTrigger != 0
                        : ApiModel.Eeprom.BraketriggerNotify != 0;

                set
                {
                    if (_Model != null)
                        this._Model.Eeprom.NotifyOnBrakeTrigger = (value ? (byte)255 : (byte)0);
                    else
                        ApiModel.Eeprom.BraketriggerNotify = (value ? (byte)255 : (byte)0);

                    if (this.OldBrakeTriggerNotification.HasValue == false)
                    {
                        this.OldBrakeTriggerNotification = value;
                    }

                    this.RaisePropertyChanged("BrakeTriggerNotification");
                }
            }

            #endregion // Properties

            #region Private Properties

            MultiFunctionDisplayModel _Model { get; set; }

            Dsp03ApiModel ApiModel { get; set; }

            /// <summary>
            /// The language set in the eeprom
            /// </summary>
            private MfdLanguage? OldLanguage { get; set; }

            /// <summary>
            /// The number of parameters set in the eeprom
            /// </summary>
            private DisplayParameterCount? OldNumberOfParameters { get; set; }

            /// <summary>
            /// The CAN baud rate set in the eeprom
            /// </summary>
            private MfdCanBaudRate? OldCanBaudRate { get; set; }

            /// <summary>
            /// The trigger notification set in the eeprom
            /// </summary>
            private bool? OldBrakeTriggerNotification { get; set; }

            #endregion // Private Properties


            #region Public Methods
            public void ResetOnSave()
            {
                // Makes the current values the new baseline after a save, so IsModified reads
                // false until a setting is changed again.
                this.OldLanguage = this.Language;
                this.OldNumberOfParameters = this.NumberOfParameters;
                this.OldCanBaudRate = this.CanBaudRate;
                this.OldBrakeTriggerNotification = this.BrakeTriggerNotification;
            }
            #endregion // Public Methods

            #region Helpers

            void Initialize()
            {
                // Baselines come from the model through the getters, so undefined stored bytes are
                // recorded as their fallback values.
                this.OldLanguage = Language;
                this.OldNumberOfParameters = NumberOfParameters;
                this.OldCanBaudRate = CanBaudRate;
                this.OldBrakeTriggerNotification = BrakeTriggerNotification;

                // The list is fixed here: English first, then whatever AlternateLanguage resolves
                // to at construction. It is rebuilt only when MfdConfiguration.SetModel causes a
                // new wrapper to be built.
                List<MfdLanguage> availableLanguages = new List<MfdLanguage>();
                availableLanguages.Add(MfdLanguage.English);
                availableLanguages.Add(this.AlternateLanguage);

                this.AvailableLanguages = new ReadOnlyCollection<MfdLanguage>(availableLanguages);
            }

            #endregion // Helpers
        }
        #endregion // MfdMiscellaneousConfiguration

        #region MfdUnits
        /// <summary>
        /// A wrapper for the MFD units
        /// </summary>
        public class MfdUnits : BasePropertyChanged
        {
            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="MfdUnits"/> class.
            /// </summary>
            internal MfdUnits(MultiFunctionDisplayModel model)
            {
                _Model = model;
                // ResetOnSave records the speed and distance units held in the model as the
                // baseline, so IsModified starts false.
                this.ResetOnSave();
            }

            internal MfdUnits(Dsp03ApiModel model)
            {
                ApiModel = model;
                this.ResetOnSave();
            }

            #endregion // Constructors

            #region Properties

            /// <summary>
            /// Gets a value indicating whether the configuration has been modified.
            /// </summary>
            public bool IsModified
            {
                get
                {
                    // Both baselines are set by the constructor, so .Value can be read here.
                    return this.Distance != this.OldDistance.Value
                        || this.Speed != this.OldSpeed.Value;
                }
            }

            /// <summary>
            /// Gets or sets the speed units
            /// </summary>
            public MfdSpeedUnits Speed
            {
                get
                {
                    if (_Model != null)
                    {
                        // A byte that is not a defined MfdSpeedUnits value reads as
                        // KilometresPerHour. The setter writes the enum value back unchecked.
                        return Enum.IsDefined(typeof(MfdSpeedUnits), (int)this._Model.Eeprom.VelocityIsMph)
                            ? (MfdSpeedUnits)this._Model.Eeprom.VelocityIsMph
                            : MfdSpeedUnits.KilometresPerHour;
                    }
                    else
                    {
                        return Enum.IsDefined(typeof(MfdSpeedUnits), (int)ApiModel.Eeprom.VelocityIsMph)
                            ? (MfdSpeedUnits)ApiModel.Eeprom.VelocityIsMph
                            : MfdSpeedUnits.KilometresPerHour;
                    }
                }

                set
                {
                    if (_Model != null)
                        this._Model.Eeprom.VelocityIsMph = (byte)value;
                    else
                        ApiModel.Eeprom.VelocityIsMph = (byte)value;

                    // The baseline is taken from the model at construction and replaced by ResetOnSave.
                    if (this.OldSpeed.HasValue == false)
                    {
                        this.OldSpeed = value;
                    }

                    this.RaisePropertyChanged("Speed");
                }
            }

            /// <summary>
            /// Gets or sets the distance units
            /// </summary>
            public MfdDistanceUnits Distance
            {
                get
                {
                    if (_Model != null)
                    {
                        // A byte that is not a defined MfdDistanceUnits value reads as Metres.
                        return Enum.IsDefined(typeof(MfdDistanceUnits), (int)this._Model.Eeprom.DistanceIsMetres)
                            ? (MfdDistanceUnits)this._Model.Eeprom.DistanceIsMetres
                            : MfdDistanceUnits.Metres;
                    }
                    else
                    {
                        return Enum.IsDefined(typeof(MfdDistanceUnits), (int)ApiModel.Eeprom.DistanceIsMetres)
                            ? (MfdDistanceUnits)ApiModel.Eeprom.DistanceIsMetres
                            : MfdDistanceUnits.Metres;
                    }
                }
                set
                {
                    if (_Model != null)
                        this._Model.Eeprom.DistanceIsMetres = (byte)value;
                    else
                        ApiModel.Eeprom.DistanceIsMetres = (byte)value;

                    if (this.OldDistance.HasValue == false)
                    {
                        this.OldDistance = value;
                    }

                    this.RaisePropertyChanged("Distance");
                }
            }
            #endregion // Properties

            #region Private Properties

            MultiFunctionDisplayModel _Model { get; set; }

            Dsp03ApiModel ApiModel { get; set; }

            private MfdSpeedUnits? OldSpeed { get; set; }

            private MfdDistanceUnits? OldDistance { get; set; }

            #endregion


            #region Public Methods
            public void ResetOnSave()
            {
                // Called after a save so the units just written become the reference for
                // IsModified.
                this.OldDistance = this.Distance;
                this.OldSpeed = this.Speed;
            }
            #endregion // Public Methods
        }
        #endregion // MfdUnits
    }
}
