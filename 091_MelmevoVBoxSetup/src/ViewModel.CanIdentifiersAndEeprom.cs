/*
 * Resets the unit to its default settings and rebuilds the in-memory settings model from a fresh
 * EEPROM download. It also maps CAN identifiers to their structures in that model, gathers CAN
 * output signals for DBC export, and reshapes the channel layouts of several output frames.
 * Changed EEPROM regions are written back to the unit. Two copies of the image are shared:
 * `_model.eeprom`, which the getters and setters read and write, and the "original EEPROM"
 * baseline of what the unit last held. The flags `PreventAutoUpdateOfSettingsToUnit` and
 * `IsLoadingSettings` stop `UpdateEepromAndRefreshCanModules` from writing to the unit while the
 * model is being rebuilt. Writes go in a fixed order: upload the regions, then reload or update
 * settings on the unit, and only then record the new baseline.
 */
namespace Melmevo.VBox.Setup
{
    using GalaSoft.MvvmLight.Messaging;
    using Melmevo.Comms.Serial;
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Melmevo.FileRoutines.Win;
    using Melmevo.Utilities;
    using Melmevo.VBox.Setup.Eeprom;
    using Melmevo.WPF.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// The view model.
    /// </summary>
    public partial class ViewModel : VBoxModule, IAdasV2, IAdas, IBluetooth, ICanBusUsage, ICanPassThrough, ICanPorts,
        ICurrentUniversalLeapSeconds, IDebugMode, IDualAntenna, IElevationMask, IEthernet,
        IGetRevisions, IGpsEngineAlwaysRunning, IImu, IKalmanFilter, IMediaApi, IDataErrorInfo, IOutputConfigure,
        ISupportsPitchRollCalibration, IRealTimeClock, IRobotBlend, IRobotSetup, ISupportsRestoreLastConfiguration,
        ISupportsInternalA2DCalibration, IVBoxApi, INotifyPropertyChanged, IVehicleDataBase, ISupportsReadOnlyModules,
        ISupportsReloadEepromV2, IChannelInfo_tWheelSpeedInput, IWheelSpeedInput
    {
        #region PrivateMethods

        /// <summary>
        /// Executes the reset default settings.
        /// </summary>
        /// <param name="param">The parameter.</param>
        private async void ExecuteResetDefaultSettings(object param)
        {
            // Marks the view model busy for the whole reset. Each of the three handled responses
            // falls through to the line that clears it again at the end.
            this.IsBusy = true;
            // The unit is asked to reset first. Its defaults are then read back by downloading the
            // EEPROM, rather than being built locally.
            ComPort.ResetDefaultSettingsResponse resetResponse = await this.Port.ResetDefaultSettingsAsync();
            switch (resetResponse)
            {
                case ComPort.ResetDefaultSettingsResponse.Success:
                    // A download counts as complete only when it returns exactly this many bytes.
                    // Shorter or longer results are treated as failed attempts.
                    int eepromSize = this.GetEepromSize();
                    // With the post-decrement test below, the loop checks 1, then 0, then -1. That
                    // gives two download attempts, with a 200 ms pause after each failed one.
                    int retryCount = 1;
                    byte[] eepromData = new byte[0];

                    while (retryCount-- >= 0)
                    {
                        eepromData = this.Port.DownloadEEPROM(ProtocolTypes.StandardProtocol, 0, eepromSize)
                            .ToArray();

                        // Stops retrying as soon as a full-size image arrives, so the pause is
                        // skipped on success.
                        if (eepromData.Length == eepromSize)
                        {
                            break;
                        }

                        // ADAS in the unit could be saving new settings so for a short time it can taken up to 2 s to respond
                        System.Threading.Thread.Sleep(200);
                    }

                    // Only a full-size image is used to rebuild the model. After two short
                    // downloads, the user is shown a warning instead.
                    if (eepromData.Length == eepromSize)
                    {
                        // prevent any messages being sent to the unit whilst loading the model
                        this.IsLoadingSettings = true;
                        // `UpdateEepromAndRefreshCanModules` returns early while this flag is set.
                        // Setters triggered by the rebuild below therefore send nothing back to
                        // the unit.
                        this.PreventAutoUpdateOfSettingsToUnit = true;
                        this.KalmanFilter.LoadingRcfData = true;

                        // Builds the model from the downloaded bytes. The recreate calls that
                        // follow build their sub-models from this new model, so they must run
                        // after it.
                        this.CreateModel(eepromData);

                        this.RecreateGps();

                        if (this.Gps != null)
                        {
                            this.Gps.ClearChangesOnResetDefaults();
                        }

                        // need to recreate DualAntenna model after loading Robot config to get GPS attachment
                        this.RecreateDualAntenna();
                        this.RecreateEthernet();
                        this.RecreateLogging();
                        this.RecreateWheelsSpeeds();
                        this.RecreateCan();
                        this.RecreateCanPassThrough();
                        this.RecreateOutputConfigure();
                        // The ADAS model is recreated first and then seeded with
                        // `_model.eeprom.AdasSettings` from the freshly built model.
                        this.RecreateAdas(null);
                        ((IAdas)this).Adas.UpdateOldSettings();
                        ((IAdas)this).Adas.SetDataAtCreation(this._model.eeprom.AdasSettings);
                        this.RecreateKalmanFilter();
                        this.RecreateRobotConfig();
                        // The CAN rescan runs on a thread-pool task and is awaited, so the
                        // baseline and flag steps below run only after it finishes.
                        await Task.Run(() => this.RescanCan());

                        // Records the downloaded image as the baseline of what the unit holds.
                        this.SetOriginalEeprom(eepromData);
                        // The baseline for the regions at 0x320, 0x330 and 0x2d8 is then
                        // overwritten with the model's own serialised structures rather than the
                        // raw downloaded bytes.
                        this.SetOriginalEeprom(0x320, this._model.eeprom.ImuWheelSpeed1.StructureToByteArray().ToList());
                        this.SetOriginalEeprom(0x330, this._model.eeprom.ImuWheelSpeed2.StructureToByteArray().ToList());
                        this.SetOriginalEeprom(0x2d8, this._model.eeprom.DigitalOutput.StructureToByteArray().ToList());

                        // Automatic writes to the unit are re-enabled only after the baseline has
                        // been recorded.
                        this.KalmanFilter.LoadingRcfData = false;
                        this.PreventAutoUpdateOfSettingsToUnit = false;
                        this.IsLoadingSettings = false;

                        this.UpdateCanBusUsage();
                        this.KalmanFilter.LoadingRcfData = false;
                        this.PreventAutoUpdateOfSettingsToUnit = false;
                        this.IsLoadingSettings = false;
                        // Tells listeners to refresh their content from the rebuilt model.
                        Messenger.Default.Send(Messages.ReinitializeContent);
                    }
                    else
                    {
                        // Reached when both download attempts returned the wrong number of bytes,
                        // even though the reset itself succeeded.
                        Messenger.Default.Send(ShowUserPromptMessage.Create(
                            Properties.Resources.Information,
                            $"An error occurred whilst resetting defaults.{Environment.NewLine}Please try again.",
                            ShowUserPromptMessage.UserPromptButtons.Ok,
                            ShowUserPromptMessage.UserPromptImage.Warning));
                    }

                    break;
                // The unit reported that resetting defaults is not available. The same retry
                // prompt is shown as for a failed download.
                case ComPort.ResetDefaultSettingsResponse.NotAvailable:
                    Messenger.Default.Send(ShowUserPromptMessage.Create(
                        Properties.Resources.Information,
                        $"An error occurred whilst resetting defaults.{Environment.NewLine}Please try again.",
                        ShowUserPromptMessage.UserPromptButtons.Ok,
                        ShowUserPromptMessage.UserPromptImage.Warning));
                    break;
                // The unit did not answer the reset request. The prompt adds a line saying it
                // failed to respond in time.
                case ComPort.ResetDefaultSettingsResponse.NoResponse:
                    Messenger.Default.Send(ShowUserPromptMessage.Create(
                        Properties.Resources.Information,
                        $"An error occurred whilst resetting defaults.{Environment.NewLine}VBOX failed to respond in time.{Environment.NewLine}Please try again.",
                        ShowUserPromptMessage.UserPromptButtons.Ok,
                        ShowUserPromptMessage.UserPromptImage.Warning));
                    break;
            }

            // Busy is cleared once whichever response was handled has finished.
            this.IsBusy = false;
        }

        /// <summary>
        /// Executes the save can output to DBC.
        /// </summary>
        /// <param name="param">The parameter.</param>
        private void ExecuteSaveCanOutputToDbc(object param)
        {
            // The parameter must be a non-empty string equal to an enum member name, compared
            // case-sensitively, for example "Vci". Any other string leaves `signals` null, so
            // nothing is saved.
            if (param is string canBusName && !string.IsNullOrEmpty(canBusName))
            {
                Collection<CanFullSignal> signals = null;

                if (string.Equals(nameof(CanBusType.Melmevo), canBusName))
                {
                    signals = this.GetCanOutput(CanBusType.Melmevo);
                }
                else if (string.Equals(nameof(CanBusType.Vci), canBusName))
                {
                    signals = this.GetCanOutput(CanBusType.Vci);
                }

                // An empty signal list is not exported. `SaveCanOutputToDbcComplete` is called
                // back with the file name when the save finishes.
                if (signals != null && signals.Count > 0)
                {
                    Melmevo.FileRoutines.Win.CanDataBase.SaveToDbcAsync(signals, this.SaveCanOutputToDbcComplete);
                }
            }
        }

        /// <summary>
        /// Gets the can id_t.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>CanId_t reference.</returns>
        /// <exception cref="ArgumentException">CAN Id not defined.</exception>
        private ref CanId_t GetCanid_t(int identifier)
        {
            // Returns a reference into `_model.eeprom`, so callers change the stored structure in
            // place rather than a copy. Identifiers 0x301 to 0x370 map to the field with the same
            // hex suffix.
            switch (identifier)
            {
                case 0x301:
                    return ref this._model.eeprom.CanId301;
                case 0x302:
                    return ref this._model.eeprom.CanId302;
                case 0x303:
                    return ref this._model.eeprom.CanId303;
                case 0x304:
                    return ref this._model.eeprom.CanId304;
                case 0x305:
                    return ref this._model.eeprom.CanId305;
                case 0x306:
                    return ref this._model.eeprom.CanId306;
                case 0x307:
                    return ref this._model.eeprom.CanId307;
                case 0x308:
                    return ref this._model.eeprom.CanId308;
                case 0x309:
                    return ref this._model.eeprom.CanId309;
                case 0x30A:
                    return ref this._model.eeprom.CanId30A;
                case 0x30B:
                    return ref this._model.eeprom.CanId30B;
                case 0x30C:
                    return ref this._model.eeprom.CanId30C;
                case 0x30D:
                    return ref this._model.eeprom.CanId30D;
                case 0x30E:
                    return ref this._model.eeprom.CanId30E;
                case 0x30F:
                    return ref this._model.eeprom.CanId30F;
                case 0x310:
                    return ref this._model.eeprom.CanId310;
                case 0x311:
                    return ref this._model.eeprom.CanId311;
                case 0x312:
                    return ref this._model.eeprom.CanId312;
                case 0x313:
                    return ref this._model.eeprom.CanId313;
                case 0x314:
                    return ref this._model.eeprom.CanId314;
                case 0x315:
                    return ref this._model.eeprom.CanId315;
                case 0x316:
                    return ref this._model.eeprom.CanId316;
                case 0x317:
                    return ref this._model.eeprom.CanId317;
                case 0x318:
                    return ref this._model.eeprom.CanId318;
                case 0x319:
                    return ref this._model.eeprom.CanId319;
                case 0x31A:
                    return ref this._model.eeprom.CanId31A;
                case 0x31B:
                    return ref this._model.eeprom.CanId31B;
                case 0x31C:
                    return ref this._model.eeprom.CanId31C;
                case 0x31D:
                    return ref this._model.eeprom.CanId31D;
                case 0x31E:
                    return ref this._model.eeprom.CanId31E;
                case 0x31F:
                    return ref this._model.eeprom.CanId31F;
                case 0x320:
                    return ref this._model.eeprom.CanId320;
                case 0x321:
                    return ref this._model.eeprom.CanId321;
                case 0x322:
                    return ref this._model.eeprom.CanId322;
                case 0x323:
                    return ref this._model.eeprom.CanId323;
                case 0x324:
                    return ref this._model.eeprom.CanId324;
                case 0x325:
                    return ref this._model.eeprom.CanId325;
                case 0x326:
                    return ref this._model.eeprom.CanId326;
                case 0x327:
                    return ref this._model.eeprom.CanId327;
                case 0x328:
                    return ref this._model.eeprom.CanId328;
                case 0x329:
                    return ref this._model.eeprom.CanId329;
                case 0x32A:
                    return ref this._model.eeprom.CanId32A;
                case 0x32B:
                    return ref this._model.eeprom.CanId32B;
                case 0x32C:
                    return ref this._model.eeprom.CanId32C;
                case 0x32D:
                    return ref this._model.eeprom.CanId32D;
                case 0x32E:
                    return ref this._model.eeprom.CanId32E;
                case 0x32F:
                    return ref this._model.eeprom.CanId32F;
                case 0x330:
                    return ref this._model.eeprom.CanId330;
                case 0x331:
                    return ref this._model.eeprom.CanId331;
                case 0x332:
                    return ref this._model.eeprom.CanId332;
                case 0x333:
                    return ref this._model.eeprom.CanId333;
                case 0x334:
                    return ref this._model.eeprom.CanId334;
                case 0x335:
                    return ref this._model.eeprom.CanId335;
                case 0x336:
                    return ref this._model.eeprom.CanId336;
                case 0x337:
                    return ref this._model.eeprom.CanId337;
                case 0x338:
                    return ref this._model.eeprom.CanId338;
                case 0x339:
                    return ref this._model.eeprom.CanId339;
                case 0x33A:
                    return ref this._model.eeprom.CanId33A;
                case 0x33B:
                    return ref this._model.eeprom.CanId33B;
                case 0x33C:
                    return ref this._model.eeprom.CanId33C;
                case 0x33D:
                    return ref this._model.eeprom.CanId33D;
                case 0x33E:
                    return ref this._model.eeprom.CanId33E;
                case 0x33F:
                    return ref this._model.eeprom.CanId33F;
                case 0x340:
                    return ref this._model.eeprom.CanId340;
                case 0x341:
                    return ref this._model.eeprom.CanId341;
                case 0x342:
                    return ref this._model.eeprom.CanId342;
                case 0x343:
                    return ref this._model.eeprom.CanId343;
                case 0x344:
                    return ref this._model.eeprom.CanId344;
                case 0x345:
                    return ref this._model.eeprom.CanId345;
                case 0x346:
                    return ref this._model.eeprom.CanId346;
                case 0x347:
                    return ref this._model.eeprom.CanId347;
                case 0x348:
                    return ref this._model.eeprom.CanId348;
                case 0x349:
                    return ref this._model.eeprom.CanId349;
                case 0x34A:
                    return ref this._model.eeprom.CanId34A;
                case 0x34B:
                    return ref this._model.eeprom.CanId34B;
                case 0x34C:
                    return ref this._model.eeprom.CanId34C;
                case 0x34D:
                    return ref this._model.eeprom.CanId34D;
                case 0x34E:
                    return ref this._model.eeprom.CanId34E;
                case 0x34F:
                    return ref this._model.eeprom.CanId34F;
                case 0x350:
                    return ref this._model.eeprom.CanId350;
                case 0x351:
                    return ref this._model.eeprom.CanId351;
                case 0x352:
                    return ref this._model.eeprom.CanId352;
                case 0x353:
                    return ref this._model.eeprom.CanId353;
                case 0x354:
                    return ref this._model.eeprom.CanId354;
                case 0x355:
                    return ref this._model.eeprom.CanId355;
                case 0x356:
                    return ref this._model.eeprom.CanId356;
                case 0x357:
                    return ref this._model.eeprom.CanId357;
                case 0x358:
                    return ref this._model.eeprom.CanId358;
                case 0x359:
                    return ref this._model.eeprom.CanId359;
                case 0x35A:
                    return ref this._model.eeprom.CanId35A;
                case 0x35B:
                    return ref this._model.eeprom.CanId35B;
                case 0x35C:
                    return ref this._model.eeprom.CanId35C;
                case 0x35D:
                    return ref this._model.eeprom.CanId35D;
                case 0x35E:
                    return ref this._model.eeprom.CanId35E;
                case 0x35F:
                    return ref this._model.eeprom.CanId35F;
                case 0x360:
                    return ref this._model.eeprom.CanId360;
                case 0x361:
                    return ref this._model.eeprom.CanId361;
                case 0x362:
                    return ref this._model.eeprom.CanId362;
                case 0x363:
                    return ref this._model.eeprom.CanId363;
                case 0x364:
                    return ref this._model.eeprom.CanId364;
                case 0x365:
                    return ref this._model.eeprom.CanId365;
                case 0x366:
                    return ref this._model.eeprom.CanId366;
                case 0x367:
                    return ref this._model.eeprom.CanId367;
                case 0x368:
                    return ref this._model.eeprom.CanId368;
                case 0x369:
                    return ref this._model.eeprom.CanId369;
                case 0x36A:
                    return ref this._model.eeprom.CanId36A;
                case 0x36B:
                    return ref this._model.eeprom.CanId36B;
                case 0x36C:
                    return ref this._model.eeprom.CanId36C;
                case 0x36D:
                    return ref this._model.eeprom.CanId36D;
                case 0x36E:
                    return ref this._model.eeprom.CanId36E;
                case 0x36F:
                    return ref this._model.eeprom.CanId36F;
                case 0x370:
                    return ref this._model.eeprom.CanId370;
                // The identifiers 0x066, 0x06b, 0x075, 0x083, 0x095, 0x09C, 0x09F and 0x0AF map in
                // that order to CanId371 through CanId378. For example, 0x075 returns CanId373.
                case 0x066:
                    return ref this._model.eeprom.CanId371;
                case 0x06b:
                    return ref this._model.eeprom.CanId372;
                case 0x075:
                    return ref this._model.eeprom.CanId373;
                case 0x083:
                    return ref this._model.eeprom.CanId374;
                case 0x095:
                    return ref this._model.eeprom.CanId375;
                case 0x09C:
                    return ref this._model.eeprom.CanId376;
                case 0x09F:
                    return ref this._model.eeprom.CanId377;
                case 0x0AF:
                    return ref this._model.eeprom.CanId378;
                // Identifiers 0x600 to 0x603 map to the field with the same hex suffix.
                case 0x600:
                    return ref this._model.eeprom.CanId600;
                case 0x601:
                    return ref this._model.eeprom.CanId601;
                case 0x602:
                    return ref this._model.eeprom.CanId602;
                case 0x603:
                    return ref this._model.eeprom.CanId603;
                default:
                    // Any other identifier throws, with the value formatted as at least three
                    // uppercase hex digits. For example, 0x7FF gives "CAN Id not defined 0x7FF".
                    throw new ArgumentException("CAN Id not defined 0x" + identifier.ToString("X3"));
            }
        }

        /// <summary>
        /// Gets the can output.
        /// </summary>
        /// <returns>Collection of CanFullSignal.</returns>
        private Collection<CanFullSignal> GetCanOutput(CanBusType canBus)
        {
            // Always returns a new collection of cloned signals, so the exported signals are
            // separate objects from those held by the CAN models. A bus other than the two handled
            // gives an empty collection.
            Collection<CanFullSignal> signals = new Collection<CanFullSignal>();
            if (canBus == CanBusType.Melmevo)
            {
                // On this bus the unit's own signals come first, followed by those of the CAN
                // modules.
                foreach (CanFullSignal s in this.VBoxCan.GetCanSignals(canBus))
                {
                    signals.Add(s.Clone() as CanFullSignal);
                }

                foreach (CanFullSignal s in CanModules.GetCanSignals())
                {
                    signals.Add(s.Clone() as CanFullSignal);
                }
            }
            else if (canBus == CanBusType.Vci)
            {
                Collection<CanFullSignal> adasCan = this.Adas.GetCanSignals(true);
                Collection<CanFullSignal> passThroughCan = this.CanPassThrough.GetCanSignals();
                Collection<CanFullSignal> vBoxCan = this.VBoxCan.GetCanSignals(canBus);
                Collection<CanFullSignal> imuCan = this.GetImuCan();

                // Signals are added in the order VBox, ADAS, IMU, pass-through, which differs from
                // the order they were fetched in above.
                vBoxCan.ForEach(s => signals.Add(s.Clone() as CanFullSignal));
                adasCan.ForEach(s => signals.Add(s.Clone() as CanFullSignal));
                imuCan.ForEach(s => signals.Add(s.Clone() as CanFullSignal));
                passThroughCan.ForEach(s => signals.Add(s.Clone() as CanFullSignal));
            }

            return signals;
        }

        /// <summary>
        /// Gets the disable static initialisation.
        /// </summary>
        /// <returns>Disable Static Initialisation value.</returns>
        private bool GetDisableStaticInitialisation()
        {
            // Tests the bit with value 4 in the status bits. For example, a status of 5 gives 5 &
            // 4 = 4, so true, and a status of 3 gives 0, so false.
            return (((int)this._model.eeprom.ImuIntegrationSettings.StatusBits) & 4) == 4;
        }

        /// <summary>
        /// Gets float as bytes.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Byte list.</returns>
        private List<byte> GetFloatAsBytes(float value)
        {
            // `BitConverter` yields bytes in machine order. Reversing them gives
            // most-significant-byte first on a little-endian machine. For example, 1.0f is
            // 0x3F800000, read as 00 00 80 3F and returned as 3F 80 00 00.
            byte[] byteArray = BitConverter.GetBytes(value);
            Array.Reverse(byteArray);
            return new List<byte>(byteArray);
        }

        /// <summary>
        /// Gets the local datum.
        /// </summary>
        /// <returns>GEODETICpoint_t value.</returns>
        private GEODETICpoint_t GetLocalDatum()
        {
            // Reads the datum from the current, possibly edited, model.
            return this._model.eeprom.RobotConfig.TrackPt1;
        }

        /// <summary>
        /// Gets the old local datum.
        /// </summary>
        /// <returns>GEODETICpoint_t value.</returns>
        private GEODETICpoint_t GetOldLocalDatum()
        {
            // Reads the same field from the baseline image instead, so it gives the value the unit
            // last held. The robot configuration structure is taken from byte offset 0xf98 of that
            // image, using the marshalled size of the structure.
            return ((RobotConfig_t)StructureFunctions.Create(
                this.GetOriginalEeprom()
                    .Skip(0xf98)
                    .Take(Marshal.SizeOf(typeof(RobotConfig_t)))
                    .ToArray(),
                typeof(RobotConfig_t)))
                .TrackPt1;
        }

        /// <summary>
        /// Gets the VIPS external imu enabled.
        /// </summary>
        /// <returns>VIPS External Imu Enabled value.</returns>
        private bool GetVipsExternalImuEnabled()
        {
            // All three axes must match the built-in values exactly for the internal IMU. Any
            // difference in one axis gives true.
            return !(this._model.eeprom.ImuIntegrationSettings.Uwb2Imu.X == VBox4.InternalVipsUwb2Imu.X
                && this._model.eeprom.ImuIntegrationSettings.Uwb2Imu.Y == VBox4.InternalVipsUwb2Imu.Y
                && this._model.eeprom.ImuIntegrationSettings.Uwb2Imu.Z == VBox4.InternalVipsUwb2Imu.Z);
        }

        /// <summary>
        /// Any change to the observed collection raises a change notification for
        /// `RoofMountImu04Available`, so bindings re-read that value.
        /// </summary>
        private void Modules_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(RoofMountImu04Available));
        }

        /// <summary>
        /// Recents the configuration file.
        /// </summary>
        /// <param name="param">The parameter.</param>
        private void RecentConfigFile(RecentFileActionMessage param)
        {
            // A LoadConfig request runs the load command only if the file still exists and the
            // command can execute. `CanExecute` is checked with the default argument, while
            // `Execute` gets the file name.
            switch (param.Action)
            {
                case RecentFileAction.LoadConfig:
                    if (File.Exists(param.File.FileName))
                    {
                        if (this.LoadSettings.CanExecute(default))
                        {
                            this.LoadSettings.Execute(param.File.FileName);
                        }
                    }
                    else
                    {
                        // A missing file only shows a message with the file name in parentheses.
                        // The recent-file list is not changed on this path.
                        MessageBox.Show(Properties.BaseModulesResources.FileNotFound + Environment.NewLine + "(" + param.File.FileName + ")");
                    }

                    break;

                case RecentFileAction.RemoveConfig:
                    // Removal is handled by whoever receives the list-update message. The false
                    // flag is passed along with the RemoveConfig action.
                    Messenger.Default.Send(new UpdateRecentFileListMessage(param.File.FileName, false, RecentFileAction.RemoveConfig));
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Saves the can output to DBC complete.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        private void SaveCanOutputToDbcComplete(string fileName)
        {
            // Nothing is shown when the name is null or empty, or when no file exists at that path
            // after the save.
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                // Sent with the "SlidingInformationMessage" token, so only recipients registered
                // with that token receive it.
                Messenger.Default.Send(new Melmevo.WPF.Utilities.InformationMessage($"{Properties.VBox4Resources.CanOutputsSaved}{Environment.NewLine}{fileName}", Properties.BaseModulesResources.Information), "SlidingInformationMessage");
            }
        }

        /// <summary>
        /// Simple method to set the disable static initialisation value.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        private void SetDisableStaticInitialisation(bool newValue)
        {
            // Sets or clears only the bit with value 4 and keeps the other status bits. For
            // example, setting on a status of 1 gives 5, and clearing on 7 gives 3. This changes
            // only the model.
            if (newValue)
            {
                this._model.eeprom.ImuIntegrationSettings.StatusBits = (DataTypes.ByteSwapped.Int32)((int)this._model.eeprom.ImuIntegrationSettings.StatusBits | 4);
            }
            else
            {
                this._model.eeprom.ImuIntegrationSettings.StatusBits = (DataTypes.ByteSwapped.Int32)((int)this._model.eeprom.ImuIntegrationSettings.StatusBits & ~4);
            }
        }

        /// <summary>
        /// Determines whether [is internal vips imu valid].
        /// </summary>
        /// <param name="isExternal">if set to <c>true</c> [is external].</param>
        private void SetVipsExternalImuEnabled(bool isExternal)
        {
            // Writes go through the Kalman filter offsets rather than the EEPROM structure
            // directly. The getter above compares the model's Uwb2Imu against the same built-in
            // constants.
            if (isExternal)
            {
                // clear the external IMU location
                this.KalmanFilter.UwbToImuOffset.AheadBehindValue = 0;
                this.KalmanFilter.UwbToImuOffset.AboveBelowValue = 0;
                this.KalmanFilter.UwbToImuOffset.RightLeftValue = 0;
            }
            else
            {
                // set to the built in VIPS IMU location
                this.KalmanFilter.UwbToImuOffset.AheadBehindValue = (double)VBox4.InternalVipsUwb2Imu.X;
                // The axes are not mapped in order: X goes to ahead/behind, Z to above/below, and
                // Y to right/left.
                this.KalmanFilter.UwbToImuOffset.AboveBelowValue = (double)VBox4.InternalVipsUwb2Imu.Z;
                this.KalmanFilter.UwbToImuOffset.RightLeftValue = (double)VBox4.InternalVipsUwb2Imu.Y;
            }
        }

        /// <summary>
        /// Settingses the are valid.
        /// </summary>
        /// <param name="msg">The message.</param>
        /// <returns>True if settings are valid.</returns>
        private bool SettingsAreValid(out string msg)
        {
            // The message is assigned even when the settings are valid, so callers should read it
            // only when the result is false. Only an Invalid ADAS V2 mode fails the check.
            msg = Properties.BaseModulesResources.AdasSettingsError;
            return this.Adas.V2Mode != AdasMode_t.Modes.Invalid;
        }

        /// <summary>
        /// Shows the hide can id0x323.
        /// </summary>
        private void ShowHideCanId0x323()
        {
            // Does nothing until the CAN model exists. A missing Kalman filter counts as no IMU in
            // use.
            if (this.vBoxCan != null)
            {
                bool isImu = this.KalmanFilter?.IsImuInUse ?? false;

                if (isImu == false)
                {
                    // When no IMU is in use, identifier 0x323 is disabled before its output is
                    // hidden.
                    this.DisableCanId(0x323, false);
                }

                this.vBoxCan.ShowHideOutput(new List<uint> { 0x323 }, isImu, true);

                // The channel layout is rebuilt on every call. It is three 16-bit slots, holding
                // attitude or unused, plus a 16-bit KF status, which is 4 × 16 = 64 bits, the full
                // eight data bytes of the frame.
                StandardCanOutputChannel moduleToUpdate = this.VBoxCan.Output.FirstOrDefault(c => c.DefaultIdentifier == 0x323);
                if (moduleToUpdate != null)
                {
                    List<ChannelNameAndLength> channelList = new List<ChannelNameAndLength>();
                    if (this.ImuAttitudeAvailable)
                    {
                        channelList.Add(new ChannelNameAndLength(CanChannelDisplayNames.Heading_IMU, 16, Properties.VBoxCan.Heading_KF));
                        channelList.Add(new ChannelNameAndLength(CanChannelDisplayNames.Roll_Ang_IMU, 16, Properties.VBoxCan.Roll_KF));
                        channelList.Add(new ChannelNameAndLength(CanChannelDisplayNames.Pitch_Ang_IMU, 16, Properties.VBoxCan.Pitch_KF));
                    }
                    else
                    {
                        channelList.Add(new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 16, Properties.VBoxCan.Unused));
                        channelList.Add(new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 16, Properties.VBoxCan.Unused));
                        channelList.Add(new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 16, Properties.VBoxCan.Unused));
                    }

                    channelList.Add(new ChannelNameAndLength("Status KF", 16, Properties.VBoxCan.KFStatus));
                    moduleToUpdate.SetChannels(channelList);
                }
            }
        }

        /// <summary>
        /// Updates the can id0x317 and 0x318.
        /// </summary>
        private void UpdateCanId317And318()
        {
            // Rebuilds the channel layouts of the 0x317 and 0x318 outputs from the ADAS mode and
            // target count. Each layout totals 64 bits. The 0x318 layout is only rebuilt when the
            // 0x317 output is found.
            if (this.vBoxCan != null)
            {
                StandardCanOutputChannel can791moduleToUpdate = VBoxCan.Output.FirstOrDefault(c => c.DefaultIdentifier == 0x317);
                if (can791moduleToUpdate != null)
                {
                    // The two smoothed accelerations take the first 32 bits of 0x317.
                    var can791channels = new List<ChannelNameAndLength>
                    {
                        new ChannelNameAndLength(CanChannelDisplayNames.SmoothedLongAcc, 16, Properties.VBoxCan.SmoothedLongAcc),
                        new ChannelNameAndLength(CanChannelDisplayNames.SmoothedLatAcc, 16, Properties.VBoxCan.SmoothedLatAcc),
                    };

                    // Target slots are used only in mode v3Pointx with at least one target. Target
                    // 1 takes 16 bits, and target 2 or an unused slot takes the last 16.
                    // Otherwise, one 32-bit unused slot fills the frame, giving 32 + 32 = 64 bits.
                    if (this.adas?.CurrentAdasModeNewFormat == AdasMode.v3Pointx && this.adas.VBoxTargets.Targets.Count > 0)
                    {
                        can791channels.Add(
                            new ChannelNameAndLength(
                                string.Format(CanChannelDisplayNames.SmoothedAccelTgx, 1),
                                16,
                                string.Format(Properties.VBoxCan.SmoothedAccelTgx, 1)));

                        if (this.adas.VBoxTargets.Targets.Count > 1)
                        {
                            can791channels.Add(
                                new ChannelNameAndLength(
                                    string.Format(CanChannelDisplayNames.SmoothedAccelTgx, 2),
                                    16,
                                    string.Format(Properties.VBoxCan.SmoothedAccelTgx, 2)));
                        }
                        else
                        {
                            can791channels.Add(
                                new ChannelNameAndLength(
                                    CanChannelDisplayNames.Unused,
                                    16,
                                    Properties.VBoxCan.Unused));
                        }
                    }
                    else
                    {
                        can791channels.Add(
                            new ChannelNameAndLength(
                                CanChannelDisplayNames.Unused,
                                32,
                                Properties.VBoxCan.Unused));
                    }

                    can791moduleToUpdate.SetChannels(can791channels);

                    StandardCanOutputChannel moduleToUpdate = VBoxCan.Output.FirstOrDefault(c => c.DefaultIdentifier == 0x318);
                    var channelList = new List<ChannelNameAndLength>();

                    // With ADAS off or fewer than three targets, 0x318 is 32 unused bits plus a
                    // 32-bit Z position. Otherwise target 3 takes 16 bits, followed by 16 unused
                    // bits and the Z position. For example, with three targets in v3Pointx,
                    // targets 1 and 2 go in 0x317 and target 3 in 0x318.
                    if (this.Adas.CurrentAdasModeNewFormat == AdasMode.Off || this.Adas.VBoxTargets.Targets.Count < 3)
                    {
                        channelList.Add(new ChannelNameAndLength(
                            CanChannelDisplayNames.Unused,
                            32,
                            Properties.VBoxCan.Unused));

                        channelList.Add(new ChannelNameAndLength(
                            CanChannelDisplayNames.ZPosition,
                            32,
                            Properties.VBoxCan.ZPositionNotDelayedWhenAdasIsEnabled));
                    }
                    else
                    {
                        channelList.Add(new ChannelNameAndLength(
                            string.Format(CanChannelDisplayNames.SmoothedAccelTgx, 3),
                            16,
                            string.Format(Properties.VBoxCan.SmoothedAccelTgx, 3)));

                        channelList.Add(new ChannelNameAndLength(
                            CanChannelDisplayNames.Unused,
                            16,
                            Properties.VBoxCan.Unused));

                        channelList.Add(new ChannelNameAndLength(
                            CanChannelDisplayNames.ZPosition,
                            32,
                            Properties.VBoxCan.ZPositionNotDelayedWhenAdasIsEnabled));
                    }

                    moduleToUpdate.SetChannels(channelList);
                }
            }
        }

        /// <summary>
        /// Updates the eeprom.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>True if update was successful.</returns>
        private bool UpdateEeprom(List<(int eepromLocation, List<byte> data)> value)
        {
            // Uploads the regions in list order and stops at the first failed upload. Regions
            // already uploaded stay on the unit, but no reload happens and the baseline is not
            // updated.
            bool success = true;

            foreach (var dataToUpdate in value)
            {
                if (!this.Port.UploadToUnit_StandardProtocol(dataToUpdate.eepromLocation, dataToUpdate.data, true))
                {
                    success = false;
                    break;
                }
            }

            if (success)
            {
                // After all uploads succeed, the unit is told to apply them. Units supporting
                // reload V2 get an all-settings update, and others get the older EEPROM reload
                // with a progress text, or an empty string when the resource is null.
                if (((ISupportsReloadEepromV2)this).IsReloadEepromV2Supported ? this.Port.UpdateSettings(VBoxSettingsToUpdate.AllSettings) : this.Port.ReloadEEPROM_StandardProtocol(Melmevo.Comms.Serial.Properties.Resources.ReloadingEeprom ?? string.Empty))
                {
                    // The baseline is updated only if that apply step succeeds. The method still
                    // returns true when uploads succeeded but the apply step failed.
                    this.ReloadEepromRequired = ((ISupportsReloadEepromV2)this).IsReloadEepromV2Supported;

                    foreach (var dataToUpdate in value)
                    {
                        this.SetOriginalEeprom(dataToUpdate.eepromLocation, dataToUpdate.data);
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Updates the eeprom to unit and refreshes the available CAN Modules.
        /// </summary>
        /// <param name="value">The value.</param>
        private void UpdateEepromAndRefreshCanModules(List<(int eepromLocation, List<byte> data)> value)
        {
            // save the calls for synthetic initialisers
            if (this.PreventAutoUpdateOfSettingsToUnit)
            {
                // Returns immediately while a reset or load is rebuilding the model.
                return;
            }

            // Also skipped while settings are loading, so edits made during a load are not sent on
            // their own.
            if (!this.IsLoadingSettings)
            {
                this.IsBusy = true;

                // API modules are refreshed only after a fully successful upload.
                if (UpdateEeprom(value))
                {
                    ((IVBoxApi)this).RefreshAvailableApiModules();
                }

                // Busy is cleared whether or not the update succeeded.
                this.IsBusy = false;
            }
        }

        #endregion

        /// <summary>
        /// Only this class can assign the command. Views can only bind to it.
        /// </summary>
        public ICommand ClearWheelSpeedInput { get; private set; }

        /// <summary>
        /// Returns null and ignores assignments when wheel speed input is unsupported. Because
        /// support is fixed to true below, the stored offset is always used.
        /// </summary>
        public ImuLeverArmOffsets AntennaToWheelSpeedOffset
        {
            get
            {
                if (!this.IsWheelSpeedInputSupported)
                {
                    return null;
                }
                return this.gpsAntennaToWheelSpeedOffset;
            }
            set
            {
                if (this.IsWheelSpeedInputSupported)
                {
                    this.gpsAntennaToWheelSpeedOffset = value;
                    // Raised on every assignment, even when the value is unchanged.
                    RaisePropertyChanged(nameof(AntennaToWheelSpeedOffset));
                }
            }
        }

        /// <summary>
        /// Fixed to true, so every check against it in this class takes the supported path.
        /// </summary>
        public bool IsWheelSpeedInputSupported => true;

        public bool UseWheelSpeedModuleChannels
        {
            // Only a stored value of 0 means the module channels are used, so any other value,
            // such as 2, reads as false. The setter writes 0 for true and 1 for false and raises
            // no change notification.
            get => (int)this._model.eeprom.Imu_WheelSpeedFromCan == 0;
            private set => this._model.eeprom.Imu_WheelSpeedFromCan = (DataTypes.ByteSwapped.Int32)(value ? 0 : 1);
        }

        /// <summary>
        /// Assigning replaces the whole array and always raises a change notification, with no
        /// check for an unchanged value.
        /// </summary>
        public CanModuleChannel[] WheelSpeedInputs { get => this.wheelSpeedInputs; set { this.wheelSpeedInputs = value; RaisePropertyChanged(nameof(WheelSpeedInputs)); } }
    }
}
