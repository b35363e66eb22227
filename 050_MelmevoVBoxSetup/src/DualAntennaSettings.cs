/*
 * View model for dual-antenna settings that tracks five slip measurement points (CoG, FL, FR, RL,
 * RR) as ImuLeverArmOffsets objects. The points marked in use are mirrored into LeverArmOffsets
 * and into the paired SlipLabels and SlipOffsets lists, which must stay index-aligned because
 * several methods address both lists by the same index or by the label's position. The commands
 * add and remove points, and they start, cancel or reset calibrations. A calibration is started
 * through SetCalibrationData and the Calibration object, and its result comes back as a Messenger
 * message that OnCalibrationComplete stores before clearing the mode and the calibration.
 * UpdateSlipModuleChannelStatus then copies each point's in-use state onto the matching logging
 * channel of a module.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Adas;
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.Core.Win;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;

namespace Melmevo.VBox.Setup
{
    public class DualAntennaSettings : DualAntennaSettingsBase
    {
        #region Class Variables.

        private const string DualAntennaCentreOfGravityAbbreviation = "CoG";
        private const string DualAntennaFrontLeftAbbreviation = "FL";
        private const string DualAntennaFrontRightAbbreviation = "FR";
        private const string DualAntennaRearLeftAbbreviation = "RL";
        private const string DualAntennaRearRightAbbreviation = "RR";
        /// <summary>
        /// Sentinel for an unset coordinate. When both the lateral and the longitudinal value equal
        /// it, CreateLeverArmOffset builds the point as not in use and zeroes its values.
        /// </summary>
        private const double NullOffsetValue = -6.5e6;

        /// <summary>
        /// Stays None while no calibration runs. CanCalibrate refuses to start a second calibration
        /// until this is back to None.
        /// </summary>
        private CalibrationType calibrationMode = CalibrationType.None;
        /// <summary>
        /// Holds the running calibration object, or null when none is running. It is passed to
        /// SetCalibrationData on every call.
        /// </summary>
        private DualAntennaCalibrationBase calibration = null;

        #endregion

        #region Constructor.

        public DualAntennaSettings(bool isDualAntennaEnabled, bool isPitch, float separation, float cogSlipLng, float cogSlipLat, float flSlipLng, float flSlipLat, float frSlipLng, float frSlipLat, float rlSlipLng, float rlSlipLat, float rrSlipLng, float rrSlipLat)
        {
            // Starts from empty lists, so the in-use points are appended in the call order below
            // (CoG, FL, FR, RL, RR). That order sets their shared indices in SlipLabels and
            // SlipOffsets.
            SlipOffsets.Clear();
            LeverArmOffsets.Clear();
            SlipLabels.Clear();

            isEnabled = isDualAntennaEnabled;

            orientation = isPitch ? OrientationMode.Pitch : OrientationMode.Roll;
            antennaSeparation = separation;
            // Each lat value goes to the right-left argument and each lng value to the
            // ahead-behind argument. The above-below value is always 0.
            CreateLeverArmOffset(ref centreOfGravitySlipOffset, cogSlipLat, cogSlipLng, 0, CentreOfGravitySlipOffsetPropertyChanged, DualAntennaCentreOfGravityAbbreviation);
            CreateLeverArmOffset(ref frontLeftSlipOffset, flSlipLat, flSlipLng, 0, FrontLeftSlipOffsetPropertyChanged, DualAntennaFrontLeftAbbreviation);
            CreateLeverArmOffset(ref frontRightSlipOffset, frSlipLat, frSlipLng, 0, FrontRightSlipOffsetPropertyChanged, DualAntennaFrontRightAbbreviation);
            CreateLeverArmOffset(ref rearLeftSlipOffset, rlSlipLat, rlSlipLng, 0, RearLeftSlipOffsetPropertyChanged, DualAntennaRearLeftAbbreviation);
            CreateLeverArmOffset(ref rearRightSlipOffset, rrSlipLat, rrSlipLng, 0, RearRightSlipOffsetPropertyChanged, DualAntennaRearRightAbbreviation);

            AddLeverArmOffset = new MelmevoCommand(ExecuteAddLeverArmOffset, CanAddLeverArmOffset);
            RemoveLeverArmOffset = new MelmevoCommand(ExecuteRemoveLeverArmOffset, CanRemoveLeverArmOffset);
            Calibrate = new MelmevoCommand(ExecuteCalibrate, CanCalibrate);
            ResetCalibrationData = new MelmevoCommand(ExecuteResetCalibrationData, CanResetCalibrationData);
            CancelCalibration = new MelmevoCommand(ExecuteCancelCalibration, CanCancelCalibration);
            // Any sender of this tuple type reaches OnCalibrationComplete. That handler filters by
            // record id and by the current mode.
            Messenger.Default.Register<(CalibrationType calibrationMode, RecordId value, float newValue)>(this, OnCalibrationComplete);
        }

        #endregion

        #region Properties.

        public ObservableCollection<string> SlipLabels { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<AdasPoint> SlipOffsets { get; set; } = new ObservableCollection<AdasPoint>();

        private ObservableCollection<ImuLeverArmOffsets> leverArmOffsets = new ObservableCollection<ImuLeverArmOffsets>();
        public ObservableCollection<ImuLeverArmOffsets> LeverArmOffsets
        {
            get => leverArmOffsets;
            private set
            {
                leverArmOffsets = value;
                RaisePropertyChanged(nameof(LeverArmOffsets));
            }
        }

        public ICommand Calibrate { get; private set; }

        /// <summary>
        /// The setter broadcasts the (new, old) mode pair through Messenger before it raises the
        /// property change.
        /// </summary>
        public CalibrationType CalibrationMode
        {
            get => calibrationMode;
            private set
            {
                var oldValue = calibrationMode;
                calibrationMode = value;
                Messenger.Default.Send((calibrationMode, oldValue));
                RaisePropertyChanged(nameof(CalibrationMode));
            }
        }

        public ICommand AddLeverArmOffset { get; private set; }
        public ICommand CancelCalibration { get; private set; }
        public ICommand RemoveLeverArmOffset { get; private set; }
        public ICommand ResetCalibrationData { get; private set; }

        /// <summary>
        /// Assigning null disposes the current calibration first. Assigning a non-null object only
        /// replaces the reference.
        /// </summary>
        public DualAntennaCalibrationBase Calibration
        {
            get => calibration;
            private set
            {
                if (value == null)
                {
                    calibration?.Dispose();
                }

                calibration = value;
                RaisePropertyChanged(nameof(Calibration));
            }
        }

        #endregion

        #region Command Methods.

        /// <summary>
        /// Stores the value only when the record is the slip-angle misalignment and the mode
        /// matches the one running; only then is the value forwarded, the mode reset and the
        /// calibration disposed.
        /// </summary>
        private async void OnCalibrationComplete((CalibrationType calibrationMode, RecordId value, float newValue) obj)
        {
            if (obj.value == RecordId.DualAntennaSlipAngleMisalignment && obj.calibrationMode == CalibrationMode)
            {
                switch (CalibrationMode)
                {
                    case CalibrationType.TrueHeadingAlignment:
                        TrueHeadingAlignment = obj.newValue;
                        break;
                    case CalibrationType.PitchRollLevel:
                        PitchRollLevel = obj.newValue;
                        break;
                }

                if (SetCalibrationData != null)
                    await SetCalibrationData(obj.calibrationMode, obj.newValue, Calibration);
                CalibrationMode = CalibrationType.None;
                Calibration = null;
            }
        }

        #endregion

        #region Methods.

        /// <summary>
        /// Swaps a point only when the old one is listed and the new one is not, and keeps the same
        /// index. Example: LeverArmOffsets holds [CoG, FL] and FL is replaced with RR. The index is
        /// 1, FL is marked not in use and removed, and RR is inserted at 1. SetIsInUse then zeroes
        /// RR and writes "RR" and its XY into SlipLabels[1] and SlipOffsets[1]. This relies on
        /// LeverArmOffsets and the slip lists sharing indices.
        /// </summary>
        public override void ChangeOffsetInUse(ImuLeverArmOffsets offsetToReplace, ImuLeverArmOffsets newOffset)
        {
            if (LeverArmOffsets.Contains(offsetToReplace) && !LeverArmOffsets.Contains(newOffset))
            {
                var index = LeverArmOffsets.IndexOf(offsetToReplace);
                RemoveOffsetInUse(LeverArmOffsets, offsetToReplace);
                leverArmOffsets.Insert(index, newOffset);
                SetIsInUse(newOffset, index);
            }
        }

        /// <summary>
        /// A null module is ignored. Slip channels are logged only when their point is in use, and
        /// every other channel is set to be logged.
        /// </summary>
        public override void UpdateSlipModuleChannelStatus(IVBoxApiModule slipModule)
        {
            if (slipModule == null)
            {
                return;
            }

            foreach (var c in slipModule.Channels)
            {
                if (IsSlipChannel(c.Name))
                {
                    c.IsLoggingDisabled = !IsSlipChannelInUse(c.Name);
                    c.IsBeingLogged = !c.IsLoggingDisabled;
                }
                else
                {
                    c.IsBeingLogged = true;
                }
            }
        }

        /// <summary>
        /// Runs when the CoG point changes. It rewrites the slip entry whose label is "CoG" and
        /// raises the change for the property. The FL, FR, RL and RR handlers below follow the same
        /// pattern.
        /// </summary>
        private void CentreOfGravitySlipOffsetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateDualAntennaDualAntennaSlipOffset(centreOfGravitySlipOffset, DualAntennaCentreOfGravityAbbreviation, SlipLabels, SlipOffsets);
            RaisePropertyChanged(nameof(CentreOfGravitySlipOffset));
        }

        /// <summary>
        /// Detaches the handler from the previous instance so that the old object stops updating
        /// the slip lists. A point counts as in use when either coordinate differs from the
        /// sentinel. For example, (-6.5e6, -6.5e6) gives a point that is not in use with zero
        /// values, while (-6.5e6, 1.2) gives a point in use that keeps -6.5e6 as its right-left
        /// value. The object is always created and hooked up, so GetAvailableOffset can pick it
        /// later, but only in-use points are appended to the lists.
        /// </summary>
        private void CreateLeverArmOffset(ref ImuLeverArmOffsets leverArmOffset, double rightLeft, double aheadBehind, double aboveBelow, PropertyChangedEventHandler leverArmOffsetPropertyChanged, string abbreviation = "")
        {
            if (leverArmOffset != null)
            {
                leverArmOffset.PropertyChanged -= leverArmOffsetPropertyChanged;
            }

            var isInUse = (rightLeft != NullOffsetValue || aheadBehind != NullOffsetValue);
            if (!isInUse)
            {
                (rightLeft, aheadBehind, aboveBelow) = (0, 0, 0);
            }

            leverArmOffset = new ImuLeverArmOffsets(rightLeft, aheadBehind, aboveBelow, true, true, true)
            {
                Abbreviation = abbreviation,
                IsInUse = isInUse
            };

            leverArmOffset.PropertyChanged += leverArmOffsetPropertyChanged;

            if (leverArmOffset.IsInUse)
            {
                LeverArmOffsets.Add(leverArmOffset);
                AddSlipOffset(leverArmOffset);
            }
        }

        private void FrontLeftSlipOffsetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateDualAntennaDualAntennaSlipOffset(frontLeftSlipOffset, DualAntennaFrontLeftAbbreviation, SlipLabels, SlipOffsets);
            RaisePropertyChanged(nameof(FrontLeftSlipOffset));
        }

        private void FrontRightSlipOffsetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateDualAntennaDualAntennaSlipOffset(frontRightSlipOffset, DualAntennaFrontRightAbbreviation, SlipLabels, SlipOffsets);
            RaisePropertyChanged(nameof(FrontRightSlipOffset));
        }

        private void RearLeftSlipOffsetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateDualAntennaDualAntennaSlipOffset(rearLeftSlipOffset, DualAntennaRearLeftAbbreviation, SlipLabels, SlipOffsets);
            RaisePropertyChanged(nameof(RearLeftSlipOffset));
        }

        private void RearRightSlipOffsetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateDualAntennaDualAntennaSlipOffset(rearRightSlipOffset, DualAntennaRearRightAbbreviation, SlipLabels, SlipOffsets);
            RaisePropertyChanged(nameof(RearRightSlipOffset));
        }

        /// <summary>
        /// Appends the label and the point at the same position, which keeps the two lists in step.
        /// The point's Z is always 0.
        /// </summary>
        private void AddSlipOffset(ImuLeverArmOffsets offset)
        {
            SlipLabels.Add(offset.Abbreviation);
            SlipOffsets.Add(new AdasPoint(offset.XYPosition.X, offset.XYPosition.Y, 0));
        }


        /// <summary>
        /// Matches the first label equal to the abbreviation and removes that index from both
        /// lists. If no label matches, nothing changes.
        /// </summary>
        private void RemoveSlipOffset(ImuLeverArmOffsets offset)
        {
            var found = SlipLabels.FirstOrDefault(sl => string.Equals(sl, offset.Abbreviation));
            if (found != null)
            {
                var index = SlipLabels.IndexOf(found);
                SlipLabels.RemoveAt(index);
                SlipOffsets.RemoveAt(index);
            }
        }

        /// <summary>
        /// Replaces the AdasPoint at every index whose label matches, so the ObservableCollection
        /// raises a replace notification. The existing point is not mutated here.
        /// </summary>
        private void UpdateDualAntennaDualAntennaSlipOffset(ImuLeverArmOffsets leverArmOffset, string abbreviation, System.Collections.Generic.IList<string> dualAntennaLabels, System.Collections.Generic.IList<AdasPoint> dualAntennaSlipOffsets)
        {
            for (var i = 0; i < dualAntennaLabels.Count; i++)
            {
                if (string.Equals(dualAntennaLabels[i], abbreviation))
                {
                    dualAntennaSlipOffsets[i] = new AdasPoint(leverArmOffset.XYPosition.X, leverArmOffset.XYPosition.Y, 0);
                }
            }
        }

        /// <summary>
        /// Returns the first point not in use, checked in the fixed order CoG, FL, FR, RL, RR.
        /// Returns null once all five are in use.
        /// </summary>
        private ImuLeverArmOffsets GetAvailableOffset()
        {
            ImuLeverArmOffsets offset = null;
            if (!CentreOfGravitySlipOffset.IsInUse)
            {
                offset = CentreOfGravitySlipOffset;
            }
            else if (!FrontLeftSlipOffset.IsInUse)
            {
                offset = FrontLeftSlipOffset;
            }
            else if (!FrontRightSlipOffset.IsInUse)
            {
                offset = FrontRightSlipOffset;
            }
            else if (!RearLeftSlipOffset.IsInUse)
            {
                offset = RearLeftSlipOffset;
            }
            else if (!RearRightSlipOffset.IsInUse)
            {
                offset = RearRightSlipOffset;
            }

            return offset;
        }

        #endregion

        #region Can Execute Methods.

        /// <summary>
        /// Requires a free point. When the parameter is an offset, adding is allowed only if the
        /// list is empty or that offset is the last entry. A null parameter or any other type is
        /// allowed whenever a point is free.
        /// </summary>
        private bool CanAddLeverArmOffset(object param)
        {
            bool rVal = false;
            var availableOffset = GetAvailableOffset();
            if (availableOffset != null)
            {
                var offsetInUse = param as ImuLeverArmOffsets;
                if (offsetInUse != null)
                {
                    if (LeverArmOffsets.Count == 0 || LeverArmOffsets[LeverArmOffsets.Count - 1] == offsetInUse)
                    {
                        rVal = true;
                    }
                }
                else
                {
                    rVal = true;
                }
            }

            return rVal;
        }

        /// <summary>
        /// Needs a port, no calibration already running, a concrete calibration type and a
        /// SetCalibrationData delegate.
        /// </summary>
        private bool CanCalibrate(object param)
        {
            return Port != null && CalibrationMode == CalibrationType.None && param is CalibrationType ct && ct != CalibrationType.None && SetCalibrationData != null;
        }

        private bool CanCancelCalibration(object param) => CalibrationMode != CalibrationType.None;

        private bool CanRemoveLeverArmOffset(object param) => param is ImuLeverArmOffsets;

        private bool CanResetCalibrationData(object param)
        {
            return param is CalibrationType ct && ct != CalibrationType.None;
        }

        #endregion

        #region Execute Methods.

        /// <summary>
        /// Appends the next free point. SetIsInUse with its default index of -1 then zeroes the
        /// point's values and appends its slip entry.
        /// </summary>
        private void ExecuteAddLeverArmOffset(object param)
        {
            if (CanAddLeverArmOffset(param))
            {
                LeverArmOffsets.Add(GetAvailableOffset());
                SetIsInUse(LeverArmOffsets[LeverArmOffsets.Count-1]);
            }
        }

        /// <summary>
        /// The checks throw if Port or SetCalibrationData is null. The mode is set, and broadcast,
        /// before the calibration object is created. SetCalibrationData is first called with 0. If
        /// it succeeds, the calibration starts. If it fails, the mode returns to None and the
        /// previous stored value is sent back so the earlier setting is restored.
        /// </summary>
        private async void ExecuteCalibrate(object param)
        {
            if (Port == null)
            {
                throw new ArgumentNullException(nameof(Port));
            }

            if (SetCalibrationData == null)
            {
                throw new ArgumentNullException(nameof(SetCalibrationData));
            }

            if (param is CalibrationType ct && ct != CalibrationType.None)
            {
                // Saves the current stored value for the chosen type. It is passed to the
                // calibration and is also used to restore the setting if starting fails.
                var initialValue = ct == CalibrationType.PitchRollLevel ? PitchRollLevel : TrueHeadingAlignment;
                CalibrationMode = ct;

                switch (CalibrationMode)
                {
                    case CalibrationType.PitchRollLevel:
                        Calibration = new DualAntennaPitchRollLevelCalibration(Port, initialValue, Orientation, 0f, 0.5f, 5f);
                        break;
                    case CalibrationType.TrueHeadingAlignment:
                        Calibration = new DualAntennaTrueHeadingAlignmentCalibration(Port, initialValue, Orientation, 25f, float.MaxValue, 5f);
                        break;
                }

                var success = await SetCalibrationData(CalibrationMode, 0, Calibration);
                if (success)
                {
                    Calibration.CalibrationStart();
                }
                else
                {
                    CalibrationMode = CalibrationType.None;
                    await SetCalibrationData(ct, initialValue, Calibration);
                }
            }
        }

        /// <summary>
        /// Only stops the running calibration. CalibrationMode and Calibration are left unchanged
        /// here.
        /// </summary>
        private void ExecuteCancelCalibration(object param)
        {
            Calibration.CalibrationStop();
        }

        /// <summary>
        /// Marks the point not in use and drops it from LeverArmOffsets. It then removes the slip
        /// entry with the same abbreviation.
        /// </summary>
        private void ExecuteRemoveLeverArmOffset(object param)
        {
            if (CanRemoveLeverArmOffset(param))
            {
                RemoveOffsetInUse(LeverArmOffsets, (ImuLeverArmOffsets)param);
                RaisePropertyChanged("LeverArmOffsets");
                RemoveSlipOffset((ImuLeverArmOffsets)param);
            }
        }

        /// <summary>
        /// Zeroes the stored value for the given type and forwards 0 along with the current
        /// Calibration, which is null when no calibration has been started. Any other type, such as
        /// None, does nothing.
        /// </summary>
        private async void ExecuteResetCalibrationData(object param)
        {
            if (param is CalibrationType ct)
            {
                switch (ct)
                {
                    case CalibrationType.PitchRollLevel:
                        PitchRollLevel = 0;
                        if (SetCalibrationData != null)
                            await SetCalibrationData(CalibrationType.PitchRollLevel, 0, Calibration);
                        break;
                    case CalibrationType.TrueHeadingAlignment:
                        TrueHeadingAlignment = 0;
                        if (SetCalibrationData != null)
                            await SetCalibrationData(CalibrationType.TrueHeadingAlignment, 0, Calibration);
                        break;
                }
            }
        }

        #endregion

        /// <summary>
        /// These five channel names correspond one-to-one with the five points.
        /// </summary>
        private bool IsSlipChannel(string channelName)
        {
            return string.Equals(channelName, "Slip_COG") ||
                   string.Equals(channelName, "Slip_FL") ||
                   string.Equals(channelName, "Slip_FR") ||
                   string.Equals(channelName, "Slip_RL") ||
                   string.Equals(channelName, "Slip_RR");
        }

        /// <summary>
        /// Any name outside the five slip channels throws. UpdateSlipModuleChannelStatus only calls
        /// this after IsSlipChannel has matched the name.
        /// </summary>
        private bool IsSlipChannelInUse(string channelName)
        {
            switch (channelName)
            {
                case "Slip_COG":
                    return CentreOfGravitySlipOffset.IsInUse;
                case "Slip_FL":
                    return FrontLeftSlipOffset.IsInUse;
                case "Slip_FR":
                    return FrontRightSlipOffset.IsInUse;
                case "Slip_RL":
                    return RearLeftSlipOffset.IsInUse;
                case "Slip_RR":
                    return RearRightSlipOffset.IsInUse;
                default:
                    throw new ArgumentException("IsSlipChannelInUse : Unhandled channel : " + channelName, nameof(channelName));
            }
        }

        private void RemoveOffsetInUse(System.Collections.Generic.IList<ImuLeverArmOffsets> offsetsInUse, ImuLeverArmOffsets offset)
        {
            offset.IsInUse = false;
            offsetsInUse.Remove(offset);
        }

        /// <summary>
        /// Marks the point in use and zeroes its ahead-behind and right-left values. An index of -1
        /// appends a new slip entry. Any other index overwrites the label and mutates the existing
        /// AdasPoint's X and Y in place. Mutating the point does not raise a collection change.
        /// </summary>
        private void SetIsInUse(ImuLeverArmOffsets offset, int index = -1)
        {
            offset.IsInUse = true;
            offset.AheadBehindValue = 0;
            offset.RightLeftValue = 0;
            RaisePropertyChanged(nameof(LeverArmOffsets));

            if (index == -1)
                AddSlipOffset(offset);
            else
            {
                SlipLabels[index] = offset.Abbreviation;
                SlipOffsets[index].X = offset.XYPosition.X;
                SlipOffsets[index].Y = offset.XYPosition.Y;
            }
        }
    }
}
