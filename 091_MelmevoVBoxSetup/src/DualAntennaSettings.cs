using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core.Win;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.Libraries.Adas;
using static Melmevo.FileRoutines.ChannelKeyExtensionMethods;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Defines the <see cref="DualAntennaSettings" />
    /// </summary>
    public class DualAntennaSettings : DualAntennaSettingsBase
    {
        /// <summary>
        /// Defines the DualAntennaCentreOfGravityAbbreviation
        /// </summary>
        private const string DualAntennaCentreOfGravityAbbreviation = "CoG";

        /// <summary>
        /// Defines the DualAntennaFrontLeftAbbreviation
        /// </summary>
        private const string DualAntennaFrontLeftAbbreviation = "FL";

        /// <summary>
        /// Defines the DualAntennaFrontRightAbbreviation
        /// </summary>
        private const string DualAntennaFrontRightAbbreviation = "FR";

        /// <summary>
        /// Defines the DualAntennaRearLeftAbbreviation
        /// </summary>
        private const string DualAntennaRearLeftAbbreviation = "RL";

        /// <summary>
        /// Defines the DualAntennaRearRightAbbreviation
        /// </summary>
        private const string DualAntennaRearRightAbbreviation = "RR";

        /// <summary>
        /// Defines the calibrationMode
        /// </summary>
        private CalibrationType calibrationMode;

        /// <summary>
        /// Defines the calibration
        /// </summary>
        private DualAntennaCalibrationBase calibration;

        /// <summary>
        /// Initializes a new instance of the <see cref="DualAntennaSettings"/> class.
        /// </summary>
        /// <param name="isDualAntennaEnabled">The isDualAntennaEnabled<see cref="bool"/></param>
        /// <param name="isPitch">The isPitch<see cref="bool"/></param>
        /// <param name="separation">The separation<see cref="float"/></param>
        /// <param name="cogSlipLng">The cogSlipLng<see cref="float"/></param>
        /// <param name="cogSlipLat">The cogSlipLat<see cref="float"/></param>
        /// <param name="flSlipLng">The flSlipLng<see cref="float"/></param>
        /// <param name="flSlipLat">The flSlipLat<see cref="float"/></param>
        /// <param name="frSlipLng">The frSlipLng<see cref="float"/></param>
        /// <param name="frSlipLat">The frSlipLat<see cref="float"/></param>
        /// <param name="rlSlipLng">The rlSlipLng<see cref="float"/></param>
        /// <param name="rlSlipLat">The rlSlipLat<see cref="float"/></param>
        /// <param name="rrSlipLng">The rrSlipLng<see cref="float"/></param>
        /// <param name="rrSlipLat">The rrSlipLat<see cref="float"/></param>
        public DualAntennaSettings(bool isDualAntennaEnabled, bool isPitch, float separation, float cogSlipLng, float cogSlipLat, float flSlipLng, float flSlipLat, float frSlipLng, float frSlipLat, float rlSlipLng, float rlSlipLat, float rrSlipLng, float rrSlipLat, float? trueHeadingAlignmentMinCalibrationSpeedKmh)
        {
            // The collections are cleared before any offset is created, so each in-use offset
            // appears in them exactly once.
            this.SlipOffsets.Clear();
            this.LeverArmOffsets.Clear();
            this.SlipLabels.Clear();

            this.isEnabled = isDualAntennaEnabled;
            this.orientation = isPitch ? OrientationMode.Pitch : OrientationMode.Yaw;
            this.antennaSeparation = separation;

            // A null minimum speed falls back to 25 km/h and marks the value as not configurable,
            // so the user cannot edit a setting the unit did not report.
            this.trueHeadingAlignmentMinimumCalibrationSpeedKmh = trueHeadingAlignmentMinCalibrationSpeedKmh.HasValue ? trueHeadingAlignmentMinCalibrationSpeedKmh.Value : 25;
            this.IsTrueHeadingAlignmentMinimumCalibrationSpeedKmhConfigurable = trueHeadingAlignmentMinCalibrationSpeedKmh.HasValue;

            // Each sentinel pair of -6500000 for both lateral and longitudinal slip marks a point
            // that is not in use; lat is passed as right/left and lng as ahead/behind.
            this.CreateLeverArmOffset(ref this.centreOfGravitySlipOffset, cogSlipLat, cogSlipLng, 0, this.CentreOfGravitySlipOffsetPropertyChanged, DualAntennaCentreOfGravityAbbreviation);
            this.CreateLeverArmOffset(ref this.frontLeftSlipOffset, flSlipLat, flSlipLng, 0, this.FrontLeftSlipOffsetPropertyChanged, DualAntennaFrontLeftAbbreviation);
            this.CreateLeverArmOffset(ref this.frontRightSlipOffset, frSlipLat, frSlipLng, 0, this.FrontRightSlipOffsetPropertyChanged, DualAntennaFrontRightAbbreviation);
            this.CreateLeverArmOffset(ref this.rearLeftSlipOffset, rlSlipLat, rlSlipLng, 0, this.RearLeftSlipOffsetPropertyChanged, DualAntennaRearLeftAbbreviation);
            this.CreateLeverArmOffset(ref this.rearRightSlipOffset, rrSlipLat, rrSlipLng, 0, this.RearRightSlipOffsetPropertyChanged, DualAntennaRearRightAbbreviation);

            this.AddLeverArmOffset = new MelmevoCommand(this.ExecuteAddLeverArmOffset, this.CanAddLeverArmOffset);
            this.RemoveLeverArmOffset = new MelmevoCommand(this.ExecuteRemoveLeverArmOffset, this.CanRemoveLeverArmOffset);
            this.Calibrate = new MelmevoCommand(this.ExecuteCalibrate, this.CanCalibrate);
            this.ResetCalibrationData = new MelmevoCommand(this.ExecuteResetCalibrationData, this.CanResetCalibrationData);
            this.CancelCalibration = new MelmevoCommand(this.ExecuteCancelCalibration, this.CanCancelCalibration);

            // The handler fires for every completion message, including ones from other modules or
            // calibration types; OnCalibrationComplete filters on module and mode.
            Messenger.Default.Register<(CalibrationType Calibration, RecordId ModuleId, float CalibrationValue)>(this, this.OnCalibrationComplete);
        }

        /// <summary>
        /// Defines the leverArmOffsets
        /// </summary>
        private ObservableCollection<ImuLeverArmOffsets> leverArmOffsets = new ObservableCollection<ImuLeverArmOffsets>();

        /// <summary>
        /// Gets or sets the SlipLabels
        /// </summary>
        public ObservableCollection<string> SlipLabels { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// Gets or sets the SlipOffsets
        /// </summary>
        public ObservableCollection<AdasPoint> SlipOffsets { get; set; } = new ObservableCollection<AdasPoint>();

        /// <summary>
        /// Gets the LeverArmOffsets
        /// </summary>
        public ObservableCollection<ImuLeverArmOffsets> LeverArmOffsets
        {
            get => this.leverArmOffsets;
            private set
            {
                this.leverArmOffsets = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets the Calibrate
        /// </summary>
        public ICommand Calibrate { get; private set; }

        /// <summary>
        /// Gets the CalibrationMode
        /// </summary>
        public CalibrationType CalibrationMode
        {
            get => this.calibrationMode;
            private set
            {
                // The old mode is captured before assignment so that subscribers receive the pair
                // as (new, previous).
                var messsage = this.calibrationMode;
                this.calibrationMode = value;
                Messenger.Default.Send((this.calibrationMode, messsage));
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets the AddLeverArmOffset
        /// </summary>
        public ICommand AddLeverArmOffset { get; private set; }

        /// <summary>
        /// Gets the CancelCalibration
        /// </summary>
        public ICommand CancelCalibration { get; private set; }

        /// <summary>
        /// Gets the RemoveLeverArmOffset
        /// </summary>
        public ICommand RemoveLeverArmOffset { get; private set; }

        /// <summary>
        /// Gets the ResetCalibrationData
        /// </summary>
        public ICommand ResetCalibrationData { get; private set; }

        /// <summary>
        /// Gets the Calibration
        /// </summary>
        public DualAntennaCalibrationBase Calibration
        {
            get => this.calibration;
            private set
            {
                // Only clearing the calibration disposes the old one; replacing it with a new
                // instance leaves the previous one undisposed.
                if (value == null)
                {
                    this.calibration?.Dispose();
                }

                this.calibration = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The ChangeOffsetInUse
        /// </summary>
        /// <param name="offsetToReplace">The offsetToReplace<see cref="ImuLeverArmOffsets"/></param>
        /// <param name="newOffset">The newOffset<see cref="ImuLeverArmOffsets"/></param>
        public override void ChangeOffsetInUse(ImuLeverArmOffsets offsetToReplace, ImuLeverArmOffsets newOffset)
        {
            // The swap happens only when the old offset is listed and the new one is not, so an
            // offset never appears twice.
            if (this.LeverArmOffsets.Contains(offsetToReplace) && !this.LeverArmOffsets.Contains(newOffset))
            {
                // The index is taken before removal so the new offset goes back into the same
                // slot, and SetIsInUse rewrites the slip label and point at that index instead of
                // appending.
                var indexOfListbox = this.LeverArmOffsets.IndexOf(offsetToReplace);
                this.RemoveOffsetInUse(this.LeverArmOffsets, offsetToReplace);
                this.leverArmOffsets.Insert(indexOfListbox, newOffset);
                this.SetIsInUse(newOffset, indexOfListbox);
            }
        }

        /// <summary>
        /// The UpdateSlipModuleChannelStatus
        /// </summary>
        /// <param name="slipModule">The slipModule<see cref="IVBoxApiModule"/></param>
        public override void UpdateSlipModuleChannelStatus(IVBoxApiModule slipModule)
        {
            // Updates the "IsLoggingDisabled" field of each slip channel if dual antenna slip channels are available, otherwise sets all other channels "IsBeingLogged" to true
            if (slipModule != null)
            {
                foreach (var channel in slipModule.Channels)
                {
                    // Non-slip channels are always logged; slip channels are logged exactly when
                    // their point is in use.
                    if (this.IsSlipChannel(channel.Name))
                    {
                        channel.IsLoggingDisabled = !this.IsSlipChannelInUse(channel.Name);
                        channel.IsBeingLogged = !channel.IsLoggingDisabled;
                    }
                    else
                    {
                        channel.IsBeingLogged = true;
                    }
                }
            }
        }

        /// <summary>
        /// The CentreOfGravitySlipOffsetPropertyChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="PropertyChangedEventArgs"/></param>
        private void CentreOfGravitySlipOffsetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the slip entry whose label matches is refreshed, so a point that is not in use
            // leaves SlipOffsets unchanged.
            this.UpdateDualAntennaDualAntennaSlipOffset(this.centreOfGravitySlipOffset, DualAntennaCentreOfGravityAbbreviation, this.SlipLabels, this.SlipOffsets);

            this.RaisePropertyChanged(nameof(this.CentreOfGravitySlipOffset));
        }

        /// <summary>
        /// The CreateLeverArmOffset
        /// </summary>
        /// <param name="leverArmOffset">The leverArmOffset<see cref="ImuLeverArmOffsets"/></param>
        /// <param name="rightLeft">The rightLeft<see cref="double"/></param>
        /// <param name="aheadBehind">The aheadBehind<see cref="double"/></param>
        /// <param name="aboveBelow">The aboveBelow<see cref="double"/></param>
        /// <param name="leverArmOffsetPropertyChanged">The leverArmOffsetPropertyChanged<see cref="PropertyChangedEventHandler"/></param>
        /// <param name="abbreviation">The abbreviation<see cref="string"/></param>
        private void CreateLeverArmOffset(ref ImuLeverArmOffsets leverArmOffset, double rightLeft, double aheadBehind, double aboveBelow, PropertyChangedEventHandler leverArmOffsetPropertyChanged, string abbreviation = "")
        {
            // The handler is detached from any previous instance before the field is replaced, so
            // a stale offset cannot keep raising changes.
            if (leverArmOffset != null)
            {
                leverArmOffset.PropertyChanged -= leverArmOffsetPropertyChanged;
            }

            // Both coordinates must equal the sentinel; a single sentinel value is taken as a real
            // offset.
            var isInUse = !(rightLeft == -6500000d && aheadBehind == -6500000d);

            if (!isInUse)
            {
                // Offsets that are not in use are zeroed, so re-enabling one later starts from the
                // origin rather than from the sentinel.
                rightLeft = 0;
                aheadBehind = 0;
                aboveBelow = 0;
            }

            leverArmOffset = new ImuLeverArmOffsets(rightLeft, aheadBehind, aboveBelow, true, true, true)
            {
                Abbreviation = abbreviation,
                IsInUse = isInUse,
            };

            leverArmOffset.PropertyChanged += leverArmOffsetPropertyChanged;

            // Only in-use offsets enter the lists; the others stay in their fields so that
            // GetAvailableOffset can hand them out later.
            if (leverArmOffset.IsInUse)
            {
                this.LeverArmOffsets.Add(leverArmOffset);
                this.AddSlipOffset(leverArmOffset);
            }
        }

        /// <summary>
        /// The FrontLeftSlipOffsetPropertyChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="PropertyChangedEventArgs"/></param>
        private void FrontLeftSlipOffsetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdateDualAntennaDualAntennaSlipOffset(this.frontLeftSlipOffset, DualAntennaFrontLeftAbbreviation, this.SlipLabels, this.SlipOffsets);

            this.RaisePropertyChanged(nameof(this.FrontLeftSlipOffset));
        }

        /// <summary>
        /// The FrontRightSlipOffsetPropertyChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="PropertyChangedEventArgs"/></param>
        private void FrontRightSlipOffsetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdateDualAntennaDualAntennaSlipOffset(this.frontRightSlipOffset, DualAntennaFrontRightAbbreviation, this.SlipLabels, this.SlipOffsets);

            this.RaisePropertyChanged(nameof(this.FrontRightSlipOffset));
        }

        /// <summary>
        /// The RearLeftSlipOffsetPropertyChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="PropertyChangedEventArgs"/></param>
        private void RearLeftSlipOffsetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdateDualAntennaDualAntennaSlipOffset(this.rearLeftSlipOffset, DualAntennaRearLeftAbbreviation, this.SlipLabels, this.SlipOffsets);

            this.RaisePropertyChanged(nameof(this.RearLeftSlipOffset));
        }

        /// <summary>
        /// The RearRightSlipOffsetPropertyChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="PropertyChangedEventArgs"/></param>
        private void RearRightSlipOffsetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdateDualAntennaDualAntennaSlipOffset(this.rearRightSlipOffset, DualAntennaRearRightAbbreviation, this.SlipLabels, this.SlipOffsets);

            this.RaisePropertyChanged(nameof(this.RearRightSlipOffset));
        }

        /// <summary>
        /// The AddSlipOffset
        /// </summary>
        /// <param name="offset">The offset<see cref="ImuLeverArmOffsets"/></param>
        private void AddSlipOffset(ImuLeverArmOffsets offset)
        {
            this.SlipLabels.Add(offset.Abbreviation);
            // Slip points are 2-D; Z is always 0 whatever the lever arm's above/below value is.
            this.SlipOffsets.Add(new AdasPoint(offset.XYPosition.X, offset.XYPosition.Y, 0));
        }

        /// <summary>
        /// The RemoveSlipOffset
        /// </summary>
        /// <param name="offset">The offset<see cref="ImuLeverArmOffsets"/></param>
        private void RemoveSlipOffset(ImuLeverArmOffsets offset)
        {
            // Labels are unique per point, so the first match is the only match; its index is used
            // to remove the parallel SlipOffsets entry, keeping both lists aligned.
            var offsetToRemove = this.SlipLabels.FirstOrDefault(sl => string.Equals(sl, offset.Abbreviation));

            if (offsetToRemove != null)
            {
                var index = this.SlipLabels.IndexOf(offsetToRemove);
                this.SlipLabels.RemoveAt(index);
                this.SlipOffsets.RemoveAt(index);
            }
        }

        /// <summary>
        /// The UpdateDualAntennaDualAntennaSlipOffset
        /// </summary>
        /// <param name="leverArmOffset">The leverArmOffset<see cref="ImuLeverArmOffsets"/></param>
        /// <param name="abbreviation">The abbreviation<see cref="string"/></param>
        /// <param name="dualAntennaLabels">The dualAntennaLabels<see cref="IList{string}"/></param>
        /// <param name="dualAntennaSlipOffsets">The dualAntennaSlipOffsets<see cref="IList{AdasPoint}"/></param>
        private void UpdateDualAntennaDualAntennaSlipOffset(ImuLeverArmOffsets leverArmOffset, string abbreviation, IList<string> dualAntennaLabels, IList<AdasPoint> dualAntennaSlipOffsets)
        {
            // The two lists are parallel by index; every entry with a matching label gets a fresh
            // point instead of having its existing one changed.
            for (var i = 0; i < dualAntennaLabels.Count; i++)
            {
                if (string.Equals(dualAntennaLabels[i], abbreviation))
                {
                    dualAntennaSlipOffsets[i] = new AdasPoint(leverArmOffset.XYPosition.X, leverArmOffset.XYPosition.Y, 0);
                }
            }
        }

        /// <summary>
        /// The GetAvailableOffset
        /// </summary>
        /// <returns>The <see cref="ImuLeverArmOffsets"/></returns>
        private ImuLeverArmOffsets GetAvailableOffset()
        {
            // Points are handed out in the fixed priority CoG, FL, FR, RL, RR; null means all five
            // are in use.
            ImuLeverArmOffsets returnValue = null;

            if (!this.CentreOfGravitySlipOffset.IsInUse)
            {
                returnValue = this.CentreOfGravitySlipOffset;
            }
            else if (!this.FrontLeftSlipOffset.IsInUse)
            {
                returnValue = this.FrontLeftSlipOffset;
            }
            else if (!this.FrontRightSlipOffset.IsInUse)
            {
                returnValue = this.FrontRightSlipOffset;
            }
            else if (!this.RearLeftSlipOffset.IsInUse)
            {
                returnValue = this.RearLeftSlipOffset;
            }
            else if (!this.RearRightSlipOffset.IsInUse)
            {
                returnValue = this.RearRightSlipOffset;
            }

            return returnValue;
        }

        /// <summary>
        /// The CanAddLeverArmOffset
        /// </summary>
        /// <param name="param">The param<see cref="object"/></param>
        /// <returns>The <see cref="bool"/></returns>
        private bool CanAddLeverArmOffset(object param)
        {
            var returnValue = false;

            if (this.GetAvailableOffset() != null)
            {
                // When a row's own offset is passed, adding is allowed only from the last row of
                // the list, or when the list is empty.
                if (param is ImuLeverArmOffsets offsetInList)
                {
                    if (this.LeverArmOffsets.Count == 0 || this.LeverArmOffsets[this.LeverArmOffsets.Count - 1] == offsetInList)
                    {
                        returnValue = true;
                    }
                }
                else
                {
                    returnValue = true;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// The CanCalibrate
        /// </summary>
        /// <param name="param">The param<see cref="object"/></param>
        /// <returns>The <see cref="bool"/></returns>
        private bool CanCalibrate(object param)
        {
            // Calibration cannot start while another one is running, without a port, or without a
            // handler to send the data to.
            if (this.Port != null && this.CalibrationMode == CalibrationType.None && param is CalibrationType calibration && calibration != CalibrationType.None)
            {
                return this.SetCalibrationData != null;
            }

            return false;
        }

        /// <summary>
        /// The CanCancelCalibration
        /// </summary>
        /// <param name="param">The param<see cref="object"/></param>
        /// <returns>The <see cref="bool"/></returns>
        private bool CanCancelCalibration(object param)
        {
            return this.CalibrationMode != CalibrationType.None;
        }

        /// <summary>
        /// The CanRemoveLeverArmOffset
        /// </summary>
        /// <param name="param">The param<see cref="object"/></param>
        /// <returns>The <see cref="bool"/></returns>
        private bool CanRemoveLeverArmOffset(object param)
        {
            return param is ImuLeverArmOffsets;
        }

        /// <summary>
        /// The CanResetCalibrationData
        /// </summary>
        /// <param name="param">The param<see cref="object"/></param>
        /// <returns>The <see cref="bool"/></returns>
        private bool CanResetCalibrationData(object param)
        {
            return param is CalibrationType calibration && calibration != CalibrationType.None;
        }

        /// <summary>
        /// The ExecuteAddLeverArmOffset
        /// </summary>
        /// <param name="param">The param<see cref="object"/></param>
        private void ExecuteAddLeverArmOffset(object param)
        {
            // The guard is repeated because Execute can be called without CanExecute being checked
            // first.
            if (this.CanAddLeverArmOffset(param))
            {
                this.LeverArmOffsets.Add(this.GetAvailableOffset());
                // The added offset is reset to zero and gets a new slip entry at the end, since no
                // index is passed.
                this.SetIsInUse(this.LeverArmOffsets[this.LeverArmOffsets.Count - 1]);
            }
        }

        /// <summary>
        /// The ExecuteCalibrate
        /// </summary>
        /// <param name="param">The param<see cref="object"/></param>
        private async void ExecuteCalibrate(object param)
        {
            if (this.Port == null)
            {
                throw new ArgumentNullException(nameof(this.Port));
            }

            if (this.SetCalibrationData == null)
            {
                throw new ArgumentNullException(nameof(this.SetCalibrationData));
            }

            if (param is CalibrationType calibrationType && calibrationType != CalibrationType.None)
            {
                // The current value is kept so it can be restored if the unit rejects the start
                // request.
                var initialValue = calibrationType == CalibrationType.PitchRollLevel ?
                                        this.PitchRollLevel :
                                        this.TrueHeadingAlignment;

                this.CalibrationMode = calibrationType;

                switch (this.CalibrationMode)
                {
                    case CalibrationType.PitchRollLevel:
                        {
                            // The trailing numbers are passed straight to the calibration
                            // constructors; heading alignment uses the configured minimum speed
                            // and no upper speed limit.
                            this.Calibration = new DualAntennaPitchRollLevelCalibration(this.Port, initialValue, this.Orientation, 0, 0.5f, 5);
                            break;
                        }

                    case CalibrationType.TrueHeadingAlignment:
                        {
                            this.Calibration = new DualAntennaTrueHeadingAlignmentCalibration(this.Port, initialValue, this.Orientation, this.TrueHeadingAlignmentMinimumCalibrationSpeedKmh, float.MaxValue, 5);
                            break;
                        }
                }

                // Sending 0 first clears the stored value before calibration starts; on failure
                // the mode is reset and the original value is written back.
                if (await this.SetCalibrationData(this.CalibrationMode, 0, this.Calibration))
                {
                    this.Calibration.CalibrationStart();
                }
                else
                {
                    this.CalibrationMode = CalibrationType.None;
                    await this.SetCalibrationData(calibrationType, initialValue, this.Calibration);
                }
            }
        }

        /// <summary>
        /// The ExecuteCancelCalibration
        /// </summary>
        /// <param name="param">The param<see cref="object"/></param>
        private void ExecuteCancelCalibration(object param)
        {
            // This only stops the calibration; mode and calibration are cleared when the
            // completion message arrives.
            this.Calibration.CalibrationStop();
        }

        /// <summary>
        /// The ExecuteRemoveLeverArmOffset
        /// </summary>
        /// <param name="param">The param<see cref="object"/></param>
        private void ExecuteRemoveLeverArmOffset(object param)
        {
            if (this.CanRemoveLeverArmOffset(param))
            {
                this.RemoveOffsetInUse(this.LeverArmOffsets, (ImuLeverArmOffsets)param);
                this.RaisePropertyChanged(nameof(this.LeverArmOffsets));

                this.RemoveSlipOffset((ImuLeverArmOffsets)param);
            }
        }

        /// <summary>
        /// The ExecuteResetCalibrationData
        /// </summary>
        /// <param name="param">The param<see cref="object"/></param>
        private async void ExecuteResetCalibrationData(object param)
        {
            if (param is CalibrationType calibration)
            {
                switch (calibration)
                {
                    case CalibrationType.PitchRollLevel:
                        {
                            this.PitchRollLevel = 0;
                            // With no handler set, only the local value is reset.
                            if (this.SetCalibrationData != null)
                            {
                                await this.SetCalibrationData(CalibrationType.PitchRollLevel, 0, this.Calibration);
                            }

                            break;
                        }

                    case CalibrationType.TrueHeadingAlignment:
                        {
                            this.TrueHeadingAlignment = 0;
                            if (this.SetCalibrationData != null)
                            {
                                await this.SetCalibrationData(CalibrationType.TrueHeadingAlignment, 0, this.Calibration);
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// The OnCalibrationComplete
        /// </summary>
        /// <param name="obj">The obj<see cref="(CalibrationType Calibration, RecordId ModuleId, float CalibrationValue)"/></param>
        private async void OnCalibrationComplete((CalibrationType Calibration, RecordId ModuleId, float CalibrationValue) obj)
        {
            // The value is stored, the data is sent and the state is reset only for the IMU
            // module's message that matches the running mode.
            if (obj.ModuleId == ChannelKey.RawImuAccelerationX.ModuleId() && obj.Calibration == this.CalibrationMode)
            {
                switch (this.CalibrationMode)
                {
                    case CalibrationType.PitchRollLevel:
                        {
                            this.PitchRollLevel = obj.CalibrationValue;
                            break;
                        }

                    case CalibrationType.TrueHeadingAlignment:
                        {
                            this.TrueHeadingAlignment = obj.CalibrationValue;
                            break;
                        }
                }

                if (this.SetCalibrationData != null)
                {
                    await this.SetCalibrationData(obj.Calibration, obj.CalibrationValue, this.Calibration);
                }

                // The mode is reset before the calibration is cleared, and clearing it disposes the
                // calibration instance.
                this.CalibrationMode = CalibrationType.None;
                this.Calibration = null;
            }
        }

        /// <summary>
        /// The IsSlipChannel
        /// </summary>
        /// <param name="channelName">The channelName<see cref="string"/></param>
        /// <returns>The <see cref="bool"/></returns>
        private bool IsSlipChannel(string channelName)
        {
            return string.Equals(channelName, "Slip_COG") ||
                                string.Equals(channelName, "Slip_FL") ||
                                string.Equals(channelName, "Slip_FR") ||
                                string.Equals(channelName, "Slip_RL") ||
                                string.Equals(channelName, "Slip_RR");
        }

        /// <summary>
        /// The IsSlipChannelInUse
        /// </summary>
        /// <param name="channelName">The channelName<see cref="string"/></param>
        /// <returns>The <see cref="bool"/></returns>
        /// <exception cref="ArgumentException">Unhandled Exception</exception>
        private bool IsSlipChannelInUse(string channelName)
        {
            switch (channelName)
            {
                case "Slip_COG": return this.CentreOfGravitySlipOffset.IsInUse;
                case "Slip_FL": return this.FrontLeftSlipOffset.IsInUse;
                case "Slip_FR": return this.FrontRightSlipOffset.IsInUse;
                case "Slip_RL": return this.RearLeftSlipOffset.IsInUse;
                case "Slip_RR": return this.RearRightSlipOffset.IsInUse;
                // Any name that fails IsSlipChannel throws here, so the two name lists must be
                // kept in step.
                default: throw new ArgumentException($"{nameof(this.IsSlipChannelInUse)} : Unhandled channel : {channelName}", nameof(channelName));
            }
        }

        /// <summary>
        /// The RemoveOffsetInUse
        /// </summary>
        /// <param name="offsetsInUse">The offsetsInUse<see cref="IList{ImuLeverArmOffsets}"/></param>
        /// <param name="offset">The offset<see cref="ImuLeverArmOffsets"/></param>
        private void RemoveOffsetInUse(IList<ImuLeverArmOffsets> offsetsInUse, ImuLeverArmOffsets offset)
        {
            // The flag is cleared before removal so the offset becomes available to
            // GetAvailableOffset again.
            offset.IsInUse = false;
            offsetsInUse.Remove(offset);
        }

        /// <summary>
        /// The SetIsInUse
        /// </summary>
        /// <param name="offset">The offset<see cref="ImuLeverArmOffsets"/></param>
        /// <param name="index">The index<see cref="int"/></param>
        private void SetIsInUse(ImuLeverArmOffsets offset, int index = -1)
        {
            offset.IsInUse = true;
            // Offsets that are reused or swapped in always restart at zero, discarding any earlier
            // values.
            offset.AheadBehindValue = 0;
            offset.RightLeftValue = 0;
            this.RaisePropertyChanged(nameof(this.LeverArmOffsets));

            // If no index is given then add the channel to SlipLabels and SlipOffsets.
            // Else update SlipLabel and SlipOffset at the specified index
            if (index == -1)
            {
                this.AddSlipOffset(offset);
            }
            else
            {
                this.SlipLabels[index] = offset.Abbreviation;
                // The existing point at the index is changed in place here, unlike
                // UpdateDualAntennaDualAntennaSlipOffset, which replaces it.
                this.SlipOffsets[index].X = offset.XYPosition.X;
                this.SlipOffsets[index].Y = offset.XYPosition.Y;
            }
        }
    }
}
