/*
 * Holds the lap-timing gate settings for editing. The constructor decodes the start/finish gate,
 * the finish gate and each nonzero entry of the stored Splits array from the model's EEPROM image,
 * converting radians to minutes. It also reads gate width, retrigger time, CAN pulse width and the
 * split-to-split flag. Edits arrive through the public properties and four commands (load from
 * file, clear, capture a gate from the connected unit, save to file); the gate and split setters
 * raise notifications and set SplitDataHasChanged. PropertyHasChanged is the return path: given a
 * property name, it writes that one value back into an EepromDefinition passed by reference. Gate
 * width is kept in metres and converted to the user's distance units only inside GateWidth.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Melmevo.Core;
using Melmevo.FileRoutines;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Properties;
using Melmevo.WPF.Utilities;
using Melmevo.FileRoutines.Win;
using Melmevo.Core.Win;
using GalaSoft.MvvmLight.Messaging;

namespace Melmevo.VBox.Setup
{
    public class LapBeacon : BasePropertyChanged
    {
        #region Constructor

        /// <summary>
        /// Fields are assigned directly rather than through the setters, so construction raises no
        /// notifications and SplitDataHasChanged stays false. MaximumSplitCount limits how many
        /// intermediates OnSplitsLoaded keeps and how many EEPROM slots PropertyHasChanged fills.
        /// </summary>
        public LapBeacon(ref Model _model, MelmevoModule module, int maximumSplitCount)
        {
            this.Model = _model;
            this.Module = module;
            this.MaximumSplitCount = maximumSplitCount;
            this.splitIndex = 0;
            this.canPulseWidth = _model.eeprom.LapTimingCanPulseWidth;
            this.timeBeforeRetrigger = _model.eeprom.TimeBeforeReTrigger;
            this.splitToSplitTime = _model.eeprom.LapTimingSplitToSplitTime;
            this.gateWidthMetres = _model.eeprom.GateWidth;
            // A gate whose main latitude and longitude radians are both exactly zero counts as
            // unset and becomes a default SplitPoint. PropertyHasChanged writes zeros for invalid
            // gates, so the two directions agree.
            if (_model.eeprom.StartLine.LongitudeRadians != 0.0 || _model.eeprom.StartLine.LatitudeRadians != 0.0)
            {
                this.startFinish = new SplitPoint(SplitType.StartFinish,
                    ((Enum)SplitType.StartFinish).LocalisedString(),
                    (LongitudeMinutes)Maths.RadiansToMinutes(_model.eeprom.StartLine.LongitudeRadians),
                    (LatitudeMinutes)Maths.RadiansToMinutes(_model.eeprom.StartLine.LatitudeRadians),
                    (LongitudeMinutes)Maths.RadiansToMinutes(_model.eeprom.StartLine.LongitudeRadiansMinus10),
                    (LatitudeMinutes)Maths.RadiansToMinutes(_model.eeprom.StartLine.LatitudeRadiansMinus10));
            }
            else
            {
                this.startFinish = new SplitPoint();
            }
            if (_model.eeprom.FinishLine.LongitudeRadians != 0.0 || _model.eeprom.FinishLine.LatitudeRadians != 0.0)
            {
                this.finish = new SplitPoint(SplitType.Finish,
                    ((Enum)SplitType.Finish).LocalisedString(),
                    (LongitudeMinutes)Maths.RadiansToMinutes(_model.eeprom.FinishLine.LongitudeRadians),
                    (LatitudeMinutes)Maths.RadiansToMinutes(_model.eeprom.FinishLine.LatitudeRadians),
                    (LongitudeMinutes)Maths.RadiansToMinutes(_model.eeprom.FinishLine.LongitudeRadiansMinus10),
                    (LatitudeMinutes)Maths.RadiansToMinutes(_model.eeprom.FinishLine.LatitudeRadiansMinus10));
            }
            else
            {
                this.finish = new SplitPoint();
            }
            // Unset slots are skipped rather than kept as placeholders, so gaps close up. For
            // example, slots 0 and 2 set with slot 1 zero give a two-item list, which
            // PropertyHasChanged later writes back to slots 0 and 1.
            List<SplitPoint> tempSplits = new List<SplitPoint>();
            for (int i = 0; i < _model.eeprom.Splits.Length; i++)
            {
                if (_model.eeprom.Splits[i].LongitudeRadians != 0.0 || _model.eeprom.Splits[i].LatitudeRadians != 0.0)
                {
                    tempSplits.Add(new SplitPoint(SplitType.Intermediate,
                    ((Enum)SplitType.Intermediate).LocalisedString(),
                    (LongitudeMinutes)Maths.RadiansToMinutes(_model.eeprom.Splits[i].LongitudeRadians),
                    (LatitudeMinutes)Maths.RadiansToMinutes(_model.eeprom.Splits[i].LatitudeRadians),
                    (LongitudeMinutes)Maths.RadiansToMinutes(_model.eeprom.Splits[i].LongitudeRadiansMinus10),
                    (LatitudeMinutes)Maths.RadiansToMinutes(_model.eeprom.Splits[i].LatitudeRadiansMinus10)));
                }
            }
            // With no stored splits the field stays null rather than becoming an empty collection;
            // SplitPoints, CanClearSplits and PropertyHasChanged all test for null.
            if (tempSplits.Count > 0)
            {
                this.splits = new ReadOnlyCollection<SplitPoint>(tempSplits);
            }
            // Gate width is shown in the user's distance units, so a units change re-raises
            // GateWidth and bindings read the newly converted value; the stored metre value is not
            // touched.
            FormatOptions.Instance.Distance.PropertyChanged +=
                (s, e) => 
                { 
                    if (e.PropertyName == "Units")
                        RaisePropertyChanged("GateWidth"); 
                };
            // Only the StartFinishLine, FinishLine and Splits setters set this flag to true;
            // nothing in this class clears it after construction.
            SplitDataHasChanged = false;
        }
        #endregion

        #region Properties

        private int splitIndex { get; set; }
        private Model Model;
        private MelmevoModule Module;
        /// <summary>
        /// Kept in metres whatever the display units; GateWidth converts on every get and set, and
        /// PropertyHasChanged writes this metre value to the EEPROM.
        /// </summary>
        private double gateWidthMetres;
        private double timeBeforeRetrigger;
        private int canPulseWidth;
        /// <summary>
        /// Raw EEPROM value, exposed to bindings as the bool SplitToSplitTime.
        /// </summary>
        private int splitToSplitTime;
        private SplitPoint startFinish;
        private SplitPoint finish;
        private ReadOnlyCollection<SplitPoint> splits;

        public double TimeBeforeRetrigger 
        {
	        get { return timeBeforeRetrigger; }
	        set { timeBeforeRetrigger = value; RaisePropertyChanged("TimeBeforeRetrigger"); }
        }
        public int CanPulseWidth
        {
	        get { return canPulseWidth; }
	        set { canPulseWidth = value; RaisePropertyChanged("CanPulseWidth"); }
        }
        /// <summary>
        /// Any nonzero stored value reads as true, but setting true always stores 255. A stored 1
        /// therefore becomes 255 once the flag is written back.
        /// </summary>
        public bool SplitToSplitTime
        {
            get { return splitToSplitTime != 0; }
            set { splitToSplitTime = value ? 255 : 0; RaisePropertyChanged("SplitToSplitTime"); }
        }
        /// <summary>
        /// Setting either gate also calls CommandHelper.RefreshCommands and marks split data as
        /// changed; the can-execute checks of ClearSplits and SaveSplits depend on gate validity.
        /// </summary>
        public SplitPoint StartFinishLine 
        {
            get { return startFinish; }
            set { startFinish = value; RaisePropertyChanged("StartFinishLine"); CommandHelper.RefreshCommands();SplitDataHasChanged = true;}
        }
        public SplitPoint FinishLine 
        {
            get { return finish; }
            set { finish = value; RaisePropertyChanged("FinishLine"); CommandHelper.RefreshCommands(); SplitDataHasChanged = true;}
        }
        public ReadOnlyCollection<SplitPoint> Splits 
        {
            get { return splits; }
            // Private, so only OnSplitsLoaded and ExecuteClearSplits replace the list. Each
            // replacement also raises SplitPoints, because that text is derived from the list.
            private set
            {
                splits = value;
                splitIndex = splits == null ? 0 : splits.Count;
                RaisePropertyChanged("Splits");
                RaisePropertyChanged("SplitPoints");
                SplitDataHasChanged = true;
            }
        }

        public bool SplitDataHasChanged { get; set; }
        /// <summary>
        /// Builds one line per split from SplitPoint.ToString and trims the line break AppendLine
        /// leaves after the last entry. Two splits give two lines with nothing after the second. A
        /// null or empty list shows the localised SplitType_None text instead.
        /// </summary>
        public string SplitPoints
        {
            get 
            {
                if (splits == null || splits.Count == 0)
                    return Melmevo.DataSource.Resources.SplitType_None;
                StringBuilder s = new StringBuilder();
                foreach (SplitPoint splitPoint in splits)
                {
                    s.AppendLine(splitPoint.ToString());
                }
                return s.ToString().TrimEnd('\r','\n');
            }
        }

        readonly int MaximumSplitCount;
        /// <summary>
        /// The getter converts metres to the current user units and rounds to two decimals, so
        /// 12.3456 user units shows as 12.35. The setter converts back to metres and narrows
        /// through float, so a round trip can differ slightly from the value typed.
        /// </summary>
        public float GateWidth
        {
            get
            {
                return (float)Melmevo.Core.Maths.Round(GpsUnitsConverter.DistanceMetresToUserUnits(gateWidthMetres, FormatOptions.Instance.Distance.Units),2);
            }
            set
            {
                gateWidthMetres = (float)GpsUnitsConverter.DistanceUserUnitsToMetres(value, FormatOptions.Instance.Distance.Units);
                RaisePropertyChanged("GateWidth");
            }
        }

        #endregion

        #region Commands

        #region LoadSplits
        ICommand loadSplits;
        /// <summary>
        /// Created on first read and then reused, so every binding shares one instance;
        /// ClearSplits, SetSplits and SaveSplits follow the same pattern.
        /// </summary>
        public ICommand LoadSplits
        {
            get
            {
                if (loadSplits == null)
                {
                    loadSplits = new Melmevo.Core.Win.MelmevoCommand(ExecuteLoadSplits, CanLoadSplits);
                }
                return loadSplits;
            }
        }
        #endregion

        #region ClearSplits
        ICommand clearSplits;
        public ICommand ClearSplits
        {
            get
            {
                if (clearSplits == null)
                {
                    clearSplits = new Melmevo.Core.Win.MelmevoCommand(ExecuteClearSplits, CanClearSplits);
                }
                return clearSplits;
            }
        }
        #endregion

        #region SetSplits
        ICommand setSplits;
        public ICommand SetSplits
        {
            get
            {
                if (setSplits == null)
                {
                    setSplits = new Melmevo.Core.Win.MelmevoCommand(ExecuteSetSplits, CanSetSplits);
                }
                return setSplits;
            }
        }
        #endregion

        #region SaveSplits
        ICommand saveSplits;
        public ICommand SaveSplits
        {
            get
            {
                if (saveSplits == null)
                {
                    saveSplits = new Melmevo.Core.Win.MelmevoCommand(ExecuteSaveSplits, CanSaveSplits);
                }
                return saveSplits;
            }
        }
        #endregion

        #endregion

        #region PropertyHasChanged
        /// <summary>
        /// Copies one edited property into the caller's EEPROM structure. The structure is passed
        /// by ref so that the nested gate fields written here reach the caller's copy rather than a
        /// local one. The case labels use the same names the setters raise, and any other name
        /// throws ArgumentException.
        /// </summary>
        internal void PropertyHasChanged(ref Model.EepromDefinition eeprom, string propertyName)
        {
            switch (propertyName)
            {
                case "GateWidth":
                    // The metre value is written, not the user-unit value GateWidth shows.
                    eeprom.GateWidth = (float)this.gateWidthMetres;
                    break;
                case "StartFinishLine":
                    // An invalid gate is stored as all zeros, which the constructor reads back as
                    // unset.
                    eeprom.StartLine.LatitudeRadians = startFinish.IsValid ? Maths.MinutesToRadians(startFinish.LatitudeMinutes) : 0;
                    eeprom.StartLine.LongitudeRadians = startFinish.IsValid ? Maths.MinutesToRadians(startFinish.LongitudeMinutes) : 0;
                    eeprom.StartLine.LatitudeRadiansMinus10 = startFinish.IsValid ? Maths.MinutesToRadians(startFinish.LatitudeMinutesMinus10) : 0;
                    eeprom.StartLine.LongitudeRadiansMinus10 = startFinish.IsValid ? Maths.MinutesToRadians(startFinish.LongitudeMinutesMinus10) : 0;
                    break;
                case "FinishLine":
                    eeprom.FinishLine.LatitudeRadians = finish.IsValid ? Maths.MinutesToRadians(finish.LatitudeMinutes) : 0;
                    eeprom.FinishLine.LongitudeRadians = finish.IsValid ? Maths.MinutesToRadians(finish.LongitudeMinutes) : 0;
                    eeprom.FinishLine.LatitudeRadiansMinus10 = finish.IsValid ? Maths.MinutesToRadians(finish.LatitudeMinutesMinus10) : 0;
                    eeprom.FinishLine.LongitudeRadiansMinus10 = finish.IsValid ? Maths.MinutesToRadians(finish.LongitudeMinutesMinus10) : 0;
                    break;
                case "Splits":
                    // Valid and invalid splits both take a slot; an invalid one writes zeros in
                    // its slot.
                    int i = 0;
                    if (Splits != null)
                    {
                        foreach (SplitPoint splitPoint in Splits)
                        {
                            // Splits beyond MaximumSplitCount are not written.
                            if (i >= this.MaximumSplitCount)
                                break;
                            eeprom.Splits[i].LatitudeRadians = splitPoint.IsValid ? Maths.MinutesToRadians(splitPoint.LatitudeMinutes) : 0;
                            eeprom.Splits[i].LongitudeRadians = splitPoint.IsValid ? Maths.MinutesToRadians(splitPoint.LongitudeMinutes) : 0;
                            eeprom.Splits[i].LatitudeRadiansMinus10 = splitPoint.IsValid ? Maths.MinutesToRadians(splitPoint.LatitudeMinutesMinus10) : 0;
                            eeprom.Splits[i].LongitudeRadiansMinus10 = splitPoint.IsValid ? Maths.MinutesToRadians(splitPoint.LongitudeMinutesMinus10) : 0;
                            i++;
                        }
                    }
                    // Zero-fills the remaining slots so that splits removed since the last write
                    // do not remain. With a maximum of 8 and 3 splits, slots 0 to 2 get
                    // coordinates and slots 3 to 7 are cleared.
                    while (i < this.MaximumSplitCount)
                    {
                        eeprom.Splits[i].LatitudeRadians = 0;
                        eeprom.Splits[i].LongitudeRadians = 0;
                        eeprom.Splits[i].LatitudeRadiansMinus10 = 0;
                        eeprom.Splits[i].LongitudeRadiansMinus10 = 0;
                        i++;
                    }
                    break;
                case "TimeBeforeRetrigger":
                    eeprom.TimeBeforeReTrigger = (float)this.timeBeforeRetrigger;
                    break;
                case "CanPulseWidth":
                    eeprom.LapTimingCanPulseWidth = this.canPulseWidth;
                    break;
                case "SplitToSplitTime":
                    // Writes the raw int, so an enabled flag is stored as 255.
                    eeprom.LapTimingSplitToSplitTime = this.splitToSplitTime;
                    break;
                // Display text derived from Splits; there is nothing separate to store.
                case "SplitPoints": break;
                default:
                    throw new ArgumentException(string.Format("VBox05-100HzSpeedSensor.LapBeacon property not recognised : {0}", propertyName));
            }
        }
        #endregion

        #region LoadFile Methods

        bool CanLoadSplits(object param)
        {
            return true;
        }
        /// <summary>
        /// A null parameter loads start/finish, finish and intermediates from one file. A SplitType
        /// parameter loads just that category, and any other value does nothing. SplitFile.Load is
        /// given the callback that applies the result.
        /// </summary>
        void ExecuteLoadSplits(object param)
        {
            if (param == null)
            {
                Melmevo.FileRoutines.Win.SplitFile.Load(new Action<Melmevo.FileRoutines.SplitFile.LoadCompleteEventArgs>(AllLoaded));
            }
            else if (param is SplitType)
            {
                SplitType splitType = (SplitType)param;
                if (splitType == SplitType.StartFinish)
                {
                    Melmevo.FileRoutines.Win.SplitFile.Load(new Action<Melmevo.FileRoutines.SplitFile.LoadCompleteEventArgs>(StartFinishLoaded));
                }
                else if (splitType == SplitType.Finish)
                {
                    Melmevo.FileRoutines.Win.SplitFile.Load(new Action<Melmevo.FileRoutines.SplitFile.LoadCompleteEventArgs>(FinishLoaded));
                }
                else if (splitType == SplitType.Intermediate)
                {
                    Melmevo.FileRoutines.Win.SplitFile.Load(new Action<Melmevo.FileRoutines.SplitFile.LoadCompleteEventArgs>(SplitsLoaded));
                }
            }
        }
        /// <summary>
        /// OnSplitsLoaded processes the types in the order they are passed here.
        /// </summary>
        private void AllLoaded(Melmevo.FileRoutines.SplitFile.LoadCompleteEventArgs e)
        {
            OnSplitsLoaded(e.SplitPoints, SplitType.StartFinish, SplitType.Finish, SplitType.Intermediate);
        }
        private void SplitsLoaded(Melmevo.FileRoutines.SplitFile.LoadCompleteEventArgs e)
        {
            OnSplitsLoaded(e.SplitPoints, SplitType.Intermediate);
        }
        private void StartFinishLoaded(Melmevo.FileRoutines.SplitFile.LoadCompleteEventArgs e)
        {
            OnSplitsLoaded(e.SplitPoints, SplitType.StartFinish);
        }
        private void FinishLoaded(Melmevo.FileRoutines.SplitFile.LoadCompleteEventArgs e)
        {
            OnSplitsLoaded(e.SplitPoints, SplitType.Finish);
        }
        /// <summary>
        /// Applies the points of the requested types from a loaded file. A null or empty file
        /// changes nothing. If intermediates were requested but the file holds none, Splits is
        /// cleared to null.
        /// </summary>
        private void OnSplitsLoaded(List<SplitPoint> splits, params SplitType[] splitType)
        {
            int totalSplits = 0;
            if (splits != null && splits.Count > 0)
            {
                // Created only when intermediates were requested. Intermediate points are reached
                // only through that type's filter, so the Count check below never meets a null
                // list.
                List<SplitPoint> newSplits = null;
                if (splitType.Contains(SplitType.Intermediate))
                {
                    newSplits = new List<SplitPoint>();
                }
                for (int i = 0; i < splitType.Length; i++)                 
                {
                    // For StartFinish or Finish, every match is assigned in turn through the
                    // setter, so when the file holds several, the last one wins.
                    foreach (SplitPoint splitPoint in splits.Where(s => s.Type == splitType[i]))
                    {
                        if (splitPoint.Type == SplitType.StartFinish)
                        {
                            this.StartFinishLine = new SplitPoint(splitPoint);
                        }
                        else if (splitPoint.Type == SplitType.Finish)
                        {
                            this.FinishLine = new SplitPoint(splitPoint);
                        }
                        else if (splitPoint.Type == SplitType.Intermediate)
                        {
                            // Every intermediate is counted, but only the first MaximumSplitCount
                            // are kept. A file with 11 and a maximum of 8 keeps the first 8, and
                            // the message below reports 11 and 8.
                            totalSplits++;
                            if (newSplits.Count < this.MaximumSplitCount)
                            {
                                newSplits.Add(new SplitPoint(splitPoint));
                            }
                        }
                    }
                }
                if (newSplits != null)
                {
                    if (newSplits.Count > 0)
                    {
                        this.Splits = new ReadOnlyCollection<SplitPoint>(newSplits);
                    }
                    else
                    {
                        this.Splits = null;
                    }
                    if (totalSplits > this.MaximumSplitCount)
                    {
                        InformationMessage msg = new InformationMessage(string.Format(VBox05_100HzSpeedSensorResources.TooManySplitsMessage, totalSplits, this.MaximumSplitCount),
                            BaseModulesResources.Information);
                        // Sent through the MVVM Light default messenger with the
                        // SlidingInformationMessage token, so it reaches only recipients
                        // registered for that token.
                        Messenger.Default.Send(msg, "SlidingInformationMessage");
                    }
                }
            }
        }
        #endregion

        #region ClearSplits Methods

        /// <summary>
        /// A null parameter means all categories and is enabled when either gate is valid or any
        /// intermediate exists. A SplitType is enabled only when that category holds something.
        /// Other parameter types return false. CanSaveSplits reuses this check.
        /// </summary>
        bool CanClearSplits(object param)
        {
            bool result = false;
            if (param == null)
            {
                if (startFinish.IsValid ||
                    finish.IsValid ||
                   (splits != null && splits.Count > 0))
                {
                    result = true;
                }
            }
            else if (param is SplitType)
            {
                SplitType type = (SplitType)param;
                if (type == SplitType.StartFinish && startFinish.IsValid)
                {
                    result = true;
                }
                else if (type == SplitType.Finish && finish.IsValid)
                {
                    result = true;
                }
                else if (type == SplitType.Intermediate && splits != null && splits.Count > 0)
                {
                    result = true;
                }
            }
            return result;
        }
        /// <summary>
        /// Clears through the property setters, so notifications fire and SplitDataHasChanged
        /// becomes true. A cleared gate becomes a default SplitPoint, and cleared intermediates
        /// become null.
        /// </summary>
        void ExecuteClearSplits(object param)
        {
            if (param == null)
            {
                this.StartFinishLine = new SplitPoint();
                this.FinishLine = new SplitPoint();
                this.Splits = null;
            }
            else if (param is SplitType)
            {
                SplitType type = (SplitType)param;
                if (type == SplitType.StartFinish)
                {
                    this.StartFinishLine = new SplitPoint();
                }
                else if (type == SplitType.Finish)
                {
                    this.FinishLine = new SplitPoint();
                }
                else if (type == SplitType.Intermediate)
                {
                    this.Splits = null;
                }
            }
        }
        #endregion

        #region SetSplits Methods

        /// <summary>
        /// Only StartFinish and Finish can be captured from the unit, and only while the module is
        /// not busy, its port is open and the unit reports a speed above 5 km/h.
        /// </summary>
        bool CanSetSplits(object param)
        {
            if (!(param is SplitType))
                return false;
            SplitType splitType = (SplitType)param;
            return !Module.IsBusy &&
                Module.Port.IsOpen &&
                 Module.Port.VBoxData.SpeedKilometresPerHour > 5 &&
                 (splitType == SplitType.StartFinish || splitType == SplitType.Finish);
        }

        /// <summary>
        /// After SetGatePosition succeeds, reads back one gate-sized block from the unit and
        /// decodes it as a VirtualGateDefinition. A failed set, a null reply or a reply of the
        /// wrong length leaves the current gate unchanged.
        /// </summary>
        void ExecuteSetSplits(object param)
        {
            if (param is SplitType)
            {
                SplitType splitType = (SplitType)param;
                if (Module.Port.SetGatePosition(splitType))
                {
                    List<byte> data;
                    // Marshal.SizeOf of a VirtualGateDefinition gives its 32-byte marshalled size,
                    // which is the reply length required below.
                    int size = System.Runtime.InteropServices.Marshal.SizeOf(Model.eeprom.StartLine);
                    // The first download argument depends on the gate type. The else branch covers
                    // Finish, the only other type CanSetSplits allows.
                    if (splitType == SplitType.StartFinish)
                    {
                        data = Module.Port.DownloadFromUnit_StandardProtocol(232, size);
                    }
                    else
                    {
                        data =Module.Port.DownloadFromUnit_StandardProtocol(264, size);
                    }
                    if (data != null && data.Count == size)
                    {
                        var gate = (Model.VirtualGateDefinition)StructureFunctions.Create(data.ToArray(), typeof(Model.VirtualGateDefinition));
                        if (splitType == SplitType.StartFinish)
                        {
                            // Converted from radians to minutes as in the constructor, and
                            // assigned through the setter so that notifications and change
                            // tracking apply.
                            this.StartFinishLine = new SplitPoint(SplitType.StartFinish,
                                ((Enum)SplitType.StartFinish).LocalisedString(),
                                (LongitudeMinutes)Maths.RadiansToMinutes(gate.LongitudeRadians),
                                (LatitudeMinutes)Maths.RadiansToMinutes(gate.LatitudeRadians),
                                (LongitudeMinutes)Maths.RadiansToMinutes(gate.LongitudeRadiansMinus10),
                                (LatitudeMinutes)Maths.RadiansToMinutes(gate.LatitudeRadiansMinus10));
                        }
                        else
                        {
                            this.FinishLine = new SplitPoint(SplitType.Finish,
                                ((Enum)SplitType.Finish).LocalisedString(),
                                (LongitudeMinutes)Maths.RadiansToMinutes(gate.LongitudeRadians),
                                (LatitudeMinutes)Maths.RadiansToMinutes(gate.LatitudeRadians),
                                (LongitudeMinutes)Maths.RadiansToMinutes(gate.LongitudeRadiansMinus10),
                                (LatitudeMinutes)Maths.RadiansToMinutes(gate.LatitudeRadiansMinus10));
                        }
                    }
                }
            }
        }

        #endregion

        #region SaveSplits Methods

        /// <summary>
        /// Enabled in exactly the cases where clearing is.
        /// </summary>
        bool CanSaveSplits(object param)
        {
            return CanClearSplits(param);
        }
        /// <summary>
        /// Saves every valid point: start/finish first, then finish, then valid intermediates in
        /// list order. The parameter is not read, so the whole set is saved whichever category
        /// enabled the command. Invalid intermediates are dropped, so a set holding only invalid
        /// points saves an empty list.
        /// </summary>
        void ExecuteSaveSplits(object param)
        {
            List<SplitPoint> points = new List<SplitPoint>();
            if (this.StartFinishLine.IsValid)
            {
                points.Add(this.StartFinishLine);
            }
            if (this.FinishLine.IsValid)
            {
                points.Add(this.FinishLine);
            }
            if (this.Splits != null)
            {
                foreach (SplitPoint splitPoint in this.Splits.Where(s=>s.IsValid))
                {
                    points.Add(splitPoint);
                }
            }
            Melmevo.FileRoutines.Win.SplitFile.Save(points);
        }

        #endregion
    }
}
