/*
 * Handles four setup flows: starting a local datum survey, checking remote target reference
 * points, finishing a robot setup write to the unit, and loading a settings file. A survey request
 * either goes straight on or is sent out through the messenger with a callback that decides
 * whether it continues. Unsaved robot changes are written on a background task before the survey
 * starts. Finishing robot setup writes the EEPROM, records the written bytes as the new baseline
 * and can chain into a local coordinate survey. Settings files load on a background task, are
 * converted to the current EEPROM layout if needed and are checked for compatibility before the
 * properties are rebuilt.
 */
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Comms.Serial;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.Core;
using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.Libraries.Adas;
using static Melmevo.VBox.Setup.Messages;
using Melmevo.VBox.Setup.Models;
using Melmevo.VBox.Setup.Models.Adas;
using Melmevo.VBox.Setup.Models.Robot;
using Melmevo.VBox.Setup.Properties;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using VBox4Eeprom = Melmevo.VBox.Setup.Eeprom.VBox4;

namespace Melmevo.VBox.Setup
{
    public partial class ViewModel : VBoxModule,
        IAdasV2, IAdas, IBluetooth, ICanBusUsage, ICanPassThrough, ICanPorts, ICurrentUniversalLeapSeconds, IDebugMode, IDualAntenna, IElevationMask, IEthernet,
        IGetRevisions, IGpsEngineAlwaysRunning, IImu, IKalmanFilter, IMediaApi, IDataErrorInfo, IOutputConfigure, ISupportsPitchRollCalibration,
        IRealTimeClock, IRobotBlend, IRobotSetup, ISupportsRestoreLastConfiguration, ISupportsInternalA2DCalibration, IVBoxApi, INotifyPropertyChanged, IVehicleDataBase, ISupportsReadOnlyModules, ISupportsReloadEepromV2, IChannelInfo_tWheelSpeedInput, IWheelSpeedInput
    {
        #region Local datum survey

        private void RequestLocalDatumSurvey(object param)
        {
            // Manual mode or a pedestrian target setup skips confirmation, and DialogResult.None
            // passes because only Abort stops the survey.
            if (Robot.Mode == RobotMode.Manual || IsPedestrianTargetSetup())
            {
                OnLocalDatumSurveyConfirmed(param, DialogResult.None);
                return;
            }

            // The survey goes on only if a recipient registered for this token invokes the
            // callback.
            Messenger.Default.Send<Action<DialogResult>>(result => OnLocalDatumSurveyConfirmed(param, result), "IsImuIntegrationEnabled");
        }

        private bool IsPedestrianTargetSetup()
        {
            // All three conditions must hold, so a pedestrian submode on a different vehicle type
            // still needs confirmation.
            return Robot.Mode == RobotMode.Target && Robot.SubMode == RobotSubMode.Pedestrian && Robot.VehicleType == RobotVehicleType.Target;
        }

        private void OnLocalDatumSurveyConfirmed(object param, DialogResult result)
        {
            // Any result other than Abort continues, including None from the direct path.
            if (result == DialogResult.Abort)
                return;

            string str = param as string;
            // Only the "robot" and "localcoordinates" parameters start a survey, and any other
            // value or a non-string is ignored.
            if (str != null && (str == "robot" || str == "localcoordinates"))
            {
                if (str == "robot" && Robot.HasChanged)
                {
                    // Unsaved robot settings are written first. The survey starts in a
                    // continuation, which runs after the update task ends even if that task
                    // faulted, and runs off the UI thread.
                    Task.Factory.StartNew(() => UpdateRobotModeSettings(true, false, false, false))
                        .ContinueWith(x => StartLocalDatumSurvey(str));
                    return;
                }

                StartLocalDatumSurvey(str);
            }
        }

        private void StartLocalDatumSurvey(string str)
        {
            IsSurveyingLocalDatum = true;
            // Sends the same default pair that CompleteRobotSetupUpdate passes to
            // OnPreviewModeChanged when it ends live preview.
            Messenger.Default.Send((default(RecordId), default(ApiPreviewMode)));
            SurveyType = str == "robot" ? LocalDatumSurveyType.Robot : LocalDatumSurveyType.LocalCoordinates;
            // Robot surveys always get true for the first IMU flag, and a null IsRtk counts as
            // false. CancelSurveyMode is passed as the survey's cancel callback.
            LocalDatumSurveyData = new LocalDatumSurvey(str == "robot" ? VBox4Resources.AbdPedestrianTarget : VBox4Resources.LocalCoordinateFrame, CancelSurveyMode, Port, this, str == "robot" || KalmanFilter.IsImuInUse, SurveyType, LocalDatumHeading, KalmanFilter?.IsImuInUse ?? false, IsRtk.GetValueOrDefault());
            // Both notifications are raised only after the new survey object exists, so bindings
            // read the finished state.
            RaisePropertyChanged("LocalDatumSurveyData");
            RaisePropertyChanged("IsSurveyingLocalDatum");
        }

        #endregion

        #region Remote targets

        private void CheckVBoxTargetReferencePoints(VBoxTarget target, List<string> vboxTargetErrors)
        {
            // A target is flagged when it has no points or every point is at (0,0). For example,
            // two points both at (0,0) fail the check, while one point at (0,1) passes.
            if (target.LineReferencePoints.Count == 0 || target.LineReferencePoints.All(p => p.X == 0d && p.Y == 0d))
            {
                // The label uses a 1-based position, so the first target in the list reads "Remote
                // VBOX Target 1".
                vboxTargetErrors.Add(string.Format("Remote VBOX Target {0}", Adas.VBoxTargets.Targets.IndexOf(target) + 1));
                // The checked flag is set only when an error has been added.
                LineReferencePointsChecked = true;
            }
        }

        #endregion

        #region Robot setup

        /// <summary>
        /// PreventAutoUpdateOfSettingsToUnit and IsBusy are reset at the end in every case,
        /// including when no update is needed or the write fails.
        /// </summary>
        private void CompleteRobotSetupUpdate(bool updateRequired, bool localDatumSurveyRequired)
        {
            if (updateRequired)
            {
                if (!LivePreviewIsSuspended)
                {
                    Console.WriteLine("*************************************************************************");
                    Console.WriteLine("Robot setup - End live preview");
                    Console.WriteLine("*************************************************************************");
                    // Live preview is ended before the EEPROM is written.
                    OnPreviewModeChanged((default(RecordId), default(ApiPreviewMode)));
                }

                bool reloadEepromV2Supported = ((ISupportsReloadEepromV2)this).IsReloadEepromV2Supported;
                // The last argument is the negation of V2 reload support. A unit that supports it
                // gets false here and then gets the settings update and reload flag below.
                if (UpdateUnitEeprom((Tuple<string, Action<RcfFileEventArgs>>)null, false, !reloadEepromV2Supported))
                {
                    // On success the written bytes become the baseline, and the old robot settings
                    // are refreshed so later comparisons show no changes.
                    SetOriginalEeprom(GetEepromDataAsByteList().ToArray());
                    OldRobotSettings.Update(Robot, ref RobotSettingsToCheck);

                    if (((ISupportsReloadEepromV2)this).IsReloadEepromV2Supported)
                    {
                        Port.UpdateSettings(VBoxSettingsToUpdate.All, null);
                        ReloadEepromRequired = true;
                    }

                    // The survey is chained only after a successful write.
                    if (localDatumSurveyRequired)
                        LocalDatumSurvey.Execute("localcoordinates");
                }
            }

            PreventAutoUpdateOfSettingsToUnit = false;
            IsBusy = false;
        }

        #endregion

        #region Settings file

        private void LoadSettingsFile(string filename, ShowUserPromptMessage.UserPromptResult proceed)
        {
            // Any answer other than Yes clears only the loading flag, and IsBusy is left
            // unchanged.
            if (proceed != ShowUserPromptMessage.UserPromptResult.Yes)
            {
                IsLoadingSettings = false;
                return;
            }

            IsBusy = true;
            byte[] fileData = null;
            List<(MelmevoSettingsFiles.RsfExtraData, object)> extraData = null;
            bool userCancelled = false;
            string errorMessage = string.Empty;

            // Loading runs on a background task, and both flags are cleared at the end of every
            // path inside it.
            Task.Factory.StartNew(() =>
            {
                if (MelmevoSettingsFiles.Load(filename, UnitType, AllowedSettingsFileSubTypes, new Version(0, 0, 0), null, ref fileData, ref extraData, out errorMessage, out userCancelled))
                {
                    // Data already in the current layout is used as read. Otherwise it is
                    // converted in place through the ref argument, and a failed conversion shows
                    // the firmware prompt.
                    if (HasCurrentEepromLayout(fileData) || VBox4Eeprom.Helper.ConvertEeepromData(32773, ref fileData))
                    {
                        if (IsRsfCompatibleWithCurrentSetup(fileData, MelmevoSettingsFiles.GetExtraData(extraData, MelmevoSettingsFiles.RsfExtraData.ModuleInfo), out errorMessage))
                        {
                            RecreateProperties(filename, fileData, extraData);
                            Messenger.Default.Send(new UpdateRecentFileListMessage(filename, true, default(RecentFileAction)));
                        }
                        else
                        {
                            // The compatibility error is shown through the UI dispatcher.
                            UiDispatcher.Invoke(new Action(() =>
                            {
                                Messenger.Default.Send(new InformationMessage(errorMessage, BaseModulesResources.Information), "SlidingInformationMessage");
                            }));
                        }
                    }
                    else
                    {
                        Messenger.Default.Send(ShowUserPromptMessage.Create(Properties.Resources.Information, VBox4Resources.FileNotValidForThisVersionOfFirmware, ShowUserPromptMessage.UserPromptButtons.Ok, ShowUserPromptMessage.UserPromptImage.Information));
                    }
                }
                else if (!userCancelled)
                {
                    Messenger.Default.Send(ShowUserPromptMessage.Create(Properties.Resources.Information, errorMessage, ShowUserPromptMessage.UserPromptButtons.Ok, ShowUserPromptMessage.UserPromptImage.Information));
                }

                IsBusy = false;
                IsLoadingSettings = false;
            });
        }

        private bool HasCurrentEepromLayout(byte[] tmpData)
        {
            // Maps the raw bytes onto the EEPROM definition and compares only its layout value, as
            // a ushort, with the loaded model's layout.
            var definition = (VBox4Eeprom.EepromDefinition)StructureFunctions.Create(tmpData, typeof(VBox4Eeprom.EepromDefinition));
            return (ushort)definition.EepromLayout == (ushort)_model.eeprom.EepromLayout;
        }

        #endregion
    }
}
