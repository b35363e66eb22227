/*
 * Presents the lap-timing part of the unit's settings for binding: gate width, retrigger time, lap
 * pulse width, the split-to-split flag, the start/finish line, the finish line and up to
 * MaximumSplitCount split points. The constructor turns raw VirtualGateDefinition records into
 * SplitPoint values in minutes. Later changes come from four commands whose parameter is null for
 * everything or a SplitType for one item. Load hands a completion callback to SplitFile.Load, and
 * each callback funnels into OnSplitsLoaded, which filters the file by type and caps the splits;
 * Save writes the valid items through SplitFile.Save. Set calls Module.Port.SetGatePosition and
 * then downloads the stored gate record to refresh the line.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.Win;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.VBox.Setup.Properties;
using Melmevo.WPF.Utilities;

using GalaSoft.MvvmLight.Messaging;
using Resources = Melmevo.VBox.Setup.Properties.VB3iSpeedSensorResources;
using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Every public setter raises PropertyChanged for itself, and the two line setters also call
    /// CommandHelper.RefreshCommands so command availability is re-queried.
    /// </summary>
    public class LapTimingSettings : Melmevo.Utilities.Win.BasePropertyChanged
    {
        #region Constructors

        /// <summary>
        /// The length of splits fixes MaximumSplitCount, so an array of 8 later allows at most 8
        /// loaded split points. Values go to backing fields rather than properties, so no change
        /// events fire during construction.
        /// </summary>
        internal LapTimingSettings(MelmevoModule module, float gateWidthMetres, float retriggerTime, float lapPulseWidth, bool splitToSplitTime, Model.VirtualGateDefinition startGate, Model.VirtualGateDefinition endGate, Model.VirtualGateDefinition[] splits)
        {
            Module = module;
            MaximumSplitCount = splits.Length;
            this.gateWidthMetres = gateWidthMetres;
            this.retriggerTime = retriggerTime;
            this.lapPulseWidth = lapPulseWidth;
            this.splitToSplitTime = splitToSplitTime;

            // A gate counts as empty when either raw coordinate is exactly 0.0, tested before the
            // byte swap. An empty gate becomes a default SplitPoint rather than null, and
            // CanClearSplits reads IsValid on it without a null check.
            if(startGate.LongitudeRadians == 0.0 || startGate.LatitudeRadians == 0.0)
            {
                StartFinishLine = new SplitPoint();
            }
            else
            {
                // Each of the four radian values goes through Maths.ByteSwap and then
                // Maths.RadiansToMinutes; the first pair is the gate position and the Reference
                // pair fills the second coordinate pair of the SplitPoint.
                StartFinishLine = new SplitPoint(SplitType.Start, SplitType.Start.LocalisedString(), 
                    Maths.RadiansToMinutes(Maths.ByteSwap(startGate.LongitudeRadians)), Maths.RadiansToMinutes(Maths.ByteSwap(startGate.LatitudeRadians)),
                    Maths.RadiansToMinutes(Maths.ByteSwap(startGate.LongitudeRadiansReference)), Maths.RadiansToMinutes(Maths.ByteSwap(startGate.LatitudeRadiansReference)), null);
            }

            if(endGate.LongitudeRadians == 0.0 || endGate.LatitudeRadians == 0.0)
            {
                FinishLine = new SplitPoint();
            }
            else
            {
                FinishLine = new SplitPoint(SplitType.Start, SplitType.Start.LocalisedString(),
                    Maths.RadiansToMinutes(Maths.ByteSwap(endGate.LongitudeRadians)), Maths.RadiansToMinutes(Maths.ByteSwap(endGate.LatitudeRadians)),
                    Maths.RadiansToMinutes(Maths.ByteSwap(endGate.LongitudeRadiansReference)), Maths.RadiansToMinutes(Maths.ByteSwap(endGate.LatitudeRadiansReference)), null);
            }

            // Splits
            List<SplitPoint> s = new List<SplitPoint>();

            for(int i = 0; i < splits.Length; i++)
            {
                // Unlike the gate test above, a split is kept when either coordinate is non-zero,
                // so only entries with both raw values at 0.0 are skipped. Skipped slots are
                // dropped, so positions in Splits need not match slot positions in the array.
                if(splits[i].LongitudeRadians != 0.0 || splits[i].LatitudeRadians != 0.0)
                {
                    s.Add(new SplitPoint(SplitType.Split, SplitType.Split.LocalisedString(), 
                        Maths.RadiansToMinutes(Maths.ByteSwap(splits[i].LongitudeRadians)), Maths.RadiansToMinutes(Maths.ByteSwap(splits[i].LatitudeRadians)),
                        Maths.RadiansToMinutes(Maths.ByteSwap(splits[i].LongitudeRadiansReference)), Maths.RadiansToMinutes(Maths.ByteSwap(splits[i].LatitudeRadiansReference)), null));
                }
            }

            // With no usable split the field stays null, which SplitPoints and the command checks
            // treat as no splits.
            if(s.Count > 0)
            {
                // Assigns the field directly, so SplitIndex keeps its default of 0 and no change
                // event is raised here.
                this.splits = new ReadOnlyCollection<SplitPoint>(s);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Replacing the finish line changes what Clear and Save may do, so commands are refreshed
        /// after notification.
        /// </summary>
        public SplitPoint FinishLine
        {
            get 
            { 
                return finish; 
            }
            set
            {
                finish = value;
                RaisePropertyChanged(nameof(FinishLine));
                CommandHelper.RefreshCommands();
            }
        }

        /// <summary>
        /// The getter returns Maths.Round(value, 2) while the setter stores the incoming value as
        /// given, so a bound view shows the rounded figure and the field keeps full precision.
        /// </summary>
        public double GateWidth
        {
            get 
            { 
                return Maths.Round(gateWidthMetres, 2); 
            }
            set 
            { 
                gateWidthMetres = value; 
                RaisePropertyChanged(nameof(GateWidth)); 
            }
        }

        /// <summary>
        /// Rounded on read and stored as given, like GateWidth.
        /// </summary>
        public double LapPulseWidth
        {
            get 
            { 
                return Maths.Round(lapPulseWidth, 2); 
            }
            set 
            { 
                lapPulseWidth = value; 
                RaisePropertyChanged(nameof(LapPulseWidth)); 
            }
        }

        /// <summary>
        /// Created on first access and cached, so every binding shares one instance and its
        /// CanExecute predicate.
        /// </summary>
        public ICommand ClearSplits
        {
            get
            {
                if(clearSplits == null)
                {
                    clearSplits = new MelmevoCommand(ExecuteClearSplits, CanClearSplits);
                }
                return clearSplits;
            }
        }

        public ICommand LoadSplits
        {
            get
            {
                if(loadSplits == null)
                {
                    loadSplits = new MelmevoCommand(ExecuteLoadSplits, CanLoadSplits);
                }
                return loadSplits;
            }
        }

        public ICommand SaveSplits
        {
            get
            {
                if(saveSplits == null)
                {
                    saveSplits = new MelmevoCommand(ExecuteSaveSplits, CanSaveSplits);
                }
                return saveSplits;
            }
        }

        public ICommand SetSplits
        {
            get
            {
                if(setSplits == null)
                {
                    setSplits = new MelmevoCommand(ExecuteSetSplits, CanSetSplits);
                }
                return setSplits;
            }
        }

        /// <summary>
        /// Rounded on read and stored as given, like GateWidth.
        /// </summary>
        public double RetriggerTime
        {
            get 
            { 
                return Maths.Round(retriggerTime, 2); 
            }
            set 
            { 
                retriggerTime = value; 
                RaisePropertyChanged(nameof(RetriggerTime)); 
            }
        }

        /// <summary>
        /// Builds display text: the resource text for none when there are no splits, otherwise each
        /// split's ToString on its own line with the final line break trimmed, so two splits give
        /// two lines and no trailing newline.
        /// </summary>
        public string SplitPoints
        {
            get
            {
                if(splits == null || splits.Count == 0)
                {
                    return Melmevo.DataSource.Resources.SplitType_None;
                }

                StringBuilder all = new StringBuilder();

                foreach(ISplitDefinition split in splits)
                {
                    all.AppendLine(split.ToString());
                }

                return all.ToString().TrimEnd('\r', '\n');
            }
        }

        public ReadOnlyCollection<SplitPoint> Splits
        {
            get 
            {
                return splits; 
            }
            // Only ExecuteClearSplits and OnSplitsLoaded assign through here. SplitIndex follows
            // the count (0 for null), and SplitPoints is notified too because its text derives
            // from this collection.
            private set
            {
                splits = value;
                SplitIndex = (splits == null ? 0 : splits.Count);
                RaisePropertyChanged(nameof(Splits));
                RaisePropertyChanged(nameof(SplitPoints));
            }
        }

        public bool SplitToSplitTime
        {
            get 
            { 
                return splitToSplitTime; 
            }
            set 
            { 
                splitToSplitTime = value; 
                RaisePropertyChanged(nameof(SplitToSplitTime)); 
            }
        }

        public SplitPoint StartFinishLine
        {
            get 
            { 
                return startFinish; 
            }
            set
            {
                startFinish = value;
                RaisePropertyChanged(nameof(StartFinishLine));
                CommandHelper.RefreshCommands();

            }
        }

        #endregion

        #region Private methods and properties
        private MelmevoModule Module { get; set; }

        private int SplitIndex { get; set; }

        /// <summary>
        /// Passing Start, Finish and Split lets one file replace every kind of item it contains.
        /// </summary>
        private void AllLoaded(Melmevo.FileRoutines.SplitFile.LoadCompleteEventArgs e)
        {
            OnSplitsLoaded(e.SplitPoints, SplitType.Start, SplitType.Finish, SplitType.Split);
        }

        /// <summary>
        /// A null parameter means all items: clearing is allowed if either line is valid or at
        /// least one split exists. A SplitType narrows the check to that one item, and any other
        /// parameter type returns false.
        /// </summary>
        private bool CanClearSplits(object param)
        {
            bool value = false;

            if(param == null && (startFinish.IsValid || finish.IsValid || (splits != null && splits.Count > 0)))
            {
                value = true;
            }
            else if(param is SplitType)
            {
                SplitType splitType = (SplitType)param;

                if(splitType == SplitType.Start && startFinish.IsValid)
                {
                    value = true;
                }
                else if(splitType == SplitType.Finish && finish.IsValid)
                {
                    value = true;
                }
                else if(splitType == SplitType.Split && splits != null && splits.Count > 0)
                {
                    value = true;
                }
            }

            return value; 
        }

        /// <summary>
        /// Setting a gate from the live unit needs an idle module, an open port and a speed above
        /// 5.0 km/h, and only Start or Finish qualifies, so SplitType.Split always returns false.
        /// </summary>
        private bool CanSetSplits(object param)
        {
            if(!(param is SplitType))
            {
                return false;
            }

            SplitType splitType = (SplitType) param;

            return(
                !Module.IsBusy &
                Module.Port.IsOpen &
                Module.Port.VBoxData.SpeedKilometresPerHour > 5.0 &
                (splitType == SplitType.Start || splitType == SplitType.Finish)); 
        }

        private bool CanLoadSplits(object param)
        {
            return true; 
        }

        /// <summary>
        /// Saving is allowed in exactly the cases where clearing is.
        /// </summary>
        private bool CanSaveSplits(object param)
        {
            return CanClearSplits(param);
        }

        /// <summary>
        /// Clearing a line rebuilds it keeping Type, Name and FileName but putting the fixed values
        /// 10800.0 and 5400.0 into both coordinate pairs, the same in every branch; splits are
        /// cleared by setting Splits to null. A null parameter clears all three.
        /// </summary>
        private void ExecuteClearSplits(object param)
        {
            if(param == null)
            {
                StartFinishLine = new SplitPoint(StartFinishLine.Type, StartFinishLine.Name, 
                    10800.0, 5400.0,
                    10800.0, 5400.0, StartFinishLine.FileName);
                FinishLine = new SplitPoint(FinishLine.Type, FinishLine.Name,
                    10800.0, 5400.0,
                    10800.0, 5400.0, FinishLine.FileName);
                Splits = null;
                return;
            }

            if(param is SplitType)
            {
                SplitType splitType = (SplitType)param;

                if(splitType == SplitType.Start)
                {
                    StartFinishLine = new SplitPoint(StartFinishLine.Type, StartFinishLine.Name,
                        10800.0, 5400.0,
                        10800.0, 5400.0, StartFinishLine.FileName);
                    return;
                }

                if(splitType == SplitType.Finish)
                {
                    FinishLine = new SplitPoint(FinishLine.Type, FinishLine.Name,
                        10800.0, 5400.0,
                        10800.0, 5400.0, FinishLine.FileName);
                    return;
                }

                if(splitType == SplitType.Split)
                {
                    Splits = null;
                    return;
                }
            }
        }

        /// <summary>
        /// Each case gives SplitFile.Load a different completion callback; the callbacks differ
        /// only in the SplitType values they pass to OnSplitsLoaded, so a file holding every kind
        /// can update just one of them.
        /// </summary>
        private void ExecuteLoadSplits(object param)
        {
            if(param == null)
            {
                Melmevo.FileRoutines.Win.SplitFile.Load(AllLoaded);
                return;
            }

            if(param is SplitType)
            {
                SplitType splitType = (SplitType)param;

                if(splitType == SplitType.Start)
                {
                    Melmevo.FileRoutines.Win.SplitFile.Load(StartFinishLoaded);
                    return;
                }

                if(splitType == SplitType.Finish)
                {
                    Melmevo.FileRoutines.Win.SplitFile.Load(FinishLoaded);
                    return;
                }

                if(splitType == SplitType.Split)
                {
                    Melmevo.FileRoutines.Win.SplitFile.Load(SplitsLoaded);
                    return;
                }
            }
        }

        /// <summary>
        /// Collects valid items in the order start, finish, splits; each invalid split is skipped
        /// on its own.
        /// </summary>
        private void ExecuteSaveSplits(object param)
        {
            List<SplitPoint> split = new List<SplitPoint>();

            if(StartFinishLine.IsValid)
            {
                split.Add(StartFinishLine);
            }

            if(FinishLine.IsValid)
            {
                // The finish entry is rebuilt with SplitType.Finish and a null file name, so it is
                // saved as a finish point whatever Type FinishLine holds.
                split.Add(new SplitPoint(SplitType.Finish, FinishLine.Name,
                    FinishLine.LongitudeMinutes, FinishLine.LatitudeMinutes,
                    FinishLine.LongitudeMinutesMinus10, FinishLine.LatitudeMinutesMinus10, null));
            }

            if(Splits != null)
            {
                foreach(SplitPoint s in Splits.Where(s => s.IsValid))
                {
                    split.Add(s);
                }
            }

            Melmevo.FileRoutines.Win.SplitFile.Save(split);
        }

        /// <summary>
        /// The gate record is read back only when SetGatePosition reports success, and it is
        /// converted the same way the constructor converts gates.
        /// </summary>
        private void ExecuteSetSplits(object param)
        {
            if(param is SplitType)
            {
                SplitType splitType = (SplitType)param;

                bool success = Module.Port.SetGatePosition(splitType);

                if(success)
                {

                    int address;
                    // 48 bytes, the declared Size of VirtualGateDefinition, used both as download
                    // length and as the expected reply length.
                    int size = Marshal.SizeOf(typeof(Model.VirtualGateDefinition));
                    List<byte> bytes;

                    // 448 and 496 are the byte offsets of StartGate and EndGate in
                    // Model.EepromDefinition, 48 apart as consecutive records. Any type other than
                    // Start reads the end gate; CanSetSplits admits only Start and Finish.
                    if(splitType == SplitType.Start)
                    {
                        // Download start/finish line
                        address = 448;
                        bytes = Module.Port.DownloadFromUnit_StandardProtocol(address, size);
                    }
                    else
                    {
                        // Download end
                        address = 496;
                        bytes = Module.Port.DownloadFromUnit_StandardProtocol(address, size);
                    }

                    // A null or wrongly sized reply leaves both lines unchanged.
                    if(bytes != null && bytes.Count == size)
                    {
                        Model.VirtualGateDefinition gate = (Model.VirtualGateDefinition)StructureFunctions.Create(bytes.ToArray(), typeof(Model.VirtualGateDefinition));

                        if(splitType == SplitType.Start)
                        {
                            // As with values read from the settings block, these are byte swapped
                            // before conversion.
                            StartFinishLine = new SplitPoint(SplitType.Start, SplitType.Start.LocalisedString(),
                                Maths.RadiansToMinutes(Maths.ByteSwap(gate.LongitudeRadians)), Maths.RadiansToMinutes(Maths.ByteSwap(gate.LatitudeRadians)),
                                Maths.RadiansToMinutes(Maths.ByteSwap(gate.LongitudeRadiansReference)), Maths.RadiansToMinutes(Maths.ByteSwap(gate.LatitudeRadiansReference)), null);
                            return;
                        }

                        // Reached only for Finish, since the Start branch returns.
                        FinishLine = new SplitPoint(SplitType.Finish, SplitType.Finish.LocalisedString(),
                                Maths.RadiansToMinutes(Maths.ByteSwap(gate.LongitudeRadians)), Maths.RadiansToMinutes(Maths.ByteSwap(gate.LatitudeRadians)),
                                Maths.RadiansToMinutes(Maths.ByteSwap(gate.LongitudeRadiansReference)), Maths.RadiansToMinutes(Maths.ByteSwap(gate.LatitudeRadiansReference)), null);
                    }
                }
            }
        }

        private void FinishLoaded(Melmevo.FileRoutines.SplitFile.LoadCompleteEventArgs e)
        {
            OnSplitsLoaded(e.SplitPoints, SplitType.Finish);
        }

        /// <summary>
        /// splitType lists the kinds to take from the loaded file; other kinds are ignored, and a
        /// null or empty list changes nothing. For Start or Finish the last matching item in the
        /// file wins, since each one overwrites the property.
        /// </summary>
        private void OnSplitsLoaded(List<SplitPoint> splits, params SplitType[] splitType)
        {
            if(splits != null && splits.Count > 0)
            {
                List<SplitPoint> splitList = null;
                
                if(splitType.Contains(SplitType.Split))
                {
                    // very important to keep the original list
                    // if the split count is > the maximum allowed.
                    splitList = new List<SplitPoint>();
                }

                // Counts every split in the file, including those past the cap, for the warning
                // below.
                int totalSplitCount = 0;

                foreach(SplitType type in splitType)
                {
                    foreach(SplitPoint s in splits.Where(s => s.Type == type))
                    {
                        if(s.Type == SplitType.Start)
                        {
                            StartFinishLine = new SplitPoint(s);
                        }
                        else if(s.Type == SplitType.Finish)
                        {
                            FinishLine = new SplitPoint(s);
                        }
                        else if(s.Type == SplitType.Split)
                        {
                            totalSplitCount++;

                            // splitList is non-null here because Split items are visited only when
                            // SplitType.Split was requested. With a cap of 8 and 11 splits in the
                            // file, the first 8 are kept and totalSplitCount reaches 11.
                            if(splitList.Count < MaximumSplitCount)
                            {
                                splitList.Add(new SplitPoint(s));
                            }
                        }
                    }
                }

                // Splits are replaced only when they were requested; a file with no splits then
                // clears them to null.
                if(splitList != null)
                {
                    if(splitList.Count > 0)
                    {
                        Splits = new ReadOnlyCollection<SplitPoint>(splitList);
                    }
                    else
                    {
                        Splits = null;
                    }

                    // Sent through the default messenger under the token
                    // SlidingInformationMessage, with the file's split count and the cap as format
                    // arguments.
                    if(totalSplitCount > MaximumSplitCount)
                    {
                        InformationMessage message = new InformationMessage(string.Format(Resources.TooManySplitsMessage, totalSplitCount, MaximumSplitCount), BaseModulesResources.Information);
                        Messenger.Default.Send(message, "SlidingInformationMessage");
                    }
                }
            }
        }

        private void SplitsLoaded(Melmevo.FileRoutines.SplitFile.LoadCompleteEventArgs e)
        {
            OnSplitsLoaded(e.SplitPoints, SplitType.Split);
        }

        private void StartFinishLoaded(Melmevo.FileRoutines.SplitFile.LoadCompleteEventArgs e)
        {
            OnSplitsLoaded(e.SplitPoints, SplitType.Start);
        }
        #endregion

        #region Private member variables

        /// <summary>
        /// Set once from the length of the splits array passed to the constructor.
        /// </summary>
        private readonly int MaximumSplitCount;

        #endregion

        #region Member variables

        private ICommand clearSplits;

        private SplitPoint finish;

        private double gateWidthMetres;

        private double lapPulseWidth;

        private ICommand loadSplits;

        private double retriggerTime;

        private ICommand saveSplits;

        private ICommand setSplits;

        /// <summary>
        /// Null means no splits; a collection set by this class always holds at least one item.
        /// </summary>
        ReadOnlyCollection<SplitPoint> splits;
        private bool splitToSplitTime;

        private SplitPoint startFinish;

        #endregion
    }
}
