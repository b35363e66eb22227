/*
 * Keeps up to three survey lines, each a lane definition paired with its source file path, and
 * moves them between the user interface and the device's flash memory. The constructor checks the
 * stored reference point and, if it is plausible, reads the line slots from flash over the serial
 * port. The user interface edits Lines, and every collection change refreshes Summary and the
 * command state. UpdateFlashAndEeprom writes back only when the lines differ from the OldLineData
 * snapshot or the local datum moved: it picks a new common reference, shifts points onto it,
 * serialises each line with GetLineAsBytes, clears freed slots and then reloads from flash.
 * UpdateOldSettings is then called to take a new snapshot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataSource.Win;
using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.VBoxConfigurationFiles;
using Melmevo.FileRoutines.Win;
using Melmevo.Geodetics;
using Melmevo.VBox.Setup.DataTypes;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.VBox.Setup.Properties;
using Melmevo.Utilities;
using Melmevo.Comms.Serial;

namespace Melmevo.VBox.Setup
{
    using Maths = Melmevo.Core.Maths;
    #region Classes
    using Geodetic = Melmevo.Geodetics.Geodetic;

    public class LineSettings : BasePropertyChanged
    {
        #region Fields


        /// <summary>
        /// Dispatcher used to rebuild the lines collection on the UI thread, because flash reads
        /// can run on another thread while the collection raises change notifications.
        /// </summary>
        private readonly Dispatcher UiDispatcher;
        /// <summary>
        /// Entry i is uploaded to flash slot i + 1. After a reload, empty slots are skipped, so a
        /// line can move down to a lower index than the slot it came from.
        /// </summary>
        private ObservableCollection<(string FilePath, LaneDefinition Line)> lines =
            new ObservableCollection<(string FilePath, LaneDefinition Line)>();
        #endregion
        
        #region Properties

        /// <summary>
        /// Sets the size of OldLineData and the number of flash slots that are read, written and
        /// cleared.
        /// </summary>
        public static int MaximumNumberOfLines { get; } = 3;

        public static int MinimumNumberOfPointsInLine { get; } = 2;

        public static int MaximumNumberOfPointsInLine { get; } = 4096;


        /// <summary>
        /// Snapshot for each slot of what was last recorded as stored: name, point count and lane
        /// type. An empty slot is (null, 0, Lane).
        /// </summary>
        private (string FilePath, int LineCount, LaneDefinition.LaneTypeIndicator LaneType)[] OldLineData { get; set; } =
            new (string, int, LaneDefinition.LaneTypeIndicator)[MaximumNumberOfLines];

        #endregion
        
        #region Constructors

        // creates and initialises the line settings, reading any stored lines from flash.
        public LineSettings(GEODETICpoint_t reference, ComPort port, Dispatcher uiDispatcher)
        {
            UiDispatcher = uiDispatcher;

            // Flash is read only when the reference is set, its latitude, longitude and altitude
            // are not all 0x00 bytes or all 0xFF bytes, latitude is within ±90° and longitude is
            // within ±180° (both compared in radians). Otherwise the list stays empty.
            if (!reference.Equals(GEODETICpoint_t.PointNotSet) && !ReferenceAsByteArrayIsAll(reference, 0x00) &&
                !ReferenceAsByteArrayIsAll(reference, 0xFF) &&
                CheckValueInRange(reference.LatRad, 90.0.ToRadians(), (-90.0).ToRadians()) &&
                CheckValueInRange(reference.LngRad, 180.0.ToRadians(), (-180.0).ToRadians()))
            {
                DownloadLinesFromFlash(reference.ToGeodetic(), port);
            }

            // Runs after the download, so the command exists and the change handler is attached in
            // both cases.
            Initialize();
        }

        public bool HasChanged
        {
            get
            {
                bool hasChanged = false;
                // Checks every slot, not just the filled ones. A slot past Lines.Count counts as
                // changed if the snapshot still holds a path or a non-zero count there, which
                // means a line was removed.
                for (int i = 0; i < OldLineData.Length; i++)
                {
                    if (i < Lines.Count)
                    {
                        // A filled slot counts as changed if its path, point count or lane type
                        // differs from the snapshot. For example, adding one point to a 10-point
                        // line gives 11 against 10, so the lines are reported as changed.
                        if (!(string.Equals(OldLineData[i].FilePath, Lines[i].FilePath) &&
                              OldLineData[i].LineCount == Lines[i].Line.NewData.Count &&
                              OldLineData[i].LaneType == lines[i].Line.LaneType))
                        {
                            hasChanged = true;
                            break;
                        }
                    }
                    else if (!string.IsNullOrEmpty(OldLineData[i].FilePath) || OldLineData[i].LineCount != 0)
                    {
                        hasChanged = true;
                        break;
                    }
                }

                return hasChanged;
            }
        }

        #endregion


        #region Commands

        public ICommand SetSurveyMode { get; private set; }


        #endregion

        #region Functions

        internal bool UpdateFlashAndEeprom(ref GEODETICpoint_t reference, GEODETICpoint_t localDatum, GEODETICpoint_t oldLocalDatum, ComPort port, bool unlockRequired)
        {
            return UploadLinesToFlash(ref reference, localDatum, oldLocalDatum, port, unlockRequired);
        }
        /// <summary>
        /// Records the current lines as the new baseline for HasChanged and UploadLineData. Slots
        /// with no line are reset to the empty tuple that HasChanged treats as unused.
        /// </summary>
        internal void UpdateOldSettings()
        {
            for (int i = 0; i < OldLineData.Length; i++)
            {
                if (i < Lines.Count)
                {
                    OldLineData[i] = (Lines[i].Line.Description, Lines[i].Line.NewData.Count,
                        Lines[i].Line.LaneType);
                }
                else
                {
                    OldLineData[i] = (null, 0, LaneDefinition.LaneTypeIndicator.Lane);
                }
            }
        }

        public ObservableCollection<(string FilePath, LaneDefinition Line )> Lines
        {
            get => lines;
            set => lines = value;
        }

        /// <summary>
        /// Joins the road-line text and the circuit-line text, adding ", " only when both are
        /// non-empty. For example, two lanes and no circuits give only the lanes text, and an empty
        /// list gives "".
        /// </summary>
        public string Summary
            => Lines.Count == 0 ? "" : RoadLinesSummary() + (string.IsNullOrEmpty(RoadLinesSummary()) || string.IsNullOrEmpty(CircuitLinesSummary()) ? "" : ", ") + CircuitLinesSummary();
        #endregion
        
        #region Methods

        private void DownloadLinesFromFlash(Geodetic reference, ComPort port)
        {
            // Flash is read only after a successful unlock and flash info query. The lock is sent
            // in every case, even if the unlock failed.
            if (port.Unlock_StandardProtocol(false))
            {
                if (port.GetFlashInfo(out var flashInfoData))
                {
                    GetLinesFromFlash(reference, port, flashInfoData);
                }
            }
            
            port.Lock_StandardProtocol();
        }

        private void GetLinesFromFlash(Geodetic reference, ComPort port, byte[] flashInfoData)
        {
            Debug.Print($"LineSettings.GetLinesFromFlash Thread = {Thread.CurrentThread.ManagedThreadId}");

            // The rebuild runs synchronously on the UI thread. The change handler is detached
            // while clearing and adding, so there are no notifications per item, and then it is
            // reattached and called once by hand.
            UiDispatcher.Invoke(() =>
            {
                lines.CollectionChanged -= Lines_CollectionChanged;
                lines.Clear();

                for (int i = 0; i < MaximumNumberOfLines; i++)
                {
                    // Flash slots are numbered from 1. The same flash info block is passed to
                    // every slot read.
                    var (success, result) =
                        AdasLine.GetLine(reference, port.DownloadLaneDataFromFlash(i + 1, null, flashInfoData));
                    if (!success)
                    {
                        // A slot that cannot be decoded is erased in flash, so a bad slot is not
                        // read again the next time.
                        port.ClearLaneDataInFlash(i + 1, null, flashInfoData, false);
                    }
                    else
                    {
                        // A successful read with no line means the slot is empty, so it is left
                        // out of the collection.
                        if (result.Line != null)
                        {
                            lines.Add(result);
                        }
                    }
                }
                Lines.CollectionChanged += Lines_CollectionChanged;
                Lines_CollectionChanged(null, null);
                RaisePropertyChanged(nameof(Lines));
            });
        }

        private bool CanSetSurveyMode(object param)
        {
            // The command is enabled only when the parameter is a lane type. Any other parameter,
            // including null, disables it.
            return param is LaneDefinition.LaneTypeIndicator;
        }

        private bool CheckValueInRange(double value, double max, double min)
        {
            return value <= max && value >= min;
        }

        private void ExecuteSetSurveyMode(object param)
        {
            if (param is LaneDefinition.LaneTypeIndicator type)
            {
                // Broadcasts a request through the MVVM Light default messenger for line survey
                // mode, carrying the lane type. Whichever listener is registered for this tuple
                // type handles it.
                Messenger.Default.Send<(SurveyModeType Mode, object Parameters)>((SurveyModeType.Line, type));
            }
        }

        private void Initialize()
        {
            SetSurveyMode = new Melmevo.Core.Win.MelmevoCommand(ExecuteSetSurveyMode, CanSetSurveyMode);

            Lines.CollectionChanged += Lines_CollectionChanged;
        }

        private void Lines_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(Lines));
            RaisePropertyChanged(nameof(Summary));
            // Asks WPF to query CanExecute again on commands, so that buttons bound to them update
            // after the list changes.
            CommandManager.InvalidateRequerySuggested();
        }
        /// <summary>
        /// Adds the line held in a loaded configuration file to the lines, unless that file has already been added.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        private void OnVbcFilleLoaded(LoadCompleteEventArgs args)
        {
            // The null-conditional passes null to File.Exists when there is no file, and
            // File.Exists returns false for null.
            if (File.Exists(args.TheFile?.FullName))
            {
                // dont want to load the same line twice.
                if (!Lines.Any(l => string.Equals(l.FilePath, args.TheFile.FullName)))
                {
                    if (args.Lanes?.Length > 0)
                    {
                        // Only the first lane whose structure is a single lane or a single track
                        // is taken. Any other lanes in the file are ignored.
                        LaneDefinition line = args.Lanes.FirstOrDefault(l => l.StructureID is VbcStructureType.SingleLane or VbcStructureType.SingleTrack);
                        if (line != null)
                        {
                            {
                                Lines.Add((args.TheFile.FullName, line));
                            }
                        }
                    }
                }
            }
        }

        private bool ReferenceAsByteArrayIsAll(GEODETICpoint_t reference, byte value)
        {
            // Compares all eight bytes of the double's union with the requested value.
            bool DoubleAsByteArrayEquals(doubleUnion union)
            {
                return union.b7_MSB == value && union.b6 == value && union.b5 == value &&
                       union.b4 == value && union.b3 == value && union.b2 == value && union.b1 == value &&
                       union.b0_LSB == value;
            }

            var lat = new doubleUnion {data = reference.LatRad};

            // Short-circuits: longitude and altitude are checked only if latitude already matches,
            // so the result is true only when all three coordinates match.
            if (DoubleAsByteArrayEquals(lat))
            {
                var lng = new doubleUnion {data = reference.LngRad};

                if (DoubleAsByteArrayEquals(lng))
                {
                    var alt = new doubleUnion {data = reference.Alt};

                    return DoubleAsByteArrayEquals(alt);
                }
            }

            return false;
        }

        private bool HasReferenceMoved(GEODETICpoint_t originalReference, Geodetic newReference)
        {
            // Each coordinate is compared with a tolerance of 1e-11 in its own units. Any one of
            // them differing is enough to count as a move.
            return originalReference.LatRad.Compare(newReference.Latitude, 1e-11) !=
                   ValueIs.EqualTo
                   || originalReference.LngRad.Compare(newReference.Longitude, 1e-11)
                   != ValueIs.EqualTo
                   || originalReference.Alt.Compare(newReference.Altitude, 1e-11) !=
                   ValueIs.EqualTo;
        }

        private bool UploadLinesToFlash(ref GEODETICpoint_t reference, GEODETICpoint_t localDatum, GEODETICpoint_t oldLocalDatum, ComPort port, bool unlockRequired)
        {
            var result = true;
            if (HasChanged || localDatum != oldLocalDatum)
            {
                var minLat = double.MaxValue;
                var minLong = double.MaxValue;
                var minAlt = double.MaxValue;
                var maxLat = double.MinValue;
                var maxLong = double.MinValue;
                var maxAlt = double.MinValue;
                Geodetic? newReference = null;
                var needToResetReference = false;

                byte[] flashInfoData;

                if (Lines.Count > 0)
                {
                    // A local datum that is set always wins. Without one, a single line gives its
                    // own reference, and several lines give the centre of the box around their
                    // references.
                    if (localDatum != GEODETICpoint_t.PointNotSet)
                    {
                        newReference = localDatum.ToGeodetic();
                    }
                    else
                    {
                        if (Lines.Count == 1)
                        {
                            newReference = new Geodetic(Lines[0].Line.Reference.Latitude, Lines[0].Line.Reference.Longitude, Lines[0].Line.Reference.Altitude);
                        }
                        else
                        {
                            foreach (var line in Lines)
                            {
                                var thisLine = line.Line;
                                minLat = Math.Min(minLat, thisLine.Reference.Latitude);
                                minLong = Math.Min(minLong, thisLine.Reference.Longitude);
                                minAlt = Math.Min(minAlt, thisLine.Reference.Altitude);

                                maxLat = Math.Max(maxLat, thisLine.Reference.Latitude);
                                maxLong = Math.Max(maxLong, thisLine.Reference.Longitude);
                                maxAlt = Math.Max(maxAlt, thisLine.Reference.Altitude);
                            }
                            {
                                // Midpoint on each axis. For example, latitudes of 0.10 and 0.30
                                // rad give (0.30 − 0.10) / 2 + 0.10 = 0.20 rad.
                                newReference = new Geodetic((maxLat - minLat) / 2 + minLat, (maxLong - minLong) / 2 + minLong, (maxAlt - minAlt) / 2 + minAlt);
                            }
                        }
                    }
                    // The caller's reference, passed by ref, is replaced only if it was unset or
                    // the computed reference differs by more than the tolerance. The flag then
                    // forces every slot to be rewritten.
                    needToResetReference = reference.Equals(GEODETICpoint_t.PointNotSet) ||
                                           HasReferenceMoved(reference, newReference.Value);
                    if (needToResetReference)
                    {
                        reference = new GEODETICpoint_t
                        {
                            Alt = newReference.Value.Altitude,
                            LatRad = newReference.Value.Latitude,
                            LngRad = newReference.Value.Longitude
                        };

                    }
                }
                else
                {
                    // With no lines the reference is cleared. newReference stays null, which is
                    // why the later loops using newReference.Value only run when Lines.Count > 0.
                    reference = GEODETICpoint_t.PointNotSet;
                }
                
                if (unlockRequired)
                {
                    port.Unlock_StandardProtocol(false);
                }
                result = port.GetFlashInfo(out flashInfoData);
                if (result && Lines.Count > 0)
                {
                    for (var i = 0; i < Lines.Count; i++)
                    {
                        // Lines already on the new reference keep their points. For the others,
                        // every point is moved from the line's own reference to the new one, in
                        // place, before it is serialised.
                        if (newReference.Value.SurfaceDistance(Lines[i].Line.NewReference.Value) != 0)
                        {
                            var oldReferenceEcef = Lines[i].Line.NewReference.Value.ToEcef();
                            var newReferenceEcef = newReference.Value.ToEcef();
                            var offset = newReference.Value.ToNed(Lines[i].Line.NewReference.Value);

                            for (int j = 0; j < Lines[i].Line.NewData.Count; j++)
                            {
                                Lines[i].Line.NewData[j] = AdasHelper.MovePoint(Lines[i].Line.NewData[j],
                                    Lines[i].Line.NewReference.Value, newReference.Value, oldReferenceEcef,
                                    newReferenceEcef);
                            }
                        }
                        // Uses &= so the remaining slots are still uploaded after one slot fails,
                        // but the overall result stays false.
                        result &= UploadLineData(port, Lines[i], OldLineData[i],
                            i, newReference.Value.ToNed(newReference.Value),needToResetReference,flashInfoData);
                    }
                }

                if (result)
                {
                    // Erases slots above the current line count that the snapshot shows as used,
                    // such as slot 3 after going from three lines to two. This stops at the first
                    // erase that fails.
                    for (int i = Lines.Count; i < MaximumNumberOfLines; i++)
                    {
                        if (!result)
                        {
                            break;
                        }

                        if (!string.IsNullOrWhiteSpace(OldLineData[i].FilePath) || OldLineData[i].LineCount > 0)
                        {
                            result = port.ClearLaneDataInFlash(i + 1, null,flashInfoData,unlockRequired);
                        }
                    }


                    // Reloads the lines from flash relative to the reference that was just stored,
                    // so Lines shows what the device now holds.
                    GetLinesFromFlash(reference.ToGeodetic(), port, flashInfoData);
                }
                if (unlockRequired)
                {
                    port.Lock_StandardProtocol();
                }
            }

            // This also runs when nothing changed, so an empty line list always returns an unset
            // reference.
            if (Lines.Count == 0)
            {
                reference = GEODETICpoint_t.PointNotSet;
            }

            return result;
        }

        /// <summary>
        /// Layout: a 64-byte ASCII name taken from the file path (cut to 64 bytes or padded with
        /// zeros), a 4-byte point count, then 20 bytes per point. For example, 3 points give 64 + 4
        /// + 60 = 128 bytes.
        /// </summary>
        public List<byte> GetLineAsBytes((string FilePath, LaneDefinition Line) line)
        {
            Union union = new Union();
            var data = new List<byte>(64 + 4 + (line.Line.NewData.Count * 4 * 5));


            // Writes the float's four bytes through the union, most significant byte first.
            void AddData(float value)
            {
                union.data = value;

                data.Add(union.b3_MSB);
                data.Add(union.b2);
                data.Add(union.b1);
                data.Add(union.b0_LSB);
            }

            // Writes the int through the same union in the same byte order, most significant byte
            // first.
            void AddCount(int value)
            {
                union.temp = value;

                data.Add(union.b3_MSB);
                data.Add(union.b2);
                data.Add(union.b1);
                data.Add(union.b0_LSB);
            }

            // Each point is written as five floats in order: east, north, down, heading, then
            // curvature (added by the caller). Values are narrowed from double to float.
            void AddTangentPlane(LocalTangentPlane point, double angle)
            {
                AddData((float)point.East);
                AddData((float)point.North);
                AddData((float)point.Down);
                AddData((float)angle);
            }

            //add the name
            byte[] nameBytes = System.Text.Encoding.ASCII.GetBytes(line.FilePath);
            for (var i = 0; i < nameBytes.Length; i++)
            {
                data.Add(nameBytes[i]);
                if (data.Count == 64)
                {
                    break;
                }

            }

            while (data.Count < 64)
            {
                data.Add(0);
            }

            AddCount(line.Line.NewData.Count);
            List<double> heading = GetHeading(line.Line.NewData);
            AddTangentPlane(line.Line.NewData[0], heading[0]);
            // Stored curvature is used when the line has any. Otherwise it is calculated from the
            // points, with the circuit flag passed when the lane type is Circuit.
            AddData(line.Line.Curvature?[0] ??
                    LaneDefinition.GetCurvature(line.Line.NewData, 0, 4,
                        line.Line.LaneType == LaneDefinition.LaneTypeIndicator.Circuit));
            for (int i = 1; i < line.Line.NewData.Count; i++)
            {
                AddTangentPlane(line.Line.NewData[i], heading[i]);
                AddData(line.Line.Curvature?[i] ??
                        LaneDefinition.GetCurvature(line.Line.NewData, i, 4,
                            line.Line.LaneType == LaneDefinition.LaneTypeIndicator.Circuit));
            }

            return data;
        }

        private bool UploadLineData(ComPort port, (string FilePath, LaneDefinition Line) line, (string FilePath, int LineCount, LaneDefinition.LaneTypeIndicator LaneType) oldData, int lineNumber, LocalTangentPlane basePoint, bool referenceHasMoved, byte[] flashInfoData)
        {
            var result = true;
            var data = GetLineAsBytes(line);
            // The bytes are built every time, but the slot is only written when the reference
            // moved, the path changed, the point count changed or the lane type changed.
            if (referenceHasMoved || !string.Equals(line.FilePath, oldData.FilePath) || line.Line.NewData.Count != oldData.LineCount || line.Line.LaneType != oldData.LaneType)
            {
                // The flash slot number is the zero-based line index plus one. The lane type and
                // expected start point are sent along with the byte block.
                result = port.UploadLaneDataToFlash(lineNumber + 1, data,line.Line.LaneType,line.Line.ExpectedStartPoint, null,flashInfoData);
            }

            return result;
        }

        private List<double> GetHeading(List<LocalTangentPlane> data)
        {
            var heading = new List<double>(data.Count);
            // The first point has no earlier point, so it takes the heading of the first segment,
            // from point 0 to point 1. This needs at least two points, or data[1] is out of range.
            heading.Add(Maths.CalculateAngle(data[0].East, data[0].North, data[1].East, data[1].North));
            for (int i = 1; i < data.Count; i++)
            {
                // Every other point gets the heading of the segment that arrives at it from the
                // point before.
                heading.Add(Maths.CalculateAngle(data[i - 1].East, data[i - 1].North, data[i].East, data[i].North));
            }

            return heading;
        }




        #endregion

        private string RoadLinesSummary()
        {
            // Counts lines of type Lane and chooses the singular or plural resource text,
            // formatted with that count.
            var count = Lines.Sum(l => l.Line.LaneType == LaneDefinition.LaneTypeIndicator.Lane ? 1 : 0);
            return count == 0 ? "" : string.Format(count == 1 ? BaseModulesResources.Adas_Line : BaseModulesResources.Adas_Lines, count);
        }

        private string CircuitLinesSummary()
        {
            // Same as the road count, but for lines of type Circuit.
            var count = Lines.Sum(l => l.Line.LaneType == LaneDefinition.LaneTypeIndicator.Circuit ? 1 : 0);
            return count == 0 ? "" : string.Format(count == 1 ? BaseModulesResources.Adas_CircuitLine : BaseModulesResources.Adas_CircuitLines, count);
        }

        /// <summary>
        /// Rebuilds the list on the UI thread from line records already read, instead of reading
        /// flash. At most the first MaximumNumberOfLines entries are used. Records that fail to
        /// decode are skipped, and their slots are not erased.
        /// </summary>
        public void Initialize(Geodetic reference, List<(byte[] Name, LaneDefinition.LaneTypeIndicator LaneType, int PointCount)> lineInfo)
        {
            UiDispatcher.Invoke(() =>
            {
                lines.CollectionChanged -= Lines_CollectionChanged;
                lines.Clear();

                // A null or empty lineInfo leaves the list empty. The handler is still reattached
                // and the notifications are still raised.
                if (lineInfo?.Count > 0)
                {
                    for (int i = 0; i < MaximumNumberOfLines; i++)
                    {
                        if (lineInfo.Count > i)
                        {
                            var (success, result) = AdasLine.GetLine(reference, lineInfo[i]);
                            if (success && result.Line != null)
                            {
                                lines.Add(result);
                            }
                        }
                    }
                }
                Lines.CollectionChanged += Lines_CollectionChanged;
                Lines_CollectionChanged(null, null);
                RaisePropertyChanged(nameof(Lines));
            });
        }



        internal void Destroy()
        {
            // Detaches the change handler so that this object stops reacting to the collection.
            Lines.CollectionChanged -= Lines_CollectionChanged;
        }

        /// <summary>
        /// Builds a modal Windows Forms prompt with a text box, an OK button and a Cancel button.
        /// Enter and Escape are mapped to OK and Cancel through AcceptButton and CancelButton.
        /// </summary>
        public static DialogResult InputBox(string title, string promptText, ref string value)
        {
            Form form = new Form();
            Label label = new Label();
            TextBox textBox = new TextBox();
            Button buttonOk = new Button();
            Button buttonCancel = new Button();

            form.Text = title;
            label.Text = promptText;
            textBox.Text = value;

            buttonOk.Text = "OK";
            buttonCancel.Text = "Cancel";
            buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;

            label.SetBounds(9, 20, 372, 13);
            textBox.SetBounds(12, 40, 372, 20);
            buttonOk.SetBounds(228, 76, 75, 23);
            buttonCancel.SetBounds(309, 76, 75, 23);

            label.AutoSize = true;
            textBox.Anchor |= AnchorStyles.Right;
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            form.ClientSize = new Size(396, 107);
            form.Controls.AddRange(new Control[] { label, textBox, buttonOk, buttonCancel });
            // Makes the dialog wide enough for the auto-sized label plus a 10-pixel margin, with a
            // minimum width of 300.
            form.ClientSize = new Size(Math.Max(300, label.Right + 10), form.ClientSize.Height);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.TopMost = true;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            form.AcceptButton = buttonOk;
            form.CancelButton = buttonCancel;

            DialogResult dialogResult = form.ShowDialog();
            // The text is copied back into value whatever button was used. Callers must check the
            // returned DialogResult to tell OK from Cancel.
            value = textBox.Text;
            return dialogResult;
        }
    }
    #endregion
}
