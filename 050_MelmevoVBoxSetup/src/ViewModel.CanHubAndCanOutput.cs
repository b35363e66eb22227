/*
 * Keeps the view model's in-memory EEPROM image in step with the CAN hub and CAN output-channel
 * objects, and sends the CAN bus part of that image to the connected unit. Property-changed
 * handlers copy edits from the hub and channel objects into _model.eeprom, the shared state that
 * every method here reads or writes. The CAN hub property decides, from the hub's ports and the
 * Modules list, whether the settings still need writing. The write runs unlock, upload, lock,
 * reload, then records the new bytes and rescans CAN. GetCanOutput builds the signal lists that
 * the DBC export command checks and saves.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.InteropServices;
using Melmevo.Core;
using Melmevo.CanPackage;
using Melmevo.Comms.Serial;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.Win;
using Melmevo.Geodetics;
using Melmevo.Private;
using Melmevo.Setup.Eeprom;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.VBox.Setup.Properties;
using System.Windows;
using System.Windows.Controls;
using Melmevo.WPF.Utilities;

using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core.Win;
using Melmevo.VBox.Mvvm.SetupPackage;
using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;

namespace Melmevo.VBox.Setup
{
    public partial class ViewModel : VBoxModule, ISupportsPitchRollCalibration,
        IRobotSetup, IVBoxApi, IKalmanFilter, IAdasV2, IAdas,
        ICanPassThrough, IRealTimeClock,IOutputConfigure, IFrontPanel, IBluetooth,
        IGetRevisions, IExternalBattery, IDebugMode, IElevationMask, ICurrentUniversalLeapSeconds,
        ICanHubV2, ICanHub, IVehicleDataBase, ISupportsReadOnlyModules,IDualAntenna,
        ISupportsInternalA2DCalibration, ICanBusUsage,
        IRobotBlend, IChannelInfo_tWheelSpeedInput, IWheelSpeedInput
        
    {
        /// <summary>
        /// Starts false and stays false when no hub or serial number is known, or when the hub has
        /// no ports. Each vehicle or bare port is tested in turn, and the first one that yields
        /// true ends the loop.
        /// </summary>
        bool ICanHubV2.IsWriteCanHubSettingsToVboxRequired
        {
            get
            {
                bool returnValue = false;

                if (CanHub?.SerialNumber != null)
                {
                    if (CanHub.Ports?.Count > 0)
                    {
                        // Only vehicle and bare ports take part; ports of any other type never
                        // change the result.
                        foreach (var canHubPort in CanHub.Ports.Where(p => p.PortType == CanPortType.VehiclePort ||
                                                                        p.PortType == CanPortType.BarePort))
                        {
                            if (canHubPort.PortType == CanPortType.VehiclePort)
                            {
                                if (canHubPort.Mode == CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode.EnabledForAll)
                                {
                                    // For a vehicle port enabled for all, a write is needed when
                                    // no module has a CanBusSettings record with an Ok code. The
                                    // && binds tighter than ?:, so a module counts 1 only when
                                    // both tests match. If Modules is null, the sum is null, null
                                    // == 0 is false, and no write is reported.
                                    returnValue = Modules?.Sum(m =>
                                                              m.VbbId == RecordId.CanBusSettings &&
                                                              m.ApiCode == Comms.Serial.ComPort.ApiProtocol.ResponseCode.Ok ? 1 : 0) == 0;
                                }
                                else
                                {
                                    // In any other mode a write is needed when at least one such
                                    // module exists. For example, two matching modules give a sum
                                    // of 2, which is greater than 0, so the result is true. A null
                                    // Modules list gives false.
                                    returnValue = Modules?.Sum(m =>
                                                              m.VbbId == RecordId.CanBusSettings &&
                                                              m.ApiCode == Comms.Serial.ComPort.ApiProtocol.ResponseCode.Ok ? 1 : 0) > 0;
                                }
                            }
                            else
                            {
                                if (canHubPort.Mode == CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode.EnabledForAll)
                                {
                                    // For a bare port enabled for all, a write is needed when no
                                    // found module passes the IsExternalModule check with 0x23 and
                                    // carries the hub's serial number. A null Modules list makes
                                    // Any return null, ?? turns that into false, and the negation
                                    // gives true.
                                    returnValue = !(Modules?.Any(m => m.VbbId.IsExternalModule(m.UnitType, 0x23) &&
                                                                      m.SerialNumber == CanHub.SerialNumber.Value &&
                                                                      m.NotFound == false) ?? false);
                                }
                                else
                                {
                                    // In any other mode the test is reversed, so a matching found
                                    // module means a write is needed. A null Modules list gives
                                    // false.
                                    returnValue = Modules?.Any(m => m.VbbId.IsExternalModule(m.UnitType, 0x23) &&
                                                                    m.SerialNumber == CanHub.SerialNumber.Value &&
                                                                    m.NotFound == false) ?? false;
                                }
                            }

                            // Without this break, a later port that yields false would overwrite
                            // an earlier true.
                            if (returnValue)
                            {
                                break;
                            }
                        }
                    }
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Sends the CAN bus settings slice of the EEPROM image to the unit. Returns true only when
        /// both the upload and the reload succeed. If the unit cannot be unlocked, it returns false
        /// with no warning and no rescan.
        /// </summary>
        bool ICanHubV2.WriteSettingsToUnit()
        {
            bool returnValue = false;
            // IsBusy also disables the DBC export command while the write runs.
            IsBusy = true;

            int tries = 3;

            bool unlocked = false;
            Port.ProgressText = VBox3iResources.WritingCanSettingsToUnit;
            // tries-- tests the old value, so the body runs at most three times: the tests see 3,
            // 2 and 1, and a fourth test sees 0 and stops the loop.
            while (tries-- != 0 && !unlocked)
            {
                unlocked = Port.Unlock_StandardProtocol(false);
                // The 200 ms pause also follows the third failed attempt, before the loop exits.
                if (!unlocked)
                    System.Threading.Thread.Sleep(200);
            }

            if (unlocked)
            {
                // Serialises the whole EEPROM struct and keeps only the CanBusSettings_t bytes
                // that start at offset 1280. The slice length follows the struct's marshalled
                // size.
                List<byte> settings = new List<byte>(StructureFunctions.StructureToByteArray(_model.eeprom)
                                                     .Skip(1280)
                                                     .Take(Marshal.SizeOf(typeof(CanBusSettings_t))));

                // The upload uses the same offset of 1280, so the bytes go back to the place they
                // were taken from.
                bool uploaded = Port.UploadToUnit_StandardProtocol(1280, settings, false);
                // The unit is locked again whether or not the upload succeeded.
                Port.Lock_StandardProtocol();

                // The reload is attempted even after a failed upload, and its progress text tells
                // the user that the channel configuration follows once it completes.
                bool reloadSuccessful = Port.ReloadEEPROM_StandardProtocol(VBox3iResources.WritingCanSettingsToUnit + 
                                                                           Environment.NewLine + 
                                                                           VBox3iResources.ChannelConfigurationWillBeUpdatedUponCompletion);
                // The original EEPROM copy is updated only after a successful upload and reload. On
                // failure the old copy is kept, so the CAN settings still differ from it.
                if (uploaded && reloadSuccessful)
                {
                    SetOriginalEeprom(1280, settings);
                    returnValue = true;
                }
                else
                {
                    // The warning goes out through the messenger with the
                    // "SlidingMessageBoxMessage" token, not as a direct dialog.
                    MessageBoxMessage warningMessage = new MessageBoxMessage(null)
                    {
                        Buttons = MessageBoxButton.OK,
                        Title = BaseModulesResources.Warning,
                        Text = "Failed to write CAN settings",
                        CloseButtonVisibility = Visibility.Collapsed
                    };

                    Messenger.Default.Send(warningMessage, "SlidingMessageBoxMessage");
                }

                // The CAN rescan runs after success and after failure, but only once the unit has
                // been unlocked.
                RescanCan();
            }

            // Progress text and IsBusy are reset on every normal return path, including a failed
            // unlock.
            Port.ProgressText = string.Empty;
            IsBusy = false;

            return returnValue;
        }

        /// <summary>
        /// Maps a hub baud rate to the pair of timing-register bytes stored in Can1BaudRate.
        /// </summary>
        private (byte, byte) GetCanHubBtrValues(DefaultBaudRate baudRate)
        {
            byte btr0;
            byte btr1;
            switch (baudRate)
            {
                case DefaultBaudRate.Hz1000000:
                    btr0 = 0x02;
                    btr1 = 0x5E;
                    break;
                case DefaultBaudRate.Hz250000:
                    btr0 = 0x0A;
                    btr1 = 0x6F;
                    break;
                case DefaultBaudRate.Hz125000:
                    btr0 = 0x15;
                    btr1 = 0x6F;
                    break;
                // Every enum value not listed above, not only one rate, gets this fallback pair.
                default:
                    btr0 = 0x05;
                    btr1 = 0x4F;
                    break;
            }

            return (btr0, btr1);
        }

        /// <summary>
        /// Handles hub property changes and writes them straight into _model.eeprom. The sender
        /// must be a CanHub, or the casts throw.
        /// </summary>
        private void CanHubPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            bool sendMessage = false;
            switch (e.PropertyName)
            {
                case "ActiveTermination":
                    // Bit 0 of ActiveTermination drives VCI 1 and bit 1 drives VCI 2. For example,
                    // a value of 2 turns off termination on VCI 1 and turns it on for VCI 2, and a
                    // value of 3 turns it on for both.
                    _model.eeprom.CanBusSettings.Vci1Settings.TerminationEnabled = (((int)((CanHub)sender).ActiveTermination & 0x01) == 0x01);
                    _model.eeprom.CanBusSettings.Vci2Settings.TerminationEnabled = (((int)((CanHub)sender).ActiveTermination & 0x02) == 0x02);
                    break;
                case "BaudRateIn":
                    sendMessage = true;
                    (byte btr0, byte btr1) = GetCanHubBtrValues(((CanHub)sender).CanIn.BaudRate);
                    _model.eeprom.CanBusSettings.Can1BaudRate.Btr0 = btr0;
                    _model.eeprom.CanBusSettings.Can1BaudRate.Btr1 = btr1;
                    break;
                case "SerialNumber":
                    sendMessage = true;
                    break;
            }

            // The hub is broadcast only after baud-rate and serial-number changes. Termination
            // changes update the EEPROM without a message.
            if (sendMessage)
                Messenger.Default.Send(CanHub);
        }


        /// <summary>
        /// canId_t is a reference to an EEPROM field, such as one returned by GetCanid_t, so the
        /// assignments below change _model.eeprom itself. The sender must be a
        /// StandardCanOutputChannel.
        /// </summary>
        private void CanId_t_PropertyChanged(object sender, PropertyChangedEventArgs e, ref CanId_t canId_t)
        {
            // This notification is raised before the field is updated, on every property change.
            RaisePropertyChanged(nameof(CanTxIdentifierChanged));

            var outputChannel = (StandardCanOutputChannel)sender;
            // All three values are copied whichever property changed, so the EEPROM entry always
            // matches the channel after any notification.
            canId_t.Id = outputChannel.Identifier;
            canId_t.Enabled = outputChannel.IsInUse;
            canId_t.Extended = outputChannel.IsExtended;

            // Any property name not listed here only copies the values.
            switch (e.PropertyName)
            {
                case nameof(StandardCanOutputChannel.Identifier):
                    AreRobotModeSettingsStillOk(RobotSettingToCheck.CanTransmittedIdentifiers);
                    break;
                case nameof(StandardCanOutputChannel.IsExtended):
                case nameof(StandardCanOutputChannel.IsInUse):
                    AreRobotModeSettingsStillOk(RobotSettingToCheck.CanTransmittedIdentifiers);
                    UpdateCanBusUsage();
                    break;
            }
        }

        /// <summary>
        /// The command is disabled while the view model is busy, and also when the chosen bus has
        /// no output signals. Any parameter other than "Melmevo" or "Vci" disables it.
        /// </summary>
        private bool CanSaveCanOutputToDbc(object param)
        {
            bool returnValue = false;
            if (!IsBusy)
            {
                string bus = param as string;
                if (!string.IsNullOrEmpty(bus))
                {
                    if (string.Equals("Melmevo", bus))
                    {
                        // Each check builds the full list of cloned signals only to count it.
                        returnValue = GetCanOutput(CanBusType.Melmevo).Count > 0;
                    }
                    else if (string.Equals("Vci", bus))
                    {
                        returnValue = GetCanOutput(CanBusType.Vci).Count > 0;
                    }
                }
            }

            return returnValue;
        }

        private void ExecuteSaveCanOutputToDbc(object param)
        {
            // IsBusy is not tested here, unlike in CanSaveCanOutputToDbc. A bus string other than
            // "Melmevo" or "Vci" leaves signals null, so nothing is saved.
            string bus = param as string;
            if (!string.IsNullOrEmpty(bus))
            {
                Collection<CanFullSignal> signals = null;
                if (string.Equals("Melmevo", bus))
                {
                    signals = GetCanOutput(CanBusType.Melmevo);
                }
                else if (string.Equals("Vci", bus))
                {
                    signals = GetCanOutput(CanBusType.Vci);
                }


                if (signals != null && signals.Count > 0)
                {
                    // The save runs asynchronously and reports through SaveCanOutputToDbcComplete.
                    Melmevo.FileRoutines.Win.CanDataBase.SaveToDbcAsync(signals, SaveCanOutputToDbcComplete);
                }
            }
        }


        /// <summary>
        /// Returns a reference to the EEPROM field for a transmitted identifier, so callers can
        /// change the field in place. Identifiers 769 through 880 map in order onto CanId301
        /// through CanId370, for example 769 to CanId301 and 880 to CanId370.
        /// </summary>
        private ref CanId_t GetCanid_t(int identifier)
        {
            switch(identifier)
            {
                case 769: return ref _model.eeprom.CanId301;
                case 770: return ref _model.eeprom.CanId302;
                case 771: return ref _model.eeprom.CanId303;
                case 772: return ref _model.eeprom.CanId304;
                case 773: return ref _model.eeprom.CanId305;
                case 774: return ref _model.eeprom.CanId306;
                case 775: return ref _model.eeprom.CanId307;
                case 776: return ref _model.eeprom.CanId308;
                case 777: return ref _model.eeprom.CanId309;
                case 778: return ref _model.eeprom.CanId30A;
                case 779: return ref _model.eeprom.CanId30B;
                case 780: return ref _model.eeprom.CanId30C;
                case 781: return ref _model.eeprom.CanId30D;
                case 782: return ref _model.eeprom.CanId30E;
                case 783: return ref _model.eeprom.CanId30F;
                case 784: return ref _model.eeprom.CanId310;
                case 785: return ref _model.eeprom.CanId311;
                case 786: return ref _model.eeprom.CanId312;
                case 787: return ref _model.eeprom.CanId313;
                case 788: return ref _model.eeprom.CanId314;
                case 789: return ref _model.eeprom.CanId315;
                case 790: return ref _model.eeprom.CanId316;
                case 791: return ref _model.eeprom.CanId317;
                case 792: return ref _model.eeprom.CanId318;
                case 793: return ref _model.eeprom.CanId319;
                case 794: return ref _model.eeprom.CanId31A;
                case 795: return ref _model.eeprom.CanId31B;
                case 796: return ref _model.eeprom.CanId31C;
                case 797: return ref _model.eeprom.CanId31D;
                case 798: return ref _model.eeprom.CanId31E;
                case 799: return ref _model.eeprom.CanId31F;
                case 800: return ref _model.eeprom.CanId320;
                case 801: return ref _model.eeprom.CanId321;
                case 802: return ref _model.eeprom.CanId322;
                case 803: return ref _model.eeprom.CanId323;
                case 804: return ref _model.eeprom.CanId324;
                case 805: return ref _model.eeprom.CanId325;
                case 806: return ref _model.eeprom.CanId326;
                case 807: return ref _model.eeprom.CanId327;
                case 808: return ref _model.eeprom.CanId328;
                case 809: return ref _model.eeprom.CanId329;
                case 810: return ref _model.eeprom.CanId32A;
                case 811: return ref _model.eeprom.CanId32B;
                case 812: return ref _model.eeprom.CanId32C;
                case 813: return ref _model.eeprom.CanId32D;
                case 814: return ref _model.eeprom.CanId32E;
                case 815: return ref _model.eeprom.CanId32F;
                case 816: return ref _model.eeprom.CanId330;
                case 817: return ref _model.eeprom.CanId331;
                case 818: return ref _model.eeprom.CanId332;
                case 819: return ref _model.eeprom.CanId333;
                case 820: return ref _model.eeprom.CanId334;
                case 821: return ref _model.eeprom.CanId335;
                case 822: return ref _model.eeprom.CanId336;
                case 823: return ref _model.eeprom.CanId337;
                case 824: return ref _model.eeprom.CanId338;
                case 825: return ref _model.eeprom.CanId339;
                case 826: return ref _model.eeprom.CanId33A;
                case 827: return ref _model.eeprom.CanId33B;
                case 828: return ref _model.eeprom.CanId33C;
                case 829: return ref _model.eeprom.CanId33D;
                case 830: return ref _model.eeprom.CanId33E;
                case 831: return ref _model.eeprom.CanId33F;
                case 832: return ref _model.eeprom.CanId340;
                case 833: return ref _model.eeprom.CanId341;
                case 834: return ref _model.eeprom.CanId342;
                case 835: return ref _model.eeprom.CanId343;
                case 836: return ref _model.eeprom.CanId344;
                case 837: return ref _model.eeprom.CanId345;
                case 838: return ref _model.eeprom.CanId346;
                case 839: return ref _model.eeprom.CanId347;
                case 840: return ref _model.eeprom.CanId348;
                case 841: return ref _model.eeprom.CanId349;
                case 842: return ref _model.eeprom.CanId34A;
                case 843: return ref _model.eeprom.CanId34B;
                case 844: return ref _model.eeprom.CanId34C;
                case 845: return ref _model.eeprom.CanId34D;
                case 846: return ref _model.eeprom.CanId34E;
                case 847: return ref _model.eeprom.CanId34F;
                case 848: return ref _model.eeprom.CanId350;
                case 849: return ref _model.eeprom.CanId351;
                case 850: return ref _model.eeprom.CanId352;
                case 851: return ref _model.eeprom.CanId353;
                case 852: return ref _model.eeprom.CanId354;
                case 853: return ref _model.eeprom.CanId355;
                case 854: return ref _model.eeprom.CanId356;
                case 855: return ref _model.eeprom.CanId357;
                case 856: return ref _model.eeprom.CanId358;
                case 857: return ref _model.eeprom.CanId359;
                case 858: return ref _model.eeprom.CanId35A;
                case 859: return ref _model.eeprom.CanId35B;
                case 860: return ref _model.eeprom.CanId35C;
                case 861: return ref _model.eeprom.CanId35D;
                case 862: return ref _model.eeprom.CanId35E;
                case 863: return ref _model.eeprom.CanId35F;
                case 864: return ref _model.eeprom.CanId360;
                case 865: return ref _model.eeprom.CanId361;
                case 866: return ref _model.eeprom.CanId362;
                case 867: return ref _model.eeprom.CanId363;
                case 868: return ref _model.eeprom.CanId364;
                case 869: return ref _model.eeprom.CanId365;
                case 870: return ref _model.eeprom.CanId366;
                case 871: return ref _model.eeprom.CanId367;
                case 872: return ref _model.eeprom.CanId368;
                case 873: return ref _model.eeprom.CanId369;
                case 874: return ref _model.eeprom.CanId36A;
                case 875: return ref _model.eeprom.CanId36B;
                case 876: return ref _model.eeprom.CanId36C;
                case 877: return ref _model.eeprom.CanId36D;
                case 878: return ref _model.eeprom.CanId36E;
                case 879: return ref _model.eeprom.CanId36F;
                case 880: return ref _model.eeprom.CanId370;
                // Eight separate identifiers, 102, 107, 117, 131, 149, 156, 159 and 175, map onto
                // the remaining fields CanId371 through CanId378.
                case 102: return ref _model.eeprom.CanId371;
                case 107: return ref _model.eeprom.CanId372;
                case 117: return ref _model.eeprom.CanId373;
                case 131: return ref _model.eeprom.CanId374;
                case 149: return ref _model.eeprom.CanId375;
                case 156: return ref _model.eeprom.CanId376;
                case 159: return ref _model.eeprom.CanId377;
                case 175: return ref _model.eeprom.CanId378;
                default:
                    // Any identifier not listed throws, so callers must pass only these values.
                    throw new ArgumentException("CAN Id not defined");
            }
        }


        /// <summary>
        /// Gets all the CAN signals.
        /// </summary>
        /// <param name="canBus">The CAN bus.</param>
        private Collection<CanFullSignal> GetCanOutput(CanBusType canBus)
        {
            // A new collection is built on every call, so callers cannot change the stored lists
            // through it.
            Collection<CanFullSignal> signals = new Collection<CanFullSignal>();

            switch (canBus)
            {
                case CanBusType.Vci:
                    // On the VCI bus the speed sensor signals come first, then the ADAS signals,
                    // then the CAN pass-through signals.
                    var adasChannels = Adas.GetCanSignals(true);
                    var canPassThroughChannels = CanPassThrough.GetCanSignals();
                    var speedSensorChannel = VBoxCan.GetCanSignals(canBus);

                    // Each signal is added as the result of its Clone call, not as the source
                    // object.
                    speedSensorChannel.ForEach(s => signals.Add((CanFullSignal)s.Clone()));
                    adasChannels.ForEach(s => signals.Add((CanFullSignal)s.Clone()));
                    canPassThroughChannels.ForEach(s => signals.Add((CanFullSignal)s.Clone()));
                    break;
                case CanBusType.Melmevo:
                    // On the Melmevo bus the speed sensor signals come first, then the CAN module
                    // signals. Any other bus type returns an empty collection.
                    var speedSensor = VBoxCan.GetCanSignals(canBus);
                    var canOutput = CanModules.GetCanSignals();

                    foreach (CanFullSignal s in speedSensor)
                    {
                        signals.Add((CanFullSignal)s.Clone());
                    }

                    foreach (CanFullSignal s in canOutput)
                    {
                        signals.Add((CanFullSignal)s.Clone());
                    }

                    break;
            }

            return signals;
        }

        /// <summary>
        /// Translates three stored DGNSS modes into the matching Melmevo modes. Every other stored
        /// value, including None, is returned unchanged.
        /// </summary>
        private DgpsMode GetDgpsMode()
        {
            // None is only a starting value. Every branch of the switch replaces it.
            DgpsMode returnValue = DgpsMode.None;
            // The stored mode is cast to float and then to DgpsMode before the comparison.
            switch ((DgpsMode)(float)_model.eeprom.GnssSettings.DgnssMode)
            {
                case DgpsMode.LAAS:
                    returnValue = DgpsMode.Melmevo_NDOC;
                    break;
                case DgpsMode.StarFire:
                    returnValue = DgpsMode.Melmevo_VDOC;
                    break;
                case DgpsMode.SingleBase:
                    returnValue = DgpsMode.Melmevo_LDOC;
                    break;
                default:
                    // Any other stored value is read again and returned through the same double
                    // cast.
                    returnValue = (DgpsMode)(float)_model.eeprom.GnssSettings.DgnssMode;
                    break;
            }

            return returnValue;
        }
    }
}
