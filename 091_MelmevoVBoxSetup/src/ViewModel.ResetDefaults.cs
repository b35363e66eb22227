/*
 * Puts the connected unit back to its default settings and rebuilds the in-memory configuration
 * from the unit's fresh EEPROM image. ResetDefaults asks the port to reset, downloads the EEPROM
 * with one retry and builds the model from it. It then recreates each settings group from that
 * model while the loading flags are held, records the result as the original EEPROM baseline, and
 * announces the change. GetChannelInfo asks the API for per-channel details of one module and
 * returns only the channels whose request succeeded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core;
using Melmevo.Core.Windows;
using Melmevo.FileRoutines.MelmevoDataFile;
using static Melmevo.FileRoutines.MelmevoSettingsFiles;
using Melmevo.Geodetics;
using Melmevo.Libraries.Adas;
using Melmevo.Setup.Eeprom;
using Melmevo.Setup.ModulesBase;
using Melmevo.Setup.ModulesContracts;
using Melmevo.Setup.VBox;
using Melmevo.VBox.Setup;
using Melmevo.VBox.Setup.Mvvm;
using Melmevo.VBox.Setup.Properties;
using Melmevo.Comms.Serial;
using Task = System.Threading.Tasks.Task;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    ///     Describes VBox view-model that interacts with the main window.
    /// </summary>
    public partial class ViewModel : VBoxModule, IAdasV2, IAdas, IBluetooth, ICanBusUsage, ICanPassThrough, ICanPorts, ICurrentUniversalLeapSeconds, IDebugMode, IDualAntenna, IElevationMask, IEthernet, IGetRevisions, IGpsEngineAlwaysRunning, IImu, IKalmanFilter, IMediaApi, IOutputConfigure, ISupportsPitchRollCalibration, IRealTimeClock, IRobotBlend, IRobotSetup, ISupportsRestoreLastConfiguration, ISupportsInternalA2DCalibration, IVBoxApi, IVehicleDataBase, ISupportsReadOnlyModules, ISupportsReloadEepromV2, IChannelInfo_tWheelSpeedInput, IWheelSpeedInput
    {
        /// <summary>
        /// Contains the Eeprom designated support of the model.
        /// </summary>
        internal struct EepromSupport
        {
            /// <summary>
            /// Support of IMU config.
            /// </summary>
            internal const ushort ImuCan = 0;

            /// <summary>
            /// Supported Version for internal IMUs on external ports.
            /// </summary>
            internal const ushort VipsExternalImu = 0;

            /// <summary>
            /// Supported Version for Dual Antenna Alignment Speed (m\s).
            /// </summary>
            internal const ushort DualAntennaAlignmentSpeedMetresPerSecond = 0;
        }

        /// <summary>
        ///     indicates several warning messages
        /// </summary>
        [Flags]
        private enum WarningMessages
        {
            /// <summary>
            ///     indicates none of the messages should be shown
            /// </summary>
            None = 0x0,

            /// <summary>
            ///     indicates that the can hub warning should be shown
            /// </summary>
            CanHubDetected = 0x01,

            /// <summary>
            ///     indicates that the Dsp-03 statement should be shown
            /// </summary>
            Dsp03Detected = 0x02
        }

        /// <summary>
        /// Sets IsBusy for the whole operation. The flags are cleared only after the awaited reset,
        /// the retried download, the rebuild and the background CAN rescan have finished.
        /// </summary>
        private async void ResetDefaults()
        {
            IsBusy = true;

            // Failed and Timeout each show their own prompt, Success rebuilds the model, and any
            // other response does nothing beyond clearing IsBusy.
            switch (await Port.ResetDefaultSettingsAsync())
            {
                case ComPort.ResetDefaultSettingsResponse.Failed:
                    Messenger.Default.Send(ShowUserPromptMessage.Create(Resources.Information, $"An error occurred whilst resetting defaults.{Environment.NewLine}Please try again."));
                    break;
                case ComPort.ResetDefaultSettingsResponse.Success:
                    int downloadSize = GetEepromSize();
                    // The post-decrement test passes for 1 and for 0 and stops at -1, so there are
                    // two download attempts in all. There is a 200 ms pause after each attempt
                    // that comes back short.
                    int maxDownloadRetires = 1;
                    byte[] eepromData = new byte[0];
                    while (maxDownloadRetires-- >= 0)
                    {
                        // An attempt counts only if it returns exactly downloadSize bytes. A
                        // partial image is discarded and the download is tried again.
                        eepromData = Port.DownloadEEPROM(ProtocolTypes.Api, 0, GetEepromSize()).ToArray();
                        if (eepromData.Length == downloadSize)
                        {
                            break;
                        }

                        Thread.Sleep(200);
                    }

                    // A short image is never parsed; it falls to the same error prompt as a failed
                    // reset.
                    if (eepromData.Length == downloadSize)
                    {
                        // These three flags stay true through every recreate step and the baseline
                        // update below. They are cleared only once the baseline matches the
                        // rebuilt model.
                        IsLoadingSettings = true;
                        PreventAutoUpdateOfSettingsToUnit = true;
                        KalmanFilter.LoadingRcfData = true;

                        // The model must be built first, because the recreate calls work from it,
                        // and Adas reads _model.eeprom.AdasSettings directly a few lines below.
                        CreateModel(eepromData);
                        RecreateGps();
                        Gps?.ClearChangesOnResetDefaults();

                        //Dual Antenna
                        RecreateDualAntenna();
                        
                        //Ethernet
                        RecreateEthernet();

                        //Logging
                        RecreateLogging();

                        //Wheelspeed
                        RecreateWheelsSpeeds();

                        //CAN
                        RecreateCan();

                        //CAN Pass Through
                        RecreateCanPassThrough();

                        //Output configure
                        RecreateOutputConfigure();

                        //Adas
                        RecreateAdas();
                        // The new Adas object is updated first and only then given the settings
                        // from the freshly parsed model, so the settings it is given are not
                        // overwritten by the update.
                        Adas.UpdateOldSettings();
                        Adas.SetDataAtCreation(_model.eeprom.AdasSettings);

                        //KalmanFilter
                        RecreateKalmanFilter();

                        //Robot
                        RecreateRobotConfig();

                        //This is last because it's the slowest process.
                        await Task.Run(() => RescanCan());

                        //Must be calculated after everything is created.
                        SetOriginalEeprom(eepromData);

                        //Can be out of sync after rescan can.
                        SetOriginalEeprom(800, _model.eeprom.ImuWheelSpeed1.StructureToByteArray().ToList());
                        // These rewrite parts of the baseline (offset 816 for the second
                        // wheel-speed block, 728 for digital output) with the model's current
                        // structures. Differences from the rescan then do not show up as unsaved
                        // changes.
                        SetOriginalEeprom(816, _model.eeprom.ImuWheelSpeed2.StructureToByteArray().ToList());
                        SetOriginalEeprom(728, _model.eeprom.DigitalOutput.StructureToByteArray().ToList());

                        KalmanFilter.LoadingRcfData = false;
                        PreventAutoUpdateOfSettingsToUnit = false;
                        IsLoadingSettings = false;

                        // This runs after the flags are cleared. The flags are cleared again
                        // afterwards, so they end false whatever happens inside this call.
                        UpdateCanBusUsage();

                        KalmanFilter.LoadingRcfData = false;
                        PreventAutoUpdateOfSettingsToUnit = false;
                        IsLoadingSettings = false;
                        // The change notice is sent only after a successful download and full
                        // rebuild.
                        Messenger.Default.Send(Messages.EepromChanged);
                    }
                    else
                    {
                        // Reached when both download attempts return a size other than the
                        // expected one.
                        Messenger.Default.Send(ShowUserPromptMessage.Create(Resources.Information, $"An error occurred whilst resetting defaults.{Environment.NewLine}Please try again."));
                    }
                    break;
                case ComPort.ResetDefaultSettingsResponse.Timeout:
                    // A timeout gets its own wording, so the user can tell that the unit did not
                    // answer, as opposed to an error.
                    Messenger.Default.Send(ShowUserPromptMessage.Create(Resources.Information, $"An error occurred whilst resetting defaults.{Environment.NewLine}VBOX failed to respond in time.{Environment.NewLine}Please try again."));
                    break;
                default:
                    break;
            }

            // Reached after every branch of the switch, including the default that does nothing.
            IsBusy = false;
        }

        /// <summary>
        ///     channelInfo is for Channel specific data
        /// </summary>
        private IEnumerable<(string label, string units, float range, float maxRange, ApiProtocol.ChannelStatusBits status, byte[] data)> GetChannelInfo(VbbFile.RecordId moduleId, byte channelCount)
        {
            // As an iterator, this sends no request until the caller enumerates it. A count of
            // zero yields nothing and never calls the API.
            if (channelCount > 0)
            {
                // Builds the ids 0 to channelCount minus one; for example, 3 gives 0, 1 and 2.
                // Because the loop stops below the byte count, i never wraps.
                List<byte> channelId = new List<byte>(channelCount);
                for (byte i = 0; i < channelCount; i++)
                {
                    channelId.Add(i);
                }

                // All six details come back in one request per channel set. Channels whose
                // response failed are dropped, so there can be fewer results than channelCount.
                foreach (var channelInfo in Port.Api.GetChannelInformation(moduleId, channelId, ApiProtocol.ChannelRequests.Label | ApiProtocol.ChannelRequests.UnitsLabel | ApiProtocol.ChannelRequests.Range | ApiProtocol.ChannelRequests.MaxRange | ApiProtocol.ChannelRequests.Status | ApiProtocol.ChannelRequests.Value).Where(x => x.Success))
                {
                    // Only the information tuple is passed on, because the success flag has
                    // already been checked by the filter.
                    yield return channelInfo.Item2;
                }
            }
        }
    }
}
