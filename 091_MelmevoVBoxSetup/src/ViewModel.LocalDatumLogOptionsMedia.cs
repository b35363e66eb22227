/*
 * Backs three areas of the unit setup screen, with state kept in _model.eeprom. The local datum
 * code loads or saves a reference heading as two track points. It also runs a survey session,
 * which reports back through OnDatumSet and is stopped through CancelSurveyMode. LogOptions is
 * built once from the logger, telemetry and GNSS settings, and its change events flow back through
 * UpdateLogOptions and LogOptionAdvancedLogOptions_PropertyChanged to rewrite those settings; both
 * handlers do nothing while IsLoadingSettings is set. The media commands are assigned in
 * IMediaApi.Create, share IsBusy, SelectedMedia and MediaDetected, and move to the root directory
 * before changing into or creating a named directory.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;

namespace Melmevo.VBox.Setup
{
    #region Imports
    using Melmevo.Comms.Serial;
    using Melmevo.Comms.Serial.ComPort.ApiProtocol;
    using Melmevo.Comms.Serial.ComPort.ApiProtocol.CanApi;
    using Melmevo.Core;
    using Melmevo.Core.Win;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Melmevo.FileRoutines.MelmevoDataFile;
    using Melmevo.FileRoutines.Win;
    using Melmevo.Geodetics;
    using Geodetic = Melmevo.Geodetics.Geodetic;
    using Melmevo.Libraries.CanPackage;
    using Melmevo.Setup.Eeprom;
    using static Melmevo.VBox.Setup.DataTypes.ByteSwapped;
    using Melmevo.VBox.Setup.Properties;
    using Melmevo.Utilities;
    using Melmevo.Utilities.Win;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Text.RegularExpressions;
    using System.Windows.Input;
    using Melmevo.WPF.Utilities;
    using Melmevo.Windows.Forms;
    using Melmevo.Comms.Serial.ComPort.ApiProtocol.MediaApi;
    using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;

    #endregion Imports

    public partial class ViewModel : VBoxModule, IAdasV2, IAdas, IBluetooth, ICanBusUsage, ICanPassThrough, ICanPorts, ICurrentUniversalLeapSeconds, IDebugMode, IDualAntenna, IElevationMask, IEthernet, IGetRevisions, IGpsEngineAlwaysRunning, IImu, IKalmanFilter, IMediaApi, IDataErrorInfo, IOutputConfigure, ISupportsPitchRollCalibration, IRealTimeClock, IRobotBlend, IRobotSetup, ISupportsRestoreLastConfiguration, ISupportsInternalA2DCalibration, IVBoxApi, INotifyPropertyChanged, IVehicleDataBase, ISupportsReadOnlyModules, ISupportsReloadEepromV2, IChannelInfo_tWheelSpeedInput, IWheelSpeedInput
    {
        #region Localise

        /// <summary>
        /// The load is asynchronous, so everything below runs later inside the callback. When no
        /// file comes back (args.TheFile is null or missing), the callback does nothing and shows
        /// no message.
        /// </summary>
        private void ExecuteLoadLocalDatum(object param)
        {
            //If the ability to alter the selected lane and session is required then use the full load command 
            if (CanLoadLocalDatum(param))
            {
                //this is how to use FileRoutines - Asynchronous loads and subsequent return (at some point) of data through callbacks
                Melmevo.FileRoutines.Win.VBoxConfigurationFiles.Load(
                    (args) =>
                {
                    //By here we have the files loaded.

                    if (File.Exists(args.TheFile?.FullName))
                    {
                        if (args.Lanes?.Length > 0)
                        {
                            // Only the first lane whose structure is Reference is used; any later
                            // reference lanes are ignored.
                            var referenceHeading = args.Lanes.FirstOrDefault(lane => lane.StructureID == Melmevo.FileRoutines.VBoxConfigurationFiles.VbcStructureType.Reference);
                            // A usable reference needs exactly one raw point and a NewReference
                            // value. Any other count, or a missing NewReference, falls through to
                            // the information message below.
                            if (referenceHeading?.RawPoints?.Count == 1 &&
                                referenceHeading.NewReference.HasValue)
                            {
                                // TrackPt1 (the datum) comes from NewReference and TrackPt2 from
                                // the single raw point. Together the two points give the reference
                                // direction that SaveLocalDatum writes back out.
                                _model.eeprom.RobotConfig.TrackPt1 = new GEODETICpoint_t
                                {
                                    LatRad = referenceHeading.NewReference.Value.Latitude,
                                    LngRad = referenceHeading.NewReference.Value.Longitude,
                                    Alt = referenceHeading.NewReference.Value.Altitude
                                };
                                _model.eeprom.RobotConfig.TrackPt2 = new GEODETICpoint_t
                                {
                                    LatRad = referenceHeading.RawPoints[0].Latitude,
                                    LngRad = referenceHeading.RawPoints[0].Longitude,
                                    Alt = referenceHeading.RawPoints[0].Altitude
                                };
                                // The datum properties are read from the eeprom track points, so
                                // bindings must be told to re-read them after both points are
                                // replaced.
                                RaisePropertyChanged(nameof(this.LocalDatumLatitudeRadians));
                                RaisePropertyChanged(nameof(this.LocalDatumLongitudeRadians));
                                RaisePropertyChanged(nameof(this.LocalDatumAltitude));
                                RaisePropertyChanged(nameof(this.LocalDatumHeading));                   
                                // Re-queries command CanExecute states, such as the save command,
                                // now that a datum exists.
                                CommandManager.InvalidateRequerySuggested();
                                return;
                            }
                        }
                        // Reached when the file exists but has no lanes, no Reference lane, or a
                        // Reference lane that is not in the one-point form above.
                        VBoxGpsInformationMessages.ShowInformationMessage("No VBCREFLANE files in the current folder");
                    }
                });
            }
        }
        private void ExecuteSaveLocalDatum(object param)
        {
            if (CanSaveLocalDatum(param))
            {
                // A blank or whitespace name, for example from a cancelled dialog, saves nothing.
                var FileName = SaveFile.GetSaveFileName(Melmevo.FileRoutines.Properties.Resources.VbcFilter);
                if (!string.IsNullOrWhiteSpace(FileName))
                {
                    // The second argument calls the local function below, not the Geodetic type,
                    // so a missing TrackPt2 is filled in at save time only and is not stored in
                    // the eeprom.
                    Melmevo.FileRoutines.VBoxConfigurationFiles.SaveReferenceHeading(FileName, _model.eeprom.RobotConfig.TrackPt1.ToGeodetic(), Geodetic());
                }
            }

            //Local function
            Geodetic Geodetic()
            {
                // Uses the stored second point when PointSet reports it as set, so a surveyed or
                // loaded direction is kept as it is.
                if (PointSet(_model.eeprom.RobotConfig.TrackPt2))
                {
                    return _model.eeprom.RobotConfig.TrackPt2.ToGeodetic();
                }

                // Otherwise builds a point 20 units from the datum along the reverse of
                // LocalDatumHeading. For example, a heading of 30 degrees gives -150 degrees,
                // which is converted to radians before SurfaceTravel.
                var TrackPt2 = _model.eeprom.RobotConfig.TrackPt1.ToGeodetic().SurfaceTravel(
                                                                                 (LocalDatumHeading - 180).ToRadians(),
                                                                                 20,
                                                                                 null);
                return new Geodetic(TrackPt2.Latitude, TrackPt2.Longitude, TrackPt2.Altitude);
            }
        }

        /// <summary>
        /// The parameter names the page the request came from. Any value other than the strings
        /// "robot" or "localcoordinates", or a parameter that is not a string, is ignored.
        /// </summary>
        private void ExecuteLocalDatumSurvey(object param)
        {
            if (param is string PageOpenedFrom)
            {
                if (PageOpenedFrom =="robot" || PageOpenedFrom == "localcoordinates")
                {
                    if (PageOpenedFrom == "robot" && this.Robot.HasChanged)
                    {
                        //Robot has changed - so cancel the calibration routine and queue up a save after the DB load.
                        Task.Factory.StartNew(() => SetCurrentCalibrationType(CalibrationType.Off))
                            .ContinueWith((x) =>
                            {
                                //on completion of database save - get back into survey.
                                SetCurrentCalibrationType(CalibrationType.Survey);
                                // Other listeners learn about the survey mode only through this
                                // message, so it is sent after the calibration type is set.
                                Message.Send(this, Messages.CalibrationStateChanged, CalibrationType.Survey);
                                IsSurveyingLocalDatum = true;

                                RaisePropertyChanged(nameof(this.LocalDatumSurveyData));
                                RaisePropertyChanged(nameof(this.IsSurveyingLocalDatum));
                                
                            });
                    }
                    else if (PageOpenedFrom == "localcoordinates" && IsSurveyingLocalDatum)
                    {
                        // Opening from the local coordinates page ends a running survey; when none
                        // is running, the branch below starts one.
                        CancelSurveyMode();
                    }
                    else
                    {
                        //Robot as not changed - continue as before.
                        if (!IsSurveyingLocalDatum)
                        {
                            // Builds a robot-type survey that is given CancelSurveyMode as its
                            // cancel callback, plus the current heading, IMU use (false when there
                            // is no Kalman filter) and RTK state (false when unknown).
                            LocalDatumSurveyData = new LocalDatumSurvey(VBox4Resources.AbdPedestrianTarget, CancelSurveyMode, Port, this, true, LocalDatumSurveyType.Robot, LocalDatumHeading, KalmanFilter?.IsImuInUse ?? false, IsRtk.GetValueOrDefault());
                            SetCurrentCalibrationType(CalibrationType.Survey);
                            // The order matters: the unit is put into survey calibration, the
                            // change is broadcast, and only then is IsSurveyingLocalDatum raised
                            // so the UI shows the survey.
                            Message.Send(this, Messages.CalibrationStateChanged, CalibrationType.Survey);
                            IsSurveyingLocalDatum = true;
                        }
                        else
                        {
                            CancelSurveyMode();
                        }

                        RaisePropertyChanged(nameof(this.LocalDatumSurveyData));
                        RaisePropertyChanged(nameof(this.IsSurveyingLocalDatum));
                    }
                }
            }
        }

        /// <summary>
        /// Expects LocalDatumSurveyData to be non-null, since Dispose is called on it directly.
        /// Callers reach this only while a survey is running.
        /// </summary>
        private void CancelSurveyMode()
        {
            LocalDatumSurveyData.Dispose();
            LocalDatumSurveyData = null; // Note: dispose is required to unregister for localisation messages.
            // Blocks the calling thread in PreviewTimerUpdate steps until no other operation holds
            // IsBusy. The preview-off message is sent only after that.
            while (IsBusy)
            {
                Thread.Sleep(PreviewTimerUpdate);
            }

            IsSurveyingLocalDatum = false;

            // Turns off the unit's preview stream for the local position record, which the survey
            // used for live data.
            Messenger.Default.Send<(RecordId, ApiPreviewMode)>((((IVBoxApi)this).LocalPositionId, ApiPreviewMode.Off));

            RaisePropertyChanged(nameof(this.LocalDatumSurveyData));
            RaisePropertyChanged(nameof(this.IsSurveyingLocalDatum));
        }

        private void OnCalibrationModeChanged((CalibrationType from, CalibrationType to) mode)
        {
            // Stores the mode being entered: the sender (DualAntennaSettings) puts the new mode
            // first, so it arrives in the first item.
            CalibrationMode = mode.from;
        }

        /// <summary>
        /// Messages from any other sender type are ignored, so only a finished survey can change
        /// the datum here.
        /// </summary>
        private void OnDatumSet((Geodetic BasePoint, Geodetic? Point2, Type callerType) obj)
        {
            if (obj.callerType == typeof(LocalDatumSurvey))
            {
                LocalDatumLatitudeRadians = obj.BasePoint.Latitude;
                LocalDatumLongitudeRadians = obj.BasePoint.Longitude;
                LocalDatumAltitude = obj.BasePoint.Altitude;
                // Point2 is optional. When it is null, the existing TrackPt2 is kept, and the
                // heading is derived from the old second point.
                if (obj.Point2 is Geodetic point2)
                {
                    _model.eeprom.RobotConfig.TrackPt2.LatRad = point2.Latitude;
                    _model.eeprom.RobotConfig.TrackPt2.LngRad = point2.Longitude;
                    _model.eeprom.RobotConfig.TrackPt2.Alt = point2.Altitude;
                }
                RaisePropertyChanged(nameof(this.LocalDatumHeading));
                // Pushes the heading built from the new points into the model after the UI has
                // been told it changed.
                UpdateModelTrackHeading();
            }
        }
        #endregion Localise
        
        #region ICanPorts
        /// <summary>
        /// Returns true for every bus type; busType is not examined.
        /// </summary>
        private bool IsVciCanUseEnabled(CanBusType busType)
        {
            return true;
        }
        #endregion ICanPorts

        #region VBox

        /// <summary>
        /// Built lazily on first read, and the event handlers are attached only in that first
        /// build. A LogOptions assigned through the setter gets none of them attached here.
        /// </summary>
        public override LogOptions LogOptions
        {
            get
            {
                if (logOptions == null)
                {
                    // Stop-log delay is PostTriggerDelay / 5 with integer division; for example 52
                    // gives 10, which UpdateLogOptions writes back as 50.
                    logOptions = new LogOptions(this.UnitType, LogRate.Hz100, GetLogRate(),
                                                _model.eeprom.TelemetrySettings.Rs232.OutputRate,
                                                (byte)(_model.eeprom.LoggerSettings.PostTriggerDelay / 5),
                                                (ushort)(float)(float)_model.eeprom.GnssSettings.MinimumSpeed_ms,
                                                GetAdvancedLogConditions(), this, CheckLogEnabledStatus, CalculateSerialUsage, isUpDown: true)
                    {
                        Vbox = this,
                        IsImuIntegrationEnabled = () => kalmanFilter?.IsImuInUse ?? false,
                        ImuRequiredDefultLogRate = false
                    };
                    // Any non-zero Adc500Hz counts as active. Toggling the option writes 0xff or
                    // 0x00 and refreshes the log summary.
                    logOptions.HighSpeedLogging = new HighSpeedLogging(logOptions, null,
                        _model.eeprom.Adc500Hz == 0 ? false : true);
                    ((HighSpeedLogging)logOptions.HighSpeedLogging).PropertyChanged += (s, e) =>
                    {
                        _model.eeprom.Adc500Hz = (DataTypes.ByteSwapped.Int32)(logOptions.HighSpeedLogging.IsActive ? 0xff : 0x00);
                        logOptions.UpdateSummary();
                    };

                    // Routes every LogOptions property change into UpdateLogOptions, which maps
                    // the property name onto eeprom logger fields.
                    logOptions.PropertyChanged += (s, e) => UpdateLogOptions(this.LogOptions, e.PropertyName);
                    foreach (var logOption in logOptions.AdvancedLogOptions)
                    {
                        logOption.PropertyChanged += LogOptionAdvancedLogOptions_PropertyChanged;
                    }
                }

                return logOptions;
            }
            set
            {
                // The change notification is raised even when the same instance is assigned again.
                if (!ReferenceEquals(logOptions, value))
                {
                    logOptions = value;
                }

                RaisePropertyChanged(nameof(this.LogOptions));
            }
        }

        /// <summary>
        /// Produces one entry per eeprom filter slot, in slot order, so list index i matches
        /// Filter[i]. That matching is relied on by the property-changed handler.
        /// </summary>
        private List<(AvailableChannel channel, AdvancedLogCondition condition, float value)>
            GetAdvancedLogConditions()
        {
            List<(AvailableChannel channel, AdvancedLogCondition condition, float value)> Result =
                new List<(AvailableChannel channel, AdvancedLogCondition condition, float value)>(
                    _model.eeprom.LoggerSettings.Filter.Length);
            for (int i = 0; i < _model.eeprom.LoggerSettings.Filter.Length; i++)
            {
                var channel = AvailableChannel.GetAvailableChannelFromChannelInfo_t(this.AvailableChannels,
                                                                                    _model.eeprom
                                                                                          .LoggerSettings
                                                                                          .Filter[i]
                                                                                          .Channel);
                // A condition is accepted only when its stored number is a defined
                // AdvancedLogCondition and its channel was found; otherwise -1 marks the row as
                // unused.
                var condition = Enum.IsDefined(typeof(AdvancedLogCondition),
                                               (int)(ushort)_model.eeprom
                                                                  .LoggerSettings
                                                                  .Filter[i]
                                                                  .Condition) && channel != null ? (AdvancedLogCondition)
                                    (byte)(ushort)_model.eeprom
                                                           .LoggerSettings
                                                           .Filter[i]
                                                           .Condition : (AdvancedLogCondition)(-1);
                // Unused rows are pinned to AvailableChannels[0], the placeholder entry. A row
                // that points at the placeholder is made unused, so the channel and condition
                // always agree.
                if (condition == (AdvancedLogCondition)(-1))
                {
                    channel = this.AvailableChannels[0];
                }
                else if (channel == this.AvailableChannels[0])
                {
                    condition = (AdvancedLogCondition)(-1);
                }

                Result.Add((channel, condition, (float)_model.eeprom.LoggerSettings.Filter[i].Value));
            }

            return Result;
        }
        
        /// <summary>
        /// Maps the stored rate in Hz to the enum. Any value not listed, such as 25 or 0, is shown
        /// as 100 Hz.
        /// </summary>
        private LogRate GetLogRate()
        {
            switch (_model.eeprom.LoggerSettings.Rate)
            {
                case 50:
                    return LogRate.Hz50;
                case 20:
                    return LogRate.Hz20;
                case 10:
                    return LogRate.Hz10;
                case 5:
                    return LogRate.Hz5;
                case 1:
                    return LogRate.Hz1;
                default:
                    return LogRate.Hz100;
            }
        }
        
        /// <summary>
        /// Mirrors one edited advanced-log row into eeprom filter slot i and keeps the per-channel
        /// usage bit masks in step. It does nothing while settings are loading.
        /// </summary>
        private void LogOptionAdvancedLogOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.IsLoadingSettings)
            {
                return;
            }

            if (sender is AdvancedLoggingChannel item)
            {
                // The row's position is its filter slot, so a row missing from the collection has
                // no slot and is rejected with an exception.
                int i = this.LogOptions.AdvancedLogOptions.IndexOf(item);
                if (i == -1)
                {
                    throw new ArgumentOutOfRangeException("logOption",
                        $"{nameof(this.LogOptions)}.PropertyHasChanged - {nameof(AdvancedLoggingChannel)} logOption is not part of the ObservableCollection AdvancedLogOptions");
                }

                // Bit i on the API channel marks it as used by row i. For example, row 2 sets or
                // clears 1 << 2 = 4, and the bit is cleared when the condition is -1.
                if (item.Channel.Channel is ValueTuple<RecordId, VBoxApiChannelBase, ushort> channelInfo)
                {
                    //Setting the advanced logging
                    channelInfo.Item2.AdvancedLoggingUsage =
                        item.Condition == (AdvancedLogCondition)(-1)
                            ? channelInfo.Item2.AdvancedLoggingUsage & ~(AdvancedLoggingUsage)(1 << i)
                            : channelInfo.Item2.AdvancedLoggingUsage | (AdvancedLoggingUsage)(1 << i);

                }
                else if (item.Channel.Channel is string)
                {
                    //remove 'old' channel
                    if (item.OldChannel?.Channel is ValueTuple<RecordId, VBoxApiChannelBase, ushort> oldChannelInfo)
                    {
                        // When the row switches to the placeholder, the previous channel gives up
                        // its claim on slot i.
                        oldChannelInfo.Item2.AdvancedLoggingUsage &= ~(AdvancedLoggingUsage)(1 << i);
                    }
                }
                
                //Clearing any usage flags from other entries. Required because e.g when we select Analog 1 if it is in use
                //elsewhere then we will take the use over from the other entry

                var advancedLoggingUsages = (AdvancedLoggingUsage[])Enum.GetValues(typeof(AdvancedLoggingUsage));
                // Walks every usage value except the first (index 0) and pairs value k with row k
                // - 1. A flag on the old channel is cleared unless that row currently holds the
                // same channel as a CAN module channel.
                for (int j = 0; j < 2; j++)
                {
                    if (item.OldChannel?.Channel is ValueTuple<RecordId, VBoxApiChannelBase, ushort> anItem &&
                        anItem.Item2.AdvancedLoggingUsage != 0)
                    {
                        for (int k = 1; k < advancedLoggingUsages.Length; k++)
                        {
                            if ((anItem.Item2.AdvancedLoggingUsage & advancedLoggingUsages[k]) !=
                                advancedLoggingUsages[k])
                            {
                                continue;
                            }

                            if (this.LogOptions.AdvancedLogOptions[k - 1].Channel.Channel is CanModuleChannel &&
                                this.LogOptions.AdvancedLogOptions[k - 1].Channel.Channel ==
                                (VBoxApiChannelBase)anItem.Item2)
                            {
                                continue;
                            }

                            anItem.Item2.AdvancedLoggingUsage &= ~advancedLoggingUsages[k];
                        }
                    }
                }

                // Written in the same order the eeprom record is read back by
                // GetAdvancedLogConditions: channel, then condition narrowed to a byte, then
                // value.
                _model.eeprom.LoggerSettings.Filter[i].Channel =
                    AvailableChannel.GetChannel_tFromAvailableChannel(item.Channel);
                _model.eeprom.LoggerSettings.Filter[i].Condition = (byte)(DataTypes.ByteSwapped.UInt16)(ushort)item.Condition;

                _model.eeprom.LoggerSettings.Filter[i].Value = item.Value;

                // Speed thresholds are edited in km/h but stored converted to knots, so only rows
                // on the Speed standard channel are scaled.
                if (item.Channel?.Channel is StandardChannel &&
                    ((StandardChannel)item.Channel.Channel).Name == BaseModulesResources.Speed)
                {
                    _model.eeprom.LoggerSettings.Filter[i].Value *= (float)SpeedConstants.KilometresPerHourToKnots;
                }

                this.LogOptions.SetIsModified();

                // Choosing "no condition" removes the row entirely, but only when the Condition
                // property itself changed.
                if (string.Equals(e.PropertyName, nameof(item.Condition)) && item.Condition == (AdvancedLogCondition)(-1))
                {
                    this.LogOptions.RemoveAdvancedLogCondition.Execute(item);
                }
            }
        }

        /// <summary>
        /// Translates one LogOptions property change into eeprom fields. Property names with no
        /// case here change nothing.
        /// </summary>
        private void UpdateLogOptions(LogOptions logOptions, string propertyName, bool canRateEqualsLogRate = false)
        {
            if (this.IsLoadingSettings)
            {
                return;
            }

            switch (propertyName)
            {
                // The inverse of GetLogRate. Any rate without a case is stored as 100.
                case nameof(this.LogOptions.LogRate):
                    switch (this.LogOptions.LogRate)
                    {
                        case LogRate.Hz50:
                            _model.eeprom.LoggerSettings.Rate = 50;
                            break;
                        case LogRate.Hz20:
                            _model.eeprom.LoggerSettings.Rate = 20;
                            break;
                        case LogRate.Hz10:
                            _model.eeprom.LoggerSettings.Rate = 10;
                            break;
                        case LogRate.Hz5:
                            _model.eeprom.LoggerSettings.Rate = 5;
                            break;
                        case LogRate.Hz1:
                            _model.eeprom.LoggerSettings.Rate = 1;
                            break;
                        default:
                            _model.eeprom.LoggerSettings.Rate = 100;
                            break;
                    }

                    // Only runs when a caller passes true; the LogOptions PropertyChanged handler
                    // never does, so the CAN update rate is left alone by ordinary edits.
                    if (canRateEqualsLogRate)
                    {
                        _model.eeprom.CanBusSettings.UpdateRateHz = Convert.ToSingle(_model.eeprom.LoggerSettings.Rate);
                    }

                    // A new log rate can conflict with robot mode settings, so they are re-checked
                    // after the eeprom value changes.
                    this.AreRobotModeSettingsStillOk(RobotSettingToCheck.LogRate);

                    break;

                case nameof(this.LogOptions.StopLogDelay):
                    // Stores the delay in units five times finer than LogOptions uses; for example
                    // StopLogDelay 10 is stored as 50.
                    _model.eeprom.LoggerSettings.PostTriggerDelay = (uint)this.LogOptions.StopLogDelay * 5;
                    break;

                case nameof(this.LogOptions.SerialOutputRate):
                    _model.eeprom.TelemetrySettings.Rs232.OutputRate = (byte)this.LogOptions.SerialOutputRate;
                    break;

                case nameof(this.LogOptions.LogCondition):
                    if (this.IsLoadingSettings == false)
                    {
                        // Clear lower log settings
                        foreach (var logOption in this.LogOptions.AdvancedLogOptions)
                        {
                            // Resetting each row raises its PropertyChanged, so
                            // LogOptionAdvancedLogOptions_PropertyChanged rewrites every filter
                            // slot to the empty state.
                            logOption.Channel = this.AvailableChannels[0];
                            logOption.Condition = (AdvancedLogCondition)(-1);
                            logOption.Value = 0;
                        }

                        switch (this.LogOptions.LogCondition)
                        {
                            case LogCondition.None:
                            case LogCondition.NoDataMatrix:
                                break; // Do nothing, we've overwritten the filter settings globally
                            case LogCondition.GpsRange:
                                // Uses the first available channel from the VBox measurement
                                // record with index 4. If none is found, every row stays cleared.
                                foreach (var channel in this.AvailableChannels)
                                {
                                    if (channel.Channel is ValueTuple<RecordId, VBoxApiChannelBase, ushort> channelInfo
                                        && channelInfo.Item1 == RecordId.VBoxMeasurements
                                        && channelInfo.Item2.Index == 4)
                                    {
                                        // The preset occupies row 0 only, as greater than the
                                        // minimum GPS speed in km/h. That handler then converts it
                                        // to knots if the channel is the Speed channel.
                                        this.LogOptions.AdvancedLogOptions[0].Channel = channel;
                                        this.LogOptions.AdvancedLogOptions[0].Condition = AdvancedLogCondition.GreaterThan;
                                        this.LogOptions.AdvancedLogOptions[0].Value =
                                            (float)SpeedConstants.MinimumGpsSpeedKilometresPerHour;
                                        break;
                                    }
                                }

                                break;
                            default:
                                // Any LogCondition without a case here is rejected rather than
                                // left with half-cleared filters.
                                throw new ArgumentException("Unrecognised LogCondition value - " + propertyName);
                        }
                    }

                    break;
            }
        }
        #endregion VBox

        #region IMediaApi

        public ICommand ChangeDirectory { get; private set; }

        public ICommand CreateDirectory { get; private set; }

        public ICommand ListDirectories { get; private set; }

        public string NewDirectory
        {
            get
            {
                return this.newDirectory;
            }
            set
            {
                if (value != this.newDirectory)
                {
                    this.newDirectory = value;
                    this.RaisePropertyChanged(nameof(this.NewDirectory));
                }
            }
        }

        /// <summary>
        /// Setting a non-null entry changes the unit's directory straight away. Setting null, as
        /// the error path does, only clears the selection, which avoids another change attempt.
        /// </summary>
        public MediaEntry? SelectedMedia
        {
            get
            {
                return this.selectedMedia;
            }
            set
            {
                this.selectedMedia = value;
                this.RaisePropertyChanged(nameof(this.SelectedMedia));
                if (this.selectedMedia != null)
                {
                    this.ExecuteChangeDirectory(null);
                }
            }
        }

        public bool MediaDetected
        {
            get
            {
                return this.mediaDetected;
            }
            private set
            {
                if (value != this.mediaDetected)
                {
                    this.mediaDetected = value;
                    // Runs the notification and command re-query on the UI dispatcher, so the
                    // value can be set from any thread.
                    UiDispatcher.Invoke(() =>
                        {
                            this.RaisePropertyChanged(nameof(this.MediaDetected));
                            CommandManager.InvalidateRequerySuggested();
                        });
                }
            }
        }

        public bool SupportsMediaApi
        {
            get
            {
                // True when the firmware version compares equal to or above the media API minimum,
                // that is, when CompareTo does not return -1.
                return Version.CompareTo(FirmwareSupport.MediaApi) != -1;
            }
        }

        public bool DirectoryLimitReached
        {
            get
            {
                // Becomes true only once the count is strictly above MaximumDirectoriesCount.
                // While it is true, directory creation is disabled.
                return (this.DirectoryList.Count > MaximumDirectoriesCount);
            }
        }

        /// <summary>
        /// Only NewDirectory is validated; every other property name reports no error.
        /// </summary>
        string IDataErrorInfo.this[string propertyName]
        {
            get
            {
                string Result = null;
                if (string.Equals(propertyName, nameof(this.NewDirectory)))
                {
                    if (IsDirectoryNameValid(this.NewDirectory) == false)
                    {
                        Result = VBox4Resources.MediaApiDirectoryNameInvalid;
                    }
                }

                return Result;
            }
        }

        string IDataErrorInfo.Error
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Assigns the media commands and listens on the "MediaApi" token, which Destroy must undo.
        /// The first listing shows no error, so an absent card stays silent.
        /// </summary>
        void IMediaApi.Create()
        {
            ChangeDirectory = new Melmevo.Core.Win.MelmevoCommand(ExecuteChangeDirectory, this.CanChangeDirectory);
            CreateDirectory = new Melmevo.Core.Win.MelmevoCommand(ExecuteCreateDirectory, this.CanCreateDirectory);
            ListDirectories = new Melmevo.Core.Win.MelmevoCommand(ExecuteListDirectories, this.CanListDirectories);

            // Note: only used when the following actions occur:
            //       - showing dialog (when closing the dialog we reset the text box inside the child window dialog view)
            Messenger.Default.Register<Messages>(this, "MediaApi", this.OnMessageReceived);

            if (this.SupportsMediaApi)
            {
                this.RefreshDirectoryList(showError: false, fromRefreshMessage: false);
            }
        }

        /// <summary>
        /// async void, so exceptions from the refresh are not returned to the sender. The refresh
        /// runs off the UI thread.
        /// </summary>
        private async void OnMessageReceived(Messages msg)
        {
            switch (msg)
            {
                case Messages.MediaApiNewDirectoryCreated:
                    // Clears the text box once a directory has been created, ready for the next
                    // name.
                    this.NewDirectory = null;
                    break;
                case Messages.MediaApiOnDirectorySelectionDialogOpened:
                    if (this.CanListDirectories(null))
                    {
                        await Task.Run(() => this.RefreshDirectoryList(showError: false, fromRefreshMessage: true));
                    }

                    break;
            }
        }

        void IMediaApi.Destroy()
        {
            Messenger.Default.Unregister<Messages>(this, "MediaApi", this.OnMessageReceived);
        }

        private bool CanChangeDirectory(object param)
        {
            // Needs an open port, no other operation in progress, a selected entry and detected
            // media.
            return this.SupportsMediaApi && this.Port.IsOpen && !this.IsBusy && this.SelectedMedia != null && this.MediaDetected;
        }

        private bool CanCreateDirectory(object param)
        {
            // Also needs the parameter to be a non-blank string and the directory limit not yet
            // exceeded.
            return this.SupportsMediaApi && this.Port.IsOpen && !this.IsBusy && param is string && !string.IsNullOrWhiteSpace((string)param) && this.MediaDetected && !this.DirectoryLimitReached;
        }

        private bool CanListDirectories(object param)
        {
            // Restrictions
            // CanMediaApiList
            // - Device is Online
            // - !IsBusy
            return this.SupportsMediaApi && this.Port.IsOpen && !this.IsBusy;
        }

        /// <summary>
        /// Holds IsBusy across both steps, so other media commands stay disabled meanwhile.
        /// </summary>
        private async void ExecuteChangeDirectory(object param)
        {
            if (this.CanChangeDirectory(param))
            {
                this.IsBusy = true;
                // Changes to the root first, then into the selected name, so the name is always
                // resolved from the root. The second step is skipped if the first fails.
                var response = await Task.Run(() => this.ChangeWorkingDirectory(MediaEntry.RootDirectory)); // Alway switch to root directory first on the VBOX
                if (response.Success && response.Response == ResponseCode.Normal)
                {
                    response = await Task.Run(() => this.ChangeWorkingDirectory(this.SelectedMedia.Value.Name));
                }

                this.IsBusy = false;
                // Checks whichever response came last, so either failure clears the selection and
                // shows its code.
                if (!response.Success || response.Response != ResponseCode.Normal)
                {
                    this.SelectedMedia = null;
                    this.ShowMediaError("Error changing directory.", response.Response);
                }
            }
        }


        private async void ExecuteCreateDirectory(object param)
        {
            if (this.CanCreateDirectory(param))
            {
                // Validated again here because the command can run with text that IDataErrorInfo
                // has already flagged.
                string dir = param as string;
                if (this.IsDirectoryNameValid(dir) == false)
                {
                    Messenger.Default.Send(new InformationMessage($"{VBox4Resources.MediaApiDirectoryNameInvalid}", BaseModulesResources.Information), "SlidingInformationMessage");
                }
                else
                {
                    this.IsBusy = true;
                    var changeDir = await Task.Run(() => this.ChangeWorkingDirectory(MediaEntry.RootDirectory));
                    if (changeDir.Success)
                    {
                        (bool Success, ResponseCode Response) = await this.Port.Api.Media.CreateDirectoryAsync(dir);
                        if (Success)
                        {
                            (Success, Response) = await this.Port.Api.Media.ChangeDirectoryAsync(dir);
                            await Task.Run(() => this.RefreshDirectoryList(showError: true, fromRefreshMessage: false));
                        }
                        else
                        {
                            this.ShowMediaError("Error creating directory.", Response);
                        }
                    }
                    else
                    {
                        this.ShowMediaError("Error creating directory.", changeDir.Response);
                    }

                    this.IsBusy = false;
                }
            }

            // Sent on every call, including when the command could not run or the name was
            // invalid, so the dialog always closes.
            Messenger.Default.Send(Messages.MediaApiDirectorySelectionDialogClosed, "MediaApi");
        }

        private async void ExecuteListDirectories(object param)
        {
            if (this.CanListDirectories(param))
            {
                this.IsBusy = true;
                await Task.Run(() => this.RefreshDirectoryList(showError: true, fromRefreshMessage: false));
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// A null name counts as valid, so an empty text box showing its hint text shows no error.
        /// </summary>
        private bool IsDirectoryNameValid(string directory)
        {
            if (directory == null) // label/hint
            {
                return true;
            }

            // Names are compared in upper case, so reserved names match regardless of letter case.
            if (this.InvalidDirectoryNames.Contains(directory.ToUpper()))
            {
                return false;
            }

            // Rejects any character outside letters, digits and underscore, and any run of two or
            // more underscores. For example "LOG_1" passes this check, while "a__b" and "my dir"
            // fail.
            if (Regex.Match(directory, "[^a-zA-Z\\d_]|[_]{2,}").Success) // check for chars not in the set and one or more continuous underscore character
            {
                return false;
            }

            // Also rejects names with no letter or digit, such as "_" or the empty string.
            if (!Regex.Match(directory, "[a-zA-Z0-9]").Success) // must one alphanumeric character
            {
                return false;
            }

            return true;
        }

        private void ShowMediaError(string str, ResponseCode code)
        {
            Messenger.Default.Send(new InformationMessage($"{str}{Environment.NewLine}{code.LocalisedString()}", BaseModulesResources.Information), "SlidingInformationMessage");
            // A missing device clears MediaDetected, which disables the change and create commands
            // until media is detected again.
            if (code == ResponseCode.DeviceNotPresent)
            {
                this.MediaDetected = false;
            }
        }
        #endregion IMediaApi
    }
}
