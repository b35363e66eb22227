/*
 * Builds the IMU integration (Kalman filter) settings object from the eeprom image in _model and
 * keeps the two in sync. It also manages the local datum, a start point in TrackPt1 plus a heading
 * reference point in TrackPt2, both held in the robot configuration. The KalmanFilter getter
 * creates the object on first read and attaches handlers that copy edits back into eeprom fields.
 * When an update is requested, those handlers send an ordered batch of (offset, bytes) writes to
 * the unit on a background task. The datum properties map the PointNotSet marker to null, derive
 * the heading from the two track points, and back lazily created commands whose Can* methods gate
 * survey, clear, load and save.
 */
using Melmevo.Utilities;
using System;
using System.Windows.Input;
using System.Windows;
using Melmevo.Core;
using Melmevo.VBox.Setup.Core;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Libraries.Adas;
using System.ComponentModel.Composition;
using Melmevo.Utilities.Win;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.FileRoutines.Win;
using Melmevo.VBox.Setup.DataTypes;
using static Melmevo.VBox.Setup.DataTypes.ByteSwapped;
using Melmevo.Comms.Serial;
using Melmevo.Core.Win;
using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.CanPackage;
using System.Threading.Tasks;
using Melmevo.VBox.Setup.Win;
using Melmevo.Core.MelmevoCommand;
using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;
using Melmevo.VBox.Setup.Win.UserControls;
using Melmevo.Geodetics;
using Melmevo.DataSource.Win;
using Melmevo.FileRoutines.MelmevoDataFile;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.FileRoutines;
using Melmevo.Setup.Win;
using Melmevo.Setup.Win.UserControls;
using Melmevo.Setup.Eeprom;
using Melmevo.Setup.ModulesContract;
using Melmevo.Setup.ModulesBase;

namespace Melmevo.VBox.Setup
{
    public partial class ViewModel : VBoxModule
    {
        /// <summary>
        /// Collects the default signal definitions for every IMU CAN output channel marked in use,
        /// keyed by the channel's DefaultIdentifier. Only the four identifiers in the switch add
        /// signals; any other identifier adds nothing. The result is empty when ImuCanOutput is
        /// null or no channel is in use. If two in-use channels share an identifier, that message's
        /// signals are added twice.
        /// </summary>
        private Collection<CanFullSignal> GetImuCan()
        {
            Collection<CanFullSignal> signals = new Collection<CanFullSignal>();
            if (ImuCanOutput != null)
            {
                foreach (StandardCanOutputChannel item in ImuCanOutput?.Where(i => i.IsInUse))
                {
                    // The switch picks the matching default list and appends its signals in list
                    // order, so the result follows the order of the in-use channels.
                    switch (item.DefaultIdentifier)
                    {
                        case MelmevoCanMessages.Message0x600:
                            DefaultImuCanOutput.Default0x600.ForEach(s =>
                            {
                                signals.Add(s);
                            });
                            break;
                        case MelmevoCanMessages.Message0x601:
                            DefaultImuCanOutput.Default0x601.ForEach(s =>
                            {
                                signals.Add(s);
                            });
                            break;
                        case MelmevoCanMessages.Message0x602:
                            DefaultImuCanOutput.Default0x602.ForEach(s =>
                            {
                                signals.Add(s);
                            });
                            break;
                        case MelmevoCanMessages.Message0x603:
                            DefaultImuCanOutput.Default0x603.ForEach(s =>
                            {
                                signals.Add(s);
                            });
                            break;
                    }
                }
            }

            return signals;
        }

        /// <summary>
        /// Gets the KalmanFilter Available.
        /// </summary>
        /// <value>
        /// The Kalman filter Available.
        /// </value>
        public KalmanFilter KalmanFilter
        {
            // Lazy initialisation: the first read builds the filter from eeprom values and
            // attaches the handlers below, and later reads return the cached instance. An instance
            // assigned through the setter is stored as it is, without these handlers.
            get
            {
                if (kalmanFilter == null)
                {
                    // For the SL_NewHaven4 sub-type, the Use bit is forced on in StatusBits before
                    // the filter is built. The whole ImuIntegrationSettings structure is then
                    // written back, so the unit and the cached image agree. With StatusBits 0, the
                    // OR leaves exactly the Use bit set.
                    if (SubType == VBoxManager.SL_NewHaven4 && (_model.eeprom.ImuIntegrationSettings.StatusBits & (int)ImuIntegration_Bits.Use) != (int)ImuIntegration_Bits.Use)
                    {
                        _model.eeprom.ImuIntegrationSettings.StatusBits |= (int)ImuIntegration_Bits.Use;

                        // UpdateEeprom takes (address, bytes) pairs. The address is the field's
                        // offset within the eeprom structure, found by name, and the bytes are the
                        // serialised structure.
                        UpdateEeprom(new List<(int address, List<byte> bytes)> {
                            (Model.offsetof(nameof(Model.eeprom.ImuIntegrationSettings)),
                            StructureFunctions.StructureToByteArray(_model.eeprom.ImuIntegrationSettings).ToList()) });
                    }

                    // The filter counts as enabled for any Enabled status other than Disable. It
                    // is seeded with the antenna-to-IMU offsets, and KalmanFilterStatusChanged is
                    // passed in as its status callback.
                    kalmanFilter = new KalmanFilter(this, false, _model.eeprom.ImuIntegrationSettings.Enabled != EepromStatus.Disable,
                                                        _model.eeprom.ImuIntegrationSettings.Ant2Imu.X,
                                                        _model.eeprom.ImuIntegrationSettings.Ant2Imu.Y,
                                                        _model.eeprom.ImuIntegrationSettings.Ant2Imu.Z, KalmanFilterStatusChanged);
                    // Roof mount counts as in use for any RoofMount status other than Disable. The
                    // availability lambda is evaluated whenever the filter asks, so it reflects
                    // RoofMountImu04Available at that moment rather than at construction.
                    kalmanFilter.RoofMountOptions = new ImuRoofMount(kalmanFilter, _model.eeprom.ImuIntegrationSettings.RoofMount != EepromStatus.Disable, _model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Y,
                                                                    _model.eeprom.ImuIntegrationSettings.Imu2Selpnt.X, _model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Z, true,
                                                                    () => { return RoofMountImu04Available; }, true, 0);
                    // Disabling static initialisation is offered only when the firmware version is
                    // at or above the supporting version.
                    if (Version.CompareTo(FirmwareSupport.DisableStaticInitialisation) >= 0)
                    {
                        kalmanFilter.AddSupportForDisableStaticInitialisation(GetDisableStaticInitialisation, SetDisableStaticInitialisation);
                    }
                    // The external UWB-to-IMU option is added only for eeprom layouts new enough
                    // to hold the Uwb2Imu offset.
                    if (_model.eeprom.EepromLayout >= VBox4.ExternalVipsUwb2ImuEepromLayout)
                    {
                        kalmanFilter.AddSupportForVipsExternalImu(VBox4.ExternalVipsUwb2Imu, VBox4.InternalVipsUwb2Imu, _model.eeprom.ImuIntegrationSettings.Uwb2Imu);
                    }

                    // The summary is refreshed after all optional features are attached, so it
                    // includes them.
                    kalmanFilter.UpdateSummary();

                    CreateOldKalmanFilterSettings();

                    // This handler first copies the filter's Enabled state and antenna offsets
                    // back into the eeprom image through ref parameters. It does so on every
                    // property change, whatever the property name, and only then reacts to the
                    // specific property.
                    kalmanFilter.PropertyChanged += (s, e) =>
                    {
                        kalmanFilter.PropertyHasChanged(ref _model.eeprom.ImuIntegrationSettings.Enabled,
                                                        ref _model.eeprom.ImuIntegrationSettings.Ant2Imu.X,
                                                        ref _model.eeprom.ImuIntegrationSettings.Ant2Imu.Y,
                                                        ref _model.eeprom.ImuIntegrationSettings.Ant2Imu.Z, e.PropertyName);
                        // A change to IMU use decides whether the CAN output for default message 3
                        // is shown. When it is not shown, it is also disabled before the output
                        // list is updated.
                        if (string.Equals(e.PropertyName, nameof(KalmanFilter.IsImuInUse)))
                        {
                            if (!ShowCanTxId313)
                                DisableCanId((uint)CanDefaultValues.DefaultOutputMessageNumber_3, false, DataSource.ByteOrder.Intel);

                            VBoxCan.ShowHideOutput(new List<uint>() { (uint)CanDefaultValues.DefaultOutputMessageNumber_3 }, ShowCanTxId313);

                            ShowHideCanId0x323();

                            // Wheel speed use follows IMU use, but only on units that support
                            // wheel speed input.
                            if (IsWheelSpeedInputSupported)
                                SetUseWheelSpeed(wheelSpeedInputs, kalmanFilter.IsImuInUse);

                            // Robot-mode settings are rechecked because they may depend on the IMU
                            // being in use.
                            AreRobotModeSettingsStillOk(RobotSettingToCheck.ImuInUse);
                        }
                        else if (string.Equals(e.PropertyName, nameof(KalmanFilter.UpdateVboxRequired)) && !kalmanFilter.LoadingRcfData)
                        {
                            // IsBusy stays set until the background task's finally block clears
                            // it, including when the update throws.
                            IsBusy = true;
                            // Captured before the write so the task can compare afterwards: if the
                            // filter was initialised before and is not initialised after, the user
                            // is told it was reset. It is only true when automatic updates are
                            // allowed and settings are not loading.
                            var isKalmanFilterInitialised = !PreventAutoUpdateOfSettingsToUnit && !IsLoadingSettings && IsImuKalmanFilterInitialised();
                            // The batch is sent in the order built here: Enabled as float bytes,
                            // then CanId323 if added, then GnssSettings if changed, and last the
                            // whole ImuIntegrationSettings structure.
                            List<(int, List<byte>)> update = new List<(int, List<byte>)>();
                            update.Add((Model.offsetof(nameof(Model.eeprom.ImuIntegrationSettings.Enabled)),
                                            GetFloatAsBytes((float)_model.eeprom.ImuIntegrationSettings.Enabled)));

                            // Turning the IMU off also turns roof mount off and zeroes the
                            // IMU-to-point lever arm. It then resets every module recorded under
                            // the KalmanFilter record id.
                            if (!kalmanFilter.IsImuInUse)
                            {
                                kalmanFilter.RoofMountOptions.IsInUse = false;
                                _model.eeprom.ImuIntegrationSettings.RoofMount = EepromStatus.Disable;
                                _model.eeprom.ImuIntegrationSettings.Imu2Selpnt.X = 0;
                                _model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Y = 0;
                                _model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Z = 0;
                                kalmanFilter.UpdateSummary();
                                foreach (IVBoxApiModule item in ((IVBoxApi)this).Modules.Where(m => m.VbbId == RecordId.KalmanFilter))
                                {
                                    item.Reset.Execute(false);
                                }
                            }
                            else if (!PreventAutoUpdateOfSettingsToUnit && !IsLoadingSettings)
                            {
                                // The user is asked at most once. The answer is cached in the
                                // nullable flag, and later IMU enables reuse it without asking
                                // again.
                                if (!AutoEnableKalmanFilterAttitudeTxIdentifiers.HasValue)
                                {
                                    AutoEnableKalmanFilterAttitudeTxIdentifiers = ShowMessageBoxAlwaysOnTop(string.Concat(string.Format(Properties.BaseModulesResources.EnableModuleChannelsForCanOutput, RecordId.KalmanFilter.GetDescription()),
                                                        Environment.NewLine,
                                                        Environment.NewLine,
                                                        Properties.BaseModulesResources.EnableCanDataWarning), Properties.BaseModulesResources.Information, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
                                }
                                if (AutoEnableKalmanFilterAttitudeTxIdentifiers.Value)
                                {
                                    // Only channels for default message 3 whose in-use switch is
                                    // enabled are turned on. The CanId323 block is added to the
                                    // batch whenever the answer was Yes, even if no channel
                                    // changed.
                                    foreach (StandardCanOutputChannel outputChannel in VBoxCan.Output.Where(i => i.DefaultIdentifier == (uint)CanDefaultValues.DefaultOutputMessageNumber_3))
                                    {
                                        if (outputChannel.IsInUseEnabled)
                                        {
                                            outputChannel.IsInUse = true;
                                        }
                                    }

                                    update.Add((Model.offsetof(nameof(Model.eeprom.CanId323)), StructureFunctions.StructureToByteArray(_model.eeprom.CanId323).ToList()));
                                }
                            }

                            // Any update request forces GNSS optimisation to Aerospace, whether
                            // the IMU was switched on or off. GnssSettings is added to the batch
                            // only when the value actually changed.
                            if (Gps.Optimisation != GpsOptimisation.Aerospace)
                            {
                                Gps.Optimisation = GpsOptimisation.Aerospace;
                                update.Add((Model.offsetof(nameof(Model.eeprom.GnssSettings)), StructureFunctions.StructureToByteArray(_model.eeprom.GnssSettings).ToList()));
                            }

                            update.Add((Model.offsetof(nameof(_model.eeprom.ImuIntegrationSettings)), StructureFunctions.StructureToByteArray(_model.eeprom.ImuIntegrationSettings).ToList()));

                            // The eeprom write runs off the UI thread. Any exception is shown to
                            // the user as an error message instead of propagating.
                            Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    UpdateEepromAndRefreshCanModules(update);
                                    Gps.CheckForChanges();
                                    // The reset notice needs all three conditions: initialised
                                    // before the write, the IMU still in use, and no longer
                                    // initialised after the write.
                                    if (isKalmanFilterInitialised && KalmanFilter.IsImuInUse && !IsImuKalmanFilterInitialised())
                                    {
                                        InformUserKalmanFilterHasBeenReset();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ShowMessageBoxAlwaysOnTop(ex.Message, Properties.BaseModulesResources.Warning, MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                                finally
                                {
                                    IsBusy = false;
                                }
                            });
                        }
                        else if (string.Equals(e.PropertyName, nameof(KalmanFilter.ImuLeverArmCorrection)))
                        {
                            // Changes to the lever arm correction warn about losing calibration
                            // and update the IMU-to-wheel offset. Both steps are skipped while
                            // settings are being loaded.
                            if (!IsLoadingSettings)
                            {
                                ShowCalibrationLossWarning(e.PropertyName);

                                if (IsWheelSpeedInputSupported)
                                {
                                    UpdateLeverArmImuToWheelOffset();
                                }
                            }
                        }
                        else if (string.Equals(e.PropertyName, nameof(KalmanFilter.UwbToImuOffset)))
                        {
                            if (!IsLoadingSettings)
                            {
                                // The UWB-to-IMU offset is stored as signed components:
                                // ahead/behind into X, right/left into Y and above/below into Z.
                                // Like the lever arm, it is ignored during loading.
                                _model.eeprom.ImuIntegrationSettings.Uwb2Imu.X = kalmanFilter.UwbToImuOffset.SignedAheadBehindValue;
                                _model.eeprom.ImuIntegrationSettings.Uwb2Imu.Y = kalmanFilter.UwbToImuOffset.SignedRightLeftValue;
                                _model.eeprom.ImuIntegrationSettings.Uwb2Imu.Z = kalmanFilter.UwbToImuOffset.SignedAboveBelowValue;
                                RaisePropertyChanged(nameof(VipsExternalImuEnabled));
                            }
                        }
                    };

                    // Roof mount changes refresh the summary and warn about calibration loss. The
                    // low-dynamics mode also rechecks the robot settings that depend on brow-mount
                    // IMU04.
                    kalmanFilter.RoofMountOptions.PropertyChanged += (s, e) =>
                    {
                        switch (e.PropertyName)
                        {
                            case nameof(kalmanFilter.RoofMountOptions.IsInUse):
                                {
                                    kalmanFilter.UpdateSummary();
                                    ShowCalibrationLossWarning(e.PropertyName);
                                }
                                break;
                            case nameof(kalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode):
                                {
                                    kalmanFilter.UpdateSummary();
                                    AreRobotModeSettingsStillOk(RobotSettingToCheck.BrowMountImu04);
                                    ShowCalibrationLossWarning(e.PropertyName);
                                }
                                break;
                        }
                    };

                    // The eeprom image is written and the warning shown only when at least one
                    // component differs from the stored value, so repeated notifications with the
                    // same offset stay silent. Components map ahead/behind to X, right/left to Y
                    // and above/below to Z.
                    kalmanFilter.RoofMountOptions.LeverArmOffset.PropertyChanged += (s, e) =>
                    {
                        if ((double)_model.eeprom.ImuIntegrationSettings.Imu2Selpnt.X != kalmanFilter.RoofMountOptions.LeverArmOffset.SignedAheadBehindValue ||
                              (double)_model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Y != kalmanFilter.RoofMountOptions.LeverArmOffset.SignedRightLeftValue ||
                              (double)_model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Z != kalmanFilter.RoofMountOptions.LeverArmOffset.SignedAboveBelowValue)
                        {
                            _model.eeprom.ImuIntegrationSettings.Imu2Selpnt.X = kalmanFilter.RoofMountOptions.LeverArmOffset.SignedAheadBehindValue;
                            _model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Y = kalmanFilter.RoofMountOptions.LeverArmOffset.SignedRightLeftValue;
                            _model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Z = kalmanFilter.RoofMountOptions.LeverArmOffset.SignedAboveBelowValue;
                            ShowCalibrationLossWarning(nameof(kalmanFilter.RoofMountOptions.LeverArmOffset));
                        }
                    };
                }
                return kalmanFilter;
            }
            set
            {
                kalmanFilter = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Updates the model track heading.
        /// </summary>
        private void UpdateModelTrackHeading()
        {
            // Writes the heading from TrackPt2 to TrackPt1 to the console as a diagnostic only; it
            // does not change the stored heading.
            if (PointSet(_model.eeprom.RobotConfig.TrackPt1) && PointSet(_model.eeprom.RobotConfig.TrackPt2))
            {
                Console.WriteLine(string.Format("Inverted heading : {0}", Convert.ToSingle(StaticTargetSurvey.GetReferenceHeading(
                    _model.eeprom.RobotConfig.TrackPt2.ToGeodetic(), _model.eeprom.RobotConfig.TrackPt1.ToGeodetic(), 180))));
            }

            // The stored heading runs from TrackPt1 to TrackPt2 for StartToFinish surveys and the
            // other way for any other survey type. If either point is unset, it falls back to the
            // fixed 270.
            if (PointSet(_model.eeprom.RobotConfig.TrackPt1) && PointSet(_model.eeprom.RobotConfig.TrackPt2))
            {
                _model.eeprom.RobotConfig.TrackHeading = (SurveyType == LocalDatumSurveyType.StartToFinish) ?
                    Convert.ToSingle(StaticTargetSurvey.GetReferenceHeading(_model.eeprom.RobotConfig.TrackPt1.ToGeodetic(), _model.eeprom.RobotConfig.TrackPt2.ToGeodetic(), 180)) :
                    Convert.ToSingle(StaticTargetSurvey.GetReferenceHeading(_model.eeprom.RobotConfig.TrackPt2.ToGeodetic(), _model.eeprom.RobotConfig.TrackPt1.ToGeodetic(), 180));
            }
            else
            {
                _model.eeprom.RobotConfig.TrackHeading = 270f;
            }
        }

        /// <summary>
        /// Gets or sets the local datum latitude radians.
        /// </summary>
        /// <value>
        /// The local datum latitude radians.
        /// </value>
        public double? LocalDatumLatitudeRadians
        {
            get
            {
                // A component equal to PointNotSet's component is reported as null, so callers see
                // "not set" rather than the marker value.
                if ((double)_model.eeprom.RobotConfig.TrackPt1.LatRad != GEODETICpoint_t.PointNotSet.LatRad)
                {
                    return (double)_model.eeprom.RobotConfig.TrackPt1.LatRad;
                }

                return null;
            }
            set
            {
                // Null is stored as the PointNotSet marker, so the getter returns null again.
                if (value != null)
                {
                    _model.eeprom.RobotConfig.TrackPt1.LatRad = value.Value;
                }
                else
                {
                    _model.eeprom.RobotConfig.TrackPt1.LatRad = GEODETICpoint_t.PointNotSet.LatRad;
                }

                // While ExecuteClearLocalDatum runs, notifications are suppressed so it can raise
                // them once after all three components are written.
                if (!isClearingLocalDatum)
                {
                    RaisePropertyChanged(nameof(LocalDatumLatitudeRadians));
                    RaisePropertyChanged(nameof(LocalDatum));
                    RaisePropertyChanged(nameof(LocalDatumHeading));
                    // Requerying lets commands such as ClearLocalDatum and SaveLocalDatum
                    // re-evaluate whether they can run.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>
        /// Gets or sets the local datum longitude radians.
        /// </summary>
        /// <value>
        /// The local datum longitude radians.
        /// </value>
        public double? LocalDatumLongitudeRadians
        {
            get
            {
                // Same marker-to-null mapping as the latitude, for the longitude.
                if ((double)_model.eeprom.RobotConfig.TrackPt1.LngRad != GEODETICpoint_t.PointNotSet.LngRad)
                {
                    return (double)_model.eeprom.RobotConfig.TrackPt1.LngRad;
                }

                return null;
            }
            set
            {
                // Null is stored as the marker, and notifications are skipped while clearing, just
                // as for the latitude.
                if (value != null)
                {
                    _model.eeprom.RobotConfig.TrackPt1.LngRad = value.Value;
                }
                else
                {
                    _model.eeprom.RobotConfig.TrackPt1.LngRad = GEODETICpoint_t.PointNotSet.LngRad;
                }

                if (!isClearingLocalDatum)
                {
                    RaisePropertyChanged(nameof(LocalDatumLongitudeRadians));
                    RaisePropertyChanged(nameof(LocalDatum));
                    RaisePropertyChanged(nameof(LocalDatumHeading));
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>
        /// Gets or sets the local datum altitude.
        /// </summary>
        /// <value>
        /// The local datum altitude.
        /// </value>
        public double? LocalDatumAltitude
        {
            get
            {
                // Same marker-to-null mapping, applied to the altitude.
                if ((double)_model.eeprom.RobotConfig.TrackPt1.Alt != GEODETICpoint_t.PointNotSet.Alt)
                {
                    return (double)_model.eeprom.RobotConfig.TrackPt1.Alt;
                }
                return null;
            }
            set
            {
                // Null writes the marker altitude; notifications follow the same clearing rule as
                // latitude and longitude.
                if (value != null)
                {
                    _model.eeprom.RobotConfig.TrackPt1.Alt = value.Value;
                }
                else
                {
                    _model.eeprom.RobotConfig.TrackPt1.Alt = GEODETICpoint_t.PointNotSet.Alt;
                }

                if (!isClearingLocalDatum)
                {
                    RaisePropertyChanged(nameof(LocalDatumAltitude));
                    RaisePropertyChanged(nameof(LocalDatum));
                    RaisePropertyChanged(nameof(LocalDatumHeading));
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public double LocalDatumHeading
        {
            get
            {
                // Reports 0 when either track point is unset. Otherwise the direction depends on
                // the survey type, the same way as in UpdateModelTrackHeading.
                if (PointSet(_model.eeprom.RobotConfig.TrackPt1) && PointSet(_model.eeprom.RobotConfig.TrackPt2))
                {
                    if (SurveyType == LocalDatumSurveyType.StartToFinish)
                    {
                        return StaticTargetSurvey.GetReferenceHeading(_model.eeprom.RobotConfig.TrackPt1.ToGeodetic(), _model.eeprom.RobotConfig.TrackPt2.ToGeodetic(), 180);
                    }
                    else
                    {
                        return StaticTargetSurvey.GetReferenceHeading(_model.eeprom.RobotConfig.TrackPt2.ToGeodetic(), _model.eeprom.RobotConfig.TrackPt1.ToGeodetic(), 180);
                    }
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                // Setting a heading keeps TrackPt1 and moves TrackPt2. For StartToFinish, the
                // value is first reduced by 180 and wrapped when negative: 90 becomes -90 and then
                // 270. Values of 180 or more are only reduced, so 200 becomes 20.
                if (PointSet(_model.eeprom.RobotConfig.TrackPt1))
                {
                    if (SurveyType == LocalDatumSurveyType.StartToFinish)
                    {
                        value -= 180;
                        if (value < 0)
                        {
                            value += 360;
                        }
                    }

                    // The reference point is placed by travelling from TrackPt1 at (value - 180)
                    // degrees. For the StartToFinish example, 270 becomes a travel direction of 90
                    // degrees.
                    var pt2 = GetLocalDatumHeadingReferenceFromAngle(_model.eeprom.RobotConfig.TrackPt1.ToGeodetic(), value);

                    _model.eeprom.RobotConfig.TrackPt2.LatRad = pt2.Latitude;
                    _model.eeprom.RobotConfig.TrackPt2.LngRad = pt2.Longitude;
                    _model.eeprom.RobotConfig.TrackPt2.Alt = pt2.Altitude;
                }
                else
                {
                    // Without a start point no reference can be placed, so TrackPt2 is reset to
                    // the marker.
                    _model.eeprom.RobotConfig.TrackPt2.LatRad = GEODETICpoint_t.PointNotSet.LatRad;
                    _model.eeprom.RobotConfig.TrackPt2.LngRad = GEODETICpoint_t.PointNotSet.LngRad;
                    _model.eeprom.RobotConfig.TrackPt2.Alt = GEODETICpoint_t.PointNotSet.Alt;
                }

                RaisePropertyChanged(nameof(LocalDatumHeading));
                CommandManager.InvalidateRequerySuggested();

                // The stored TrackHeading is recomputed from the new points, so it matches what
                // the getter now reports.
                UpdateModelTrackHeading();
            }
        }

        internal static Geodetic GetLocalDatumHeadingReferenceFromAngle(Geodetic origin, double angleDegrees)
        {
            // Converts angleDegrees - 180 to radians and travels a fixed distance of 20 from the
            // origin. For example, angleDegrees 270 gives a direction of 90 degrees, which is π/2
            // radians.
            return origin.SurfaceTravel((angleDegrees - 180).ToRadians(), 20, /* default datum*/ null);
        }

        private bool PointSet(GEODETICpoint_t pt)
        {
            // A point counts as set unless it compares equal to PointNotSet.
            return pt != GEODETICpoint_t.PointNotSet;
        }

        /// <summary>
        /// Gets the local datum value.
        /// </summary>
        /// <value>
        /// The local datum value.
        /// </value>
        public Geodetic? LocalDatum
        {
            get
            {
                // A datum exists only when latitude, longitude and altitude are all set; if any
                // one is missing, the result is null.
                if (LocalDatumLatitudeRadians.HasValue)
                {
                    if (LocalDatumLongitudeRadians.HasValue)
                    {
                        if (LocalDatumAltitude.HasValue)
                        {
                            return new Geodetic(LocalDatumLatitudeRadians.Value, LocalDatumLongitudeRadians.Value, LocalDatumAltitude.Value);
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the local datum survey.
        /// </summary>
        /// <value>
        /// The local datum survey.
        /// </value>
        public LocalDatumSurvey LocalDatumSurveyData { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is surveying local datum.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is surveying local datum; otherwise, <c>false</c>.
        /// </value>
        public bool IsSurveyingLocalDatum { get; private set; }

        /// <summary>
        /// Gets the local datum survey.
        /// </summary>
        /// <value>
        /// The local datum survey.
        /// </value>
        public ICommand LocalDatumSurvey
        {
            // Each command is created on first access and cached, so bindings always get the same
            // instance.
            get { return localDatumSurvey ?? (localDatumSurvey = new MelmevoCommand(ExecuteLocalDatumSurvey, CanExecuteLocalDatumSurvey)); }
        }

        /// <summary>
        /// Gets the clear local datum.
        /// </summary>
        /// <value>
        /// The clear local datum.
        /// </value>
        public ICommand ClearLocalDatum
        {
            get { return clearLocalDatum ?? (clearLocalDatum = new MelmevoCommand(ExecuteClearLocalDatum, CanClearLocalDatum)); }
        }

        /// <summary>
        /// Gets the load local datum.
        /// </summary>
        /// <value>
        /// The load local datum.
        /// </value>
        public ICommand LoadLocalDatum
        {
            get { return loadLocalDatum ?? (loadLocalDatum = new MelmevoCommand(ExecuteLoadLocalDatum, CanLoadLocalDatum)); }
        }

        /// <summary>
        /// Gets the save local datum.
        /// </summary>
        /// <value>
        /// The save local datum.
        /// </value>
        public ICommand SaveLocalDatum
        {
            get { return saveLocalDatum ?? (saveLocalDatum = new MelmevoCommand(ExecuteSaveLocalDatum, CanSaveLocalDatum)); }
        }

        private bool CanClearLocalDatum(object param)
        {
            // Clearing is allowed when no survey is running and at least one datum component is
            // set or the heading is non-zero.
            return !IsSurveyingLocalDatum &&
                (LocalDatumLatitudeRadians != null || LocalDatumLongitudeRadians != null || LocalDatumAltitude != null || LocalDatumHeading != 0);
        }

        private bool CanExecuteLocalDatumSurvey(object param)
        {
            // The command parameter selects the survey. For "localcoordinates", only the busy
            // checks apply. For "robot", the robot must be in ABD pedestrian active collision mode
            // with a Dual vehicle and a collision point not at the origin. Any other parameter,
            // including null, disables it.
            switch (param as string)
            {
                case "robot":
                    if (Robot.Mode == RobotMode.ABD && Robot.SubMode == RobotSubMode.PedestrianActiveCollision && Robot.VehicleType == RobotVehicleType.Dual)
                    {
                        if (((IRobotSetup)this).AbdPedestrianCollisionPoint.X != 0 || ((IRobotSetup)this).AbdPedestrianCollisionPoint.Y != 0)
                        {
                            return CanSurvey();
                        }
                    }
                    return false;
                case "localcoordinates":
                    return CanSurvey();
            }
            return false;

            bool CanSurvey()
            {
                // Surveying is blocked while another survey, a CAN bus scan or a module
                // information update is running.
                return !IsSurveyingLocalDatum && !IsScanningCanBus && !IsUpdatingModuleInformation;
            }
        }

        private bool CanLoadLocalDatum(object param)
        {
            return true;
        }

        private bool CanSaveLocalDatum(object param)
        {
            // Saving needs at least a start point; the heading reference is not required.
            return this.PointSet(_model.eeprom.RobotConfig.TrackPt1);
        }

        private void CheckForLocalDatum()
        {
            // Runs only when a full datum exists. The user is warned with text chosen by robot
            // mode, and answering Yes clears the datum.
            if (LocalDatum != null)
            {
                string LocalDatumWarning()
                {
                    // The default warning is replaced by a mode-specific text for VDOC, and for
                    // ABD pedestrian active collision.
                    var localDatumWarning = Melmevo.VBox.Setup.Properties.VBox4Resources.LocalDatumWarning;

                    if (this is IRobotSetup robot)
                    {
                        if (robot.Mode == RobotMode.VDOC)
                        {
                            localDatumWarning = Melmevo.VBox.Setup.Properties.VBox4Resources.LocalDatumElririxWarning;
                        }
                        else if (robot.Mode == RobotMode.ABD && robot.SubMode == RobotSubMode.PedestrianActiveCollision)
                        {
                            localDatumWarning = Melmevo.VBox.Setup.Properties.VBox4Resources.LocalDatumAbdWarning;
                        }
                    }

                    return localDatumWarning;
                }

                if (ShowMessageBoxAlwaysOnTop(LocalDatumWarning(), Properties.BaseModulesResources.Warning, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    // In those two robot modes the robot setup is disabled before the datum is
                    // cleared.
                    if (this is IRobotSetup iRobotSetup)
                    {
                        if (iRobotSetup.Mode == RobotMode.VDOC || (iRobotSetup.Mode == RobotMode.ABD && iRobotSetup.SubMode == RobotSubMode.PedestrianActiveCollision))
                        {
                            iRobotSetup.Disable.Execute(null);
                        }
                    }
                    ClearLocalDatum.Execute(null);
                }
            }
        }

        /// <summary>
        /// Writes the marker values through the properties, which the getters then report as null.
        /// The flag suppresses each setter's own notifications so they are raised once after all
        /// three are written. TrackPt2 is left as it is, but UpdateModelTrackHeading and the
        /// heading getter treat the pair as unset once TrackPt1 no longer counts as set.
        /// </summary>
        private void ExecuteClearLocalDatum(object param)
        {
            this.isClearingLocalDatum = true;
            LocalDatumLatitudeRadians = GEODETICpoint_t.PointNotSet.LatRad;
            LocalDatumLongitudeRadians = GEODETICpoint_t.PointNotSet.LngRad;
            LocalDatumAltitude = GEODETICpoint_t.PointNotSet.Alt;
            this.isClearingLocalDatum = false;
            RaisePropertyChanged(nameof(LocalDatum));
            RaisePropertyChanged(nameof(LocalDatumLatitudeRadians));
            RaisePropertyChanged(nameof(LocalDatumLongitudeRadians));
            RaisePropertyChanged(nameof(LocalDatumAltitude));
            RaisePropertyChanged(nameof(LocalDatumHeading));

            UpdateModelTrackHeading();
        }
    }
}
