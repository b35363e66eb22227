/*
 * Loads and saves VBox configuration (RCF) files and applies the loaded settings to a
 * MelmevoModule, going only by the interfaces the module implements. Public Load,
 * LoadAdasSettings, LoadRobotSettings, Save and SaveAdasSettings are the entry points. The
 * ADAS/robot loaders show an open-file dialog, read the file through FileRoutines.RcfFile.Load and
 * push each section into the module while IsLoadingSettings is set. Private helpers validate a
 * file header and apply ADAS mode, ADAS CAN identifiers, channel log/serial flags, VBox CAN bus
 * settings and CAN pass-through channels. RcfContainsCanHub is shared state and must describe the
 * loaded file before LoadCanSettings runs, because it decides where CAN hub settings come from.
 */
using System.Windows;
using Melmevo.Core;
using Melmevo.FileRoutines;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Melmevo.VBox.Setup
{
    public partial class RcfFile : BasePropertyChanged
    {

        #region Private Properties


        private bool IsCanHubPresent
        {
            get;
            set;
        }

        /// <summary>
        /// LoadCanSettings reads this flag. When true, the CAN hub port, baud rate and termination
        /// values come from the file's CAN hub external-module records. When false, a present hub
        /// is given the VBox's own CAN settings instead.
        /// </summary>
        private bool RcfContainsCanHub
        {
            get;
            set;
        }
        #endregion


        #region Load
        /// <summary>
        /// Both branches call a LoadRcfFile overload and pass isAdasUnit on unchanged. Only a
        /// non-blank fileName skips the dialog; null, empty or whitespace all count as "no file
        /// given".
        /// </summary>
        public void Load(MelmevoModule module, string fileName = null, bool isAdasUnit = false)
        {
            // The fileName parameter is used when a configuration file has been opened by double clicking on it
            // and the application has been launched as a result i.e. for running as administrator.
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                // In this case, we don't want to change the current file patch which is used for configuration file name when saving it
                LoadRcfFile(module, fileName, null, isAdasUnit);
            }
            else
            {
                // If configuration file name isn't specified, show file open dialog and use the selected filed name
                LoadRcfFile(module, null, isAdasUnit);
            }
        }

        /// <summary>
        /// Applies only the ADAS and robot sections of a file the user picks. Returns the load
        /// result, or null when the dialog is cancelled or the load does not report success. Passes
        /// fromRobotSetup = false.
        /// </summary>
        public FileRoutines.RcfFile.RcfLoaded LoadAdasSettings(MelmevoModule module)
        {
            return _LoadAdasSettings(module, false);
        }



        /// <summary>
        /// Same flow as LoadAdasSettings, except fromRobotSetup = true is passed through to
        /// LoadRobotSettings.
        /// </summary>
        public FileRoutines.RcfFile.RcfLoaded LoadRobotSettings(MelmevoModule module)
        {
            return _LoadAdasSettings(module, true);
        }
           

        /// <summary>
        /// Flow: build the dialog filter, let the user pick a file, load only the Adas and Robot
        /// sections, then apply them. ADAS V2 settings go to modules that are both IVBoxApi and
        /// IAdasV2; robot settings go to any IRobotSetup module. A cancelled dialog returns null
        /// and leaves IsBusy and IsLoadingSettings untouched. A failed load also returns null, but
        /// it clears IsBusy and sends an information message.
        /// </summary>
        private FileRoutines.RcfFile.RcfLoaded _LoadAdasSettings(MelmevoModule module, bool fromRobotSetup)
        {
            FileRoutines.RcfFile.RcfLoaded rcfLoaded = null;

            // The three resource filters are joined with '|'. OpenFileDialog.Filter separates its
            // description and pattern parts with '|', so each resource string must already be
            // whole pairs.
            StringBuilder filter = new StringBuilder();
            filter.Append(FileRoutines.Resources.AllConfigFilesFilter);
            filter.Append('|');
            filter.Append(FileRoutines.Resources.RsfFilter);
            filter.Append('|');
            filter.Append(FileRoutines.Resources.RcfFilter);

            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = filter.ToString()
            };

            // ShowDialog returns bool?. After a shown dialog closes, Value is true only when the
            // user confirmed a file; otherwise the method falls through and returns null.
            if (openFileDialog.ShowDialog().Value)
            {
                StringBuilder fileBuilder = new StringBuilder();
                FileRoutines.RcfFile.FileStatus status = 0;

                fileBuilder.AppendLine(openFileDialog.FileName);

                // Load just the ADAS settings - target/camera speed, hotspots, CAN outputs and roll/pitch filters
                rcfLoaded = FileRoutines.RcfFile.Load(0, 0, openFileDialog.FileName, FileRoutines.RcfFile.FileSection.Adas | FileRoutines.RcfFile.FileSection.Robot);
                // The status is kept in its own variable so the failure message can still report
                // it after rcfLoaded has been set to null below.
                status = rcfLoaded.Status;


                // FileStatus is tested as flags. A result is a success when the Success bit is
                // set, even if other bits are set too.
                if (rcfLoaded.Status.HasFlag(FileRoutines.RcfFile.FileStatus.Success))
                {
                    // IsLoadingSettings stays set while the settings are applied, and is cleared
                    // with IsBusy once they are.
                    module.IsLoadingSettings = true;
                    // ADAS V2 settings are applied only when the module implements both IVBoxApi
                    // and IAdasV2. The "Adas" change notification is raised only after they are
                    // applied.
                    IVBoxApi apiModule = module as IVBoxApi;
                    if (apiModule != null)
                    {
                        IAdasV2 adasV2Module = module as IAdasV2;
                        if (adasV2Module != null)
                        {
                            LoadAdasV2(apiModule, adasV2Module, rcfLoaded.AdasV2Settings, true);
                            RaisePropertyChanged("Adas");
                        }
                    }

                    //Load Robot Settings
                    IRobotSetup robotModule = module as IRobotSetup;
                    // Robot settings are applied whether or not the ADAS branch ran. The builder's
                    // 100 is only an initial capacity.
                    if (robotModule != null)
                    {
                        StringBuilder robotStringBuilder = new StringBuilder(100);
                        LoadRobotSettings(robotModule, rcfLoaded.RobotSettings, ref robotStringBuilder, fromRobotSetup);
                    }

                    module.IsLoadingSettings = false;
                    module.IsBusy = false;
                }
                else
                {
                    // Returning null tells the caller nothing was applied. IsBusy is cleared here
                    // because the success branch that would clear it did not run.
                    rcfLoaded = null;
                    module.IsBusy = false;
                    // Don't show the message if the user clicked cancel on the file open dialog
                    if (status != FileRoutines.RcfFile.FileStatus.Cancelled)
                    {
                        // The message goes through the MvvmLight default Messenger with the
                        // "SlidingInformationMessage" token, so only recipients registered for
                        // that token receive it. The text is the generic failure message plus the
                        // localised status.
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new WPF.Utilities.InformationMessage(Properties.BaseModulesResources.UnableToLoadConfigurationFile + Environment.NewLine + status.LocalisedString(), Properties.BaseModulesResources.Information), "SlidingInformationMessage");
                    }
                }
            }

            return rcfLoaded;
        }

        /// <summary>
        /// Shares SaveRcfFile with Save; the true argument marks this as the ADAS-settings save.
        /// onSettingsSaved is handed through unchanged.
        /// </summary>
        public void SaveAdasSettings(MelmevoModule module, System.Action<RcfFileEventArgs> onSettingsSaved)
        {
            SaveRcfFile(module, onSettingsSaved, true);
        }
        #endregion Load

        #region Save
        public void Save(MelmevoModule module, System.Action<RcfFileEventArgs> onSettingsSaved)
        {
            // Same path as SaveAdasSettings, with false for the ADAS flag.
            SaveRcfFile(module, onSettingsSaved,false);
        }
        #endregion

        #region Load/Save File Validation

        /// <summary>
        /// Scans for the first line starting "rcf " and checks what follows it. The rest of that
        /// line must split on '.' into at least five parts, the fifth being the file version; for
        /// example "rcf 1.2.3.4.7" gives version 7. The version must lie within
        /// MinimumVBoxSettingsVersion..VBoxSettingsVersion. The next line must be exactly
        /// "[Sections Saved]". That list, ending at an empty line, must contain "VBOX Settings".
        /// The next line starting "[" must be "[VBOX Options]", and the line after it must start
        /// "VBOX - {" and contain "VB3i". The return value alone signals success; status is only
        /// ever set to a failure reason.
        /// </summary>
        private bool CheckFileIsValid(TextReader reader, ref RcfFileStatus status, out int fileVersion)
        {
            bool loadedSuccessfully = false;
            fileVersion = -1;
            // status starts as InvalidFileType and stays that way if no "rcf " header with five
            // version parts is found. Once one is found it becomes FileVersionNotSupported, and
            // every later failed check leaves that value.
            status = RcfFileStatus.InvalidFileType;

            // Get the first header
            string currentLine = null;
            while ((currentLine = reader.ReadLine()) != null)
            {
                // Check the current line for the VBox Settings section header
                if (currentLine.StartsWith("rcf "))
                {
                    // Removing the four characters "rcf " leaves only the dotted version text to
                    // split.
                    currentLine = currentLine.Remove(0, 4);
                    string[] ver_breakdown = currentLine.Split(new[] { '.' });
                    if (ver_breakdown.Length < 5) break;

                    status = RcfFileStatus.FileVersionNotSupported;
                    // Check the file version
                    if (!int.TryParse(ver_breakdown[4], out fileVersion) || fileVersion < FileRoutines.RcfFile.MinimumVBoxSettingsVersion || fileVersion > FileRoutines.RcfFile.VBoxSettingsVersion)
                    {
                        break;
                    }

                    currentLine = reader.ReadLine();
                    // The sections list must follow the version line directly; any other line ends
                    // validation as a failure.
                    if (!string.Equals(currentLine, "[Sections Saved]")) break;

                    // Check the sections saved to see if there is a VBox Settings section
                    while ((currentLine = reader.ReadLine()) != null)
                    {
                        if (string.Equals(currentLine, "VBOX Settings"))
                        {
                            // Look for the VBox Options section
                            while ((currentLine = reader.ReadLine()) != null)
                            {
                                // Lines inside the VBOX Settings part that are not section headers
                                // are skipped. Only the first header reached is checked.
                                if (currentLine.StartsWith("["))
                                {
                                    if (string.Equals(currentLine, "[VBOX Options]") == false) break;

                                    currentLine = reader.ReadLine();
                                    if (currentLine.StartsWith("VBOX - {") == false || !currentLine.Contains("VB3i")) break;
                                    loadedSuccessfully = true;
                                    break;
                                }
                            }
                            // Once "VBOX Settings" has been seen, the search ends whatever the
                            // options check found.
                            break;
                        }
                        else if (string.IsNullOrEmpty(currentLine))
                        {
                            // An empty line marks the end of the Sections Saved list. Reaching it
                            // without seeing "VBOX Settings" means the file is rejected.
                            break;

                        }
                    }
                    // Only the first "rcf " header is examined; any later one is ignored.
                    break;
                }
            }

            return loadedSuccessfully;
        }


        #endregion

        #region Load

        /// <summary>
        /// Matches requiredString as a case-insensitive prefix of line. On a match it drops that
        /// prefix and the line's final character, then splits the rest on spaces, discarding empty
        /// entries. For example, prefix "ABC=" and line "ABC= 1 2 3;" give Substring(4, 6) = " 1 2
        /// 3", so strings becomes ["1","2","3"]. Without a match, strings is left as it was and
        /// false is returned.
        /// </summary>
        private bool CheckForString(string requiredString, string line, ref string[] strings)
        {
            bool returnValue = false;
            if (line.StartsWith(requiredString, StringComparison.OrdinalIgnoreCase))
            {
                line = line.Substring(requiredString.Length, line.Length - requiredString.Length - 1);
                strings = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                returnValue = true;
            }

            return returnValue;
        }



        /// <summary>
        /// Does nothing unless the module is IAdas. IAdasV2 modules get a mode built by
        /// InitializeCurrentMode from the file's Mode and the current TargetModeSettings. Older
        /// ADAS modules get SetAdasMode followed by the apply command.
        /// </summary>
        private void LoadAdasMode(MelmevoModule module, RcfAdasSettings adasSettings,
            RcfAdasV2Settings adasV2Settings)
        {
            IAdas adasModule = module as IAdas;
            if (adasModule != null)
            {
                IAdasV2 adasV2Module = module as IAdasV2;

                // When the file has no Mode, the enum's default value is used, so a missing mode
                // still goes through InitializeCurrentMode rather than keeping the old mode.
                if (adasV2Module != null)
                {
                    // Set Current Mode from Mode (Settings File), or TargetModeSettings if not found.
                    adasModule.Adas.CurrentAdasModeNewFormat = adasV2Settings.Mode.HasValue ? 
                        adasV2Module.Adas.InitializeCurrentMode((AdasMode_t.Modes)adasV2Settings.Mode.Value, adasV2Module.Adas.TargetModeSettings) 
                        : adasV2Module.Adas.InitializeCurrentMode(default(AdasMode_t.Modes), adasV2Module.Adas.TargetModeSettings);

                    
                }
                else
                {
                    // Any non-zero MultiTarget counts as multi-target; for example, 2 gives true.
                    // The mode number is narrowed to ushort.
                    adasModule.Adas.SetAdasMode(adasSettings.MultiTarget != 0, (ushort)adasSettings.Mode);
                    // ApplyAdasMode runs only when its CanExecute allows it. If it refuses, the
                    // mode is set but not applied.
                    if (adasModule.Adas.ApplyAdasMode.CanExecute(null))
                    {
                        adasModule.Adas.ApplyAdasMode.Execute(true);
                    }
                }
            }
        }

        /// <summary>
        /// Meant for ADAS modules that do not implement IAdasV2; an IAdasV2 module always causes an
        /// ArgumentException. It copies the smoothing speed threshold and distance. When the file
        /// lists ADAS CAN modules and the module supports Melmevo CAN modules, it also sets each
        /// matching channel's log and serial flags.
        /// </summary>
        private void LoadAdas(MelmevoModule module, RcfAdasSettings adasSettings, RcfAdasV2Settings adasV2Settings,
            List<RcfModule> internalAdasModules, ref StringBuilder sectionsNotLoaded)
        {
            IAdas adasModule = module as IAdas;
            if (adasModule != null)
            {
                // Only proceed with the loading if this method is called on a module that doesn't support IAdasV2
                if (module is IAdasV2)
                {
                    // Whether or not the module is IVBoxApi, an IAdasV2 module throws here. Only
                    // the message text differs.
                    if (module is IVBoxApi)
                    {
                        throw new ArgumentException("RcfFile.LoadAdas() : this method does not support IVBoxApi");
                    }
                    throw new ArgumentException("RcfFile.LoadAdas() : module is not of type IVBoxApi");
                }
                adasModule.Adas.SpeedThreshold = adasSettings.SmoothingSpeedThreshold;
                adasModule.Adas.SmoothingDistance = adasSettings.SmoothingDistance;

                // Set any external Level modules state of the Log/Serial, etc
                if (internalAdasModules != null && internalAdasModules.Count > 0)
                {
                    ISupportsMelmevoCanModules modulesSupportsCan = module as ISupportsMelmevoCanModules;
                    if (modulesSupportsCan != null)
                    {
                        // Dispatcher.Invoke runs the update synchronously on the WPF application's
                        // dispatcher thread. Without an Application or dispatcher, as outside a
                        // WPF host, it runs on the calling thread.
                        if (Application.Current != null && Application.Current.Dispatcher != null)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                SetAdasModulesChannelsLogAndTelemStatus(modulesSupportsCan, internalAdasModules);
                            });
                        }
                        else
                        {
                            SetAdasModulesChannelsLogAndTelemStatus(modulesSupportsCan, internalAdasModules);
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Copies the in-use, extended and identifier values for ADAS CAN outputs. The first file
        /// entry chooses the method: a DefaultIdentifier of 0 means positional order, anything else
        /// means matching by DefaultIdentifier. A null or empty CanTxId list, or a module that is
        /// not IAdas, changes nothing.
        /// </summary>
        private void LoadAdasCanTxIdentifiers(MelmevoModule module, RcfAdasSettings adasSettings)
        {
            IAdas adasModule = module as IAdas;
            if (adasModule != null)
            {
                // CAN Output Channels
                if (adasSettings.CanTxId != null && adasSettings.CanTxId.Count > 0)
                {
                    // This needs to store the settings per channel
                    // Load the can channels in order - not using default identifier
                    if (adasSettings.CanTxId[0].DefaultIdentifier == 0)
                    {
                        // Positional copy bounded by both lists. For example, 4 outputs and 3 file
                        // entries update outputs 0 to 2 and leave output 3 unchanged; extra file
                        // entries are ignored.
                        for (int i = 0; i < adasModule.Adas.CanOutput.Count; i++)
                        {
                            if (i < adasSettings.CanTxId.Count)
                            {
                                adasModule.Adas.CanOutput[i].IsInUse = adasSettings.CanTxId[i].IsInUse;
                                adasModule.Adas.CanOutput[i].IsExtended = adasSettings.CanTxId[i].IsExtended;
                                adasModule.Adas.CanOutput[i].Identifier = adasSettings.CanTxId[i].Identifier;
                            }
                        }
                    }
                    else
                    {
                        // IAdasV2 modules flatten the messages of every V2 output into one list;
                        // other modules use AllCanOutput. Matching is done against that list.
                        List<StandardCanOutputChannel> channels = module is IAdasV2 ? 
                            adasModule.Adas.CanOutputV2.SelectMany(a => a.Messages).ToList() : 
                            adasModule.Adas.AllCanOutput;
                        for (int i = 0; i < channels.Count; i++)
                        {
                            // Every file entry with the channel's DefaultIdentifier is applied in
                            // order, so with duplicates the last one wins. Channels with no
                            // matching entry keep their values.
                            foreach (CanTxIdentifier identifier in adasSettings.CanTxId.Where(a => a.DefaultIdentifier == channels[i].DefaultIdentifier))
                            {
                                channels[i].IsInUse = identifier.IsInUse;
                                channels[i].IsExtended = identifier.IsExtended;
                                channels[i].Identifier = identifier.Identifier;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each ADAS module in the file, finds loaded CAN modules with the same serial number
        /// and channel count. Bit i of LogStatus and SerialStatus then sets channel i. For example,
        /// LogStatus 5 (binary 101) on a 3-channel module marks channels 0 and 2 as logged and
        /// channel 1 as not logged.
        /// </summary>
        private void SetAdasModulesChannelsLogAndTelemStatus(ISupportsMelmevoCanModules modules,
            List<RcfModule> internalAdasModules)
        {
            foreach (RcfModule adasModule in internalAdasModules)
            {
                var mods =
                    modules.CanModules.Modules.Where(
                        m => m.SerialNumber == adasModule.SerialNumber && m.ChannelCount == adasModule.ChannelCount);
                foreach (CanBaseModule foundModule in mods)
                {
                    for (int i = 0; i < adasModule.ChannelCount; i++)
                    {
                        foundModule.Channels[i].IsBeingLogged = ((adasModule.LogStatus >> i) & 1) == 1;
                        foundModule.Channels[i].IsBeingSentOverSerial = ((adasModule.SerialStatus >> i) & 1) == 1;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the file's VBox CAN bus settings: baud rate from the BTR bytes, bus
        /// configuration and termination (not for ADAS units), CAN delay where supported, and
        /// update rate. It then settles the CAN hub. A hub with a serial number takes values from
        /// the file's hub records if RcfContainsCanHub, and otherwise copies the VBox settings.
        /// With no serial number but a hub in the file, the VBox settings are derived from the
        /// file's hub VCI ports instead.
        /// </summary>
        private void LoadCanSettings(MelmevoModule module, FileRoutines.RcfFile.RcfLoaded rcfLoaded, bool isAdasUnit)
        {
            IVBoxCanOutput canModule = module as IVBoxCanOutput;
            if (canModule != null)
            {
                RcfCanSettings canSettings = rcfLoaded.CanSettings;
                List<RcfExternalModule> externalModules = rcfLoaded.ExternalModules;

                // The baud rate is derived from the VBox's own chip type and clock rate together
                // with the file's BTR0/BTR1 bytes.
                canModule.VBoxCan.BitTimingSetting = CanBaudRateCalculator.GetBaudRateKhz(canModule.VBoxCan.CanChipType, canModule.VBoxCan.ClockRateMhz, canSettings.Btr0, canSettings.Btr1);

                // If ADAS unit, don't set this
                if (!isAdasUnit)
                {
                    canModule.VBoxCan.CanBusConfiguration = (CanBusConfiguration)canSettings.CanBusConfiguration;
                    canModule.VBoxCan.ActiveTermination = (CanTermination)canSettings.CanTermination;
                }

                if (canModule.VBoxCan.SupportsCanDelay || canModule.VBoxCan.SupportsCanDelayFixedOrMinimum)
                {
                    canModule.VBoxCan.IsCanDelayEnabled = canSettings.IsCanDelayEnabled;
                }

                // An update rate value outside the LogRate enum is ignored, and the current rate
                // stays.
                if (Enum.IsDefined(typeof(LogRate), canSettings.UpdateRate))
                {
                    canModule.VBoxCan.UpdateRateHz = (LogRate)canSettings.UpdateRate;
                }

                // First check for a CAN input into the hub, then a standard CAN port
                // If the original RCF contained a CAN hub we need to create a new hub - otherwise re-use the last one
                ICanHub canHubModule = module as ICanHub;
                if (canHubModule != null)
                {
                    // A hub serial number is what marks a hub as present. A null serial number
                    // takes the branch that moves hub settings back onto the VBox CAN port.
                    int? serialNo = (canHubModule as ICanHub).CanHub.SerialNumber;
                    if (serialNo.HasValue)
                    {
                        if (RcfContainsCanHub)
                        {
                            // Select the CAN hub modules
                            var canHubInData = externalModules == null ? null : externalModules.Where(x => x.UnitType == (int)ExternalModuleSelector.CanHub);

                            foreach (RcfExternalModule module1 in canHubInData)
                            {
                                RcfExternalModule external = module1;
                                // A CanHubIn record holds per-port data for a four-port hub. Any
                                // other hub record holds CanIn/CanOut BTR pairs and termination
                                // flags in ExtraData.
                                if (external.Subtye == (int)(CanHubInType.CanHubIn))
                                {
                                    // Is this a CAN HUB 2 i.e. it has got 4 ports
                                    if (canHubModule.CanHub.Ports.Count == 4)
                                    {
                                        CanBaudRate calculator = new CanBaudRate(canHubModule.CanHub.CanChip, canHubModule.CanHub.ClockRateMhz, 0, 0, canHubModule.CanHub.NumberOfSamples, true);
                                        // ExtraData followed by ModuleData holds 3 bytes per port:
                                        // a port-settings byte, then BTR0 and BTR1. For example,
                                        // port 2 uses bytes 6, 7 and 8. The calculator is reused:
                                        // assigning BitTimingSetting is followed by reading
                                        // BaudRate.
                                        byte[] settings = external.Data.ExtraData.Concat(external.Data.ModuleData).ToArray();
                                        for (int i = 0; i < canHubModule.CanHub.Ports.Count; i++)
                                        {
                                            // Only the single settings byte is passed to
                                            // StructureFunctions.Create to build the port's mode
                                            // and termination.
                                            byte[] setting = settings.Skip(i * 3).Take(1).ToArray();
                                            CanBusSettings_t.CanHubPortSettings_t canHubPortSettings = (CanBusSettings_t.CanHubPortSettings_t)StructureFunctions.Create(setting, typeof(CanBusSettings_t.CanHubPortSettings_t));

                                            canHubModule.CanHub.Ports[i].Mode = canHubPortSettings.Mode;
                                            canHubModule.CanHub.Ports[i].IsTerminationEnabled = canHubPortSettings.TerminationEnabled;

                                            calculator.BitTimingSetting = CanBaudRateCalculator.GetBaudRateKhz(canHubModule.CanHub.CanChip, canHubModule.CanHub.ClockRateMhz,
                                                settings.Skip(1 + (i * 3)).Take(1).ToArray()[0],
                                                settings.Skip(2 + (i * 3)).Take(1).ToArray()[0]);

                                            canHubModule.CanHub.Ports[i].BaudRate = calculator.BaudRate;
                                        }
                                    }
                                    else
                                    {
                                        // A CanHubIn record for a hub that does not have four
                                        // ports leaves the hub unchanged and shows a message box.
                                        MessageBox.Show("SaveApiModules : CAN Hub has invalid number of ports");
                                    }
                                }
                                else
                                {
                                    // Set the CAN hub input and output settings
                                    canHubModule.CanHub.CanIn.BitTimingSetting =
                                        CanBaudRateCalculator.GetBaudRateKhz(canModule.VBoxCan.CanChipType, canModule.VBoxCan.ClockRateMhz, external.Data.ExtraData[0],
                                           external.Data.ExtraData[1]);
                                    canHubModule.CanHub.CanOut.BitTimingSetting =
                                        CanBaudRateCalculator.GetBaudRateKhz(canModule.VBoxCan.CanChipType, canModule.VBoxCan.ClockRateMhz, external.Data.ExtraData[2],
                                            external.Data.ExtraData[3]);
                                    // Each termination byte sets its flag when non-zero and clears
                                    // it when zero. Other bits of ActiveTermination are kept.
                                    if (external.Data.ExtraData[4] != 0)
                                    {
                                        canHubModule.CanHub.ActiveTermination |= CanTermination.CanHubInTerminated;
                                    }
                                    else
                                    {
                                        canHubModule.CanHub.ActiveTermination &= ~CanTermination.CanHubInTerminated;
                                    }
                                    if (external.Data.ExtraData[5] != 0)
                                    {
                                        canHubModule.CanHub.ActiveTermination |= CanTermination.CanInTerminated;
                                    }
                                    else
                                    {
                                        canHubModule.CanHub.ActiveTermination &= ~CanTermination.CanInTerminated;
                                    }
                                    if (external.Data.ExtraData[6] != 0)
                                    {
                                        canHubModule.CanHub.ActiveTermination |= CanTermination.CanOutTerminated;
                                    }
                                    else
                                    {
                                        canHubModule.CanHub.ActiveTermination &= ~CanTermination.CanOutTerminated;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Is it a CAN Hub 1 or CAN Hub 2
                            if (canHubModule.CanHub.Ports.Count == 4)
                            {
                                CanBaudRate calculator = new CanBaudRate(canHubModule.CanHub.CanChip, canHubModule.CanHub.ClockRateMhz, 0, 0, canHubModule.CanHub.NumberOfSamples, true);
                                calculator.BitTimingSetting = CanBaudRateCalculator.GetBaudRateKhz(canHubModule.CanHub.CanChip, canHubModule.CanHub.ClockRateMhz, canModule.VBoxCan.BitTimingSetting.Btr[ 0],
                                    canModule.VBoxCan.BitTimingSetting.Btr[1]);
                                canHubModule.CanHub.Ports.Where(p => p.PortType ==  CanPortType.Vci1 || p.PortType == CanPortType.Vci2).ForEach(port =>
                                {
                                    port.BaudRate = calculator.BaudRate;
                                    // A VCI port's termination follows the VBox's CanVciTerminated
                                    // flag.
                                    port.IsTerminationEnabled = ((canModule.VBoxCan.ActiveTermination & CanTermination.CanVciTerminated) ==  CanTermination.CanVciTerminated);
                                });
                            }
                            else
                            {
                                // On a hub without four ports, CanIn and CanOut both take the VBox
                                // BTR bytes and baud rate. Both termination flags follow
                                // CanVciTerminated.
                                canHubModule.CanHub.CanIn.BitTimingSetting = new BitTimingSetting(canModule.VBoxCan.BitTimingSetting.Btr[0],
                                    canModule.VBoxCan.BitTimingSetting.Btr[1], canModule.VBoxCan.BitTimingSetting.BaudRateKHz);
                                canHubModule.CanHub.CanOut.BitTimingSetting = new BitTimingSetting(canModule.VBoxCan.BitTimingSetting.Btr[0],
                                    canModule.VBoxCan.BitTimingSetting.Btr[1], canModule.VBoxCan.BitTimingSetting.BaudRateKHz);

                                if ((canModule.VBoxCan.ActiveTermination & CanTermination.CanVciTerminated) == CanTermination.CanVciTerminated)
                                {
                                    canHubModule.CanHub.ActiveTermination |= CanTermination.CanInTerminated;
                                    canHubModule.CanHub.ActiveTermination |= CanTermination.CanOutTerminated;
                                }
                                else
                                {
                                    canHubModule.CanHub.ActiveTermination &= ~CanTermination.CanInTerminated;
                                    canHubModule.CanHub.ActiveTermination &= ~CanTermination.CanOutTerminated;
                                }
                            }
                        }
                    }
                    else
                    {
                        // There is no CAN hub, but there might have been one in the RCF
                        if (RcfContainsCanHub)
                        {
                            // Select CAN_HUB_IN
                            var canHubInData = externalModules == null ? null : externalModules.Where(x => x.UnitType == (int)ExternalModuleSelector.CanHub && x.Subtye == (int)(CanHubInType.CanHubIn));

                            // Only a four-port hub is handled here. With any other port count, the
                            // VBox keeps the baud rate and termination set from the file's CAN
                            // settings above.
                            foreach (RcfExternalModule module1 in canHubInData)
                            {
                                RcfExternalModule external = module1;
                                // Is this a CAN HUB 2 i.e. it has got 4 ports
                                if (canHubModule.CanHub.Ports.Count == 4)
                                {
                                    CanBaudRate calculator = new CanBaudRate(canHubModule.CanHub.CanChip, canHubModule.CanHub.ClockRateMhz, 0, 0, canHubModule.CanHub.NumberOfSamples, true);
                                    byte[] settings = external.Data.ExtraData.Concat(external.Data.ModuleData).ToArray();
                                    // Slot 0 holds the Vci1 port's values and slot 1 holds Vci2's.
                                    // Both are then compared so a single value can be put on the
                                    // one VBox CAN port.
                                    BitTimingSetting[] baudRates = new BitTimingSetting[2];
                                    bool[] terminationEnabled = new bool[2];
                                    for (int i = 0; i < canHubModule.CanHub.Ports.Count; i++)
                                    {
                                        // Only VCI ports are read. They use the same
                                        // 3-byte-per-port layout as the hub-present branch.
                                        if (canHubModule.CanHub.Ports[i].PortType ==  CanPortType.Vci1 || canHubModule.CanHub.Ports[i].PortType == CanPortType.Vci2)
                                        {
                                            byte[] setting = settings.Skip(i * 3).Take(1).ToArray();
                                            CanBusSettings_t.CanHubPortSettings_t canHubPortSettings = (CanBusSettings_t.CanHubPortSettings_t)StructureFunctions.Create(setting, typeof(CanBusSettings_t.CanHubPortSettings_t));
                                            if (canHubModule.CanHub.Ports[i].PortType ==  CanPortType.Vci1)
                                            {
                                                baudRates[0] = calculator.BitTimingSetting = CanBaudRateCalculator.GetBaudRateKhz(canHubModule.CanHub.CanChip, canHubModule.CanHub.ClockRateMhz,
                                                    settings.Skip(1 + (i * 3)).Take(1).ToArray()[0],
                                                    settings.Skip(2 + (i * 3)).Take(1).ToArray()[0]);
                                                terminationEnabled[0] = canHubPortSettings.TerminationEnabled;
                                            }
                                            else
                                            {
                                                baudRates[1] = calculator.BitTimingSetting = CanBaudRateCalculator.GetBaudRateKhz(canHubModule.CanHub.CanChip, canHubModule.CanHub.ClockRateMhz,
                                                    settings.Skip(1 + (i * 3)).Take(1).ToArray()[0],
                                                    settings.Skip(2 + (i * 3)).Take(1).ToArray()[0]);
                                                terminationEnabled[1] = canHubPortSettings.TerminationEnabled;
                                            }
                                        }
                                    }
                                    // Check the baud rates are the same
                                    if (baudRates[0].Btr[0] == baudRates[1].Btr[0] && baudRates[0].Btr[1] == baudRates[1].Btr[1])
                                    {
                                        canModule.VBoxCan.BitTimingSetting = new BitTimingSetting(baudRates[0].Btr[0], baudRates[0].Btr[1],baudRates[0].BaudRateKHz);
                                    }
                                    else
                                    {
                                        // Seek the user to decide which is the most suitable
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            RcfCanBaudRateSelection dialog = new RcfCanBaudRateSelection();
                                            dialog.AvailableChoices = new List<string>(2) { FormatBaudRate(baudRates[0].BaudRateKHz), FormatBaudRate(baudRates[1].BaudRateKHz) };
                                            dialog.Information = BaseModulesResources.PleaseSelectVciCanBaudRate;
                                            if (dialog.ShowDialog().Value)
                                            {
                                                // The chosen index comes from IndexOf on the choice
                                                // strings. If both rates format to the same text,
                                                // IndexOf returns 0 and Vci1's BTRs are used. The
                                                // timing is recalculated for the VBox's chip and
                                                // clock.
                                                canModule.VBoxCan.BitTimingSetting = CanBaudRateCalculator.GetBaudRateKhz(canModule.VBoxCan.CanChipType, canModule.VBoxCan.ClockRateMhz,
                                                    baudRates[dialog.AvailableChoices.IndexOf(dialog.SelectedChoice)].Btr[0],
                                                    baudRates[dialog.AvailableChoices.IndexOf(dialog.SelectedChoice)].Btr[1]);
                                            }
                                        });
                                    }

                                    // Check the termination is the same
                                    if (terminationEnabled[0] == terminationEnabled[1])
                                    {
                                        // Matching VCI terminations set or clear CanVciTerminated
                                        // without asking the user.
                                        if (terminationEnabled[0])
                                        {
                                            canModule.VBoxCan.ActiveTermination |= CanTermination.CanVciTerminated;
                                        }
                                        else
                                        {
                                            canModule.VBoxCan.ActiveTermination &= ~CanTermination.CanVciTerminated;
                                        }
                                    }
                                    else
                                    {
                                        // Seek the user to decide which is the most suitable
                                        try
                                        {
                                            Application.Current.Dispatcher.Invoke(() =>
                                            {
                                                RcfCanBaudRateSelection dialog = new RcfCanBaudRateSelection();
                                                dialog.AvailableChoices = new List<string>(2) { BaseModulesResources.Enabled, BaseModulesResources.Disabled };
                                                dialog.Information = string.Format(BaseModulesResources.PleaseSelectSerPortTermination, BaseModulesResources.RS232Port);
                                                if (dialog.ShowDialog().Value)
                                                {
                                                    // Choice 0 is Enabled, which sets CanVciTerminated.
                                                    // Disabled clears it, and cancelling leaves it
                                                    // unchanged.
                                                    if (dialog.AvailableChoices.IndexOf(dialog.SelectedChoice) == 0)
                                                    {
                                                        canModule.VBoxCan.ActiveTermination |= CanTermination.CanVciTerminated;
                                                    }
                                                    else
                                                    {
                                                        canModule.VBoxCan.ActiveTermination &= ~CanTermination.CanVciTerminated;
                                                    }
                                                }
                                            });
                                        }
                                        catch (Exception e)
                                        {
                                            // Any exception from showing the dialog is reported
                                            // with its message and all inner messages, one per
                                            // line. Termination then stays as it was.
                                            StringBuilder builder = new StringBuilder();

                                            while (e != null)
                                            {
                                                builder.AppendLine(e.Message);
                                                e = e.InnerException;
                                            }
                                            System.Windows.MessageBox.Show(builder.ToString());
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An older CAN RCF - pre-hub
                            // Do nothing as the baud rate and termination were already set above
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Loads the settings associated with a CAN box.
        /// </summary>
        /// <param name="module"></param>
        /// <param name="rcfLoaded"></param>
        private void LoadCan(MelmevoModule module, FileRoutines.RcfFile.RcfLoaded rcfLoaded, List<Tuple<int, int>> channelMapping = null)
        {
            // Applies two parts of the file's CAN settings. First, VBox output identifiers are
            // matched by DefaultIdentifier. Second, CAN pass-through channels are loaded, but only
            // for a SpeedSensorModule that is also ICanPassThrough. Source channels are resolved
            // through channelMapping, with a separate lookup for IVBoxApi units and for others.
            // Modules that are not IVBoxCanOutput are left untouched.
            IVBoxCanOutput canModule = module as IVBoxCanOutput;

            if (canModule != null)
            {
                RcfCanSettings canSettings = rcfLoaded.CanSettings;

                #region CAN Identifiers - outputs on vBox

                if (canSettings.CanTxIdentifiers != null && canSettings.CanTxIdentifiers.Count > 0)
                {
                    // Each file identifier updates every output with the same DefaultIdentifier.
                    // If the file repeats a default identifier, the later entry wins.
                    foreach (CanTxIdentifier newCan in canSettings.CanTxIdentifiers)
                    {
                        foreach (var channel in canModule.VBoxCan.Output.Where(c => c.DefaultIdentifier == newCan.DefaultIdentifier))
                        {
                            channel.IsExtended = newCan.IsExtended;
                            channel.Identifier = newCan.Identifier;
                            channel.IsInUse = newCan.IsInUse;
                        }
                    }
                }

                #endregion

                #region CAN Pass Through

                if (canSettings.CanPassThrough != null)
                {
                    SpeedSensorModule speedSensorModule = module as SpeedSensorModule;
                    if (speedSensorModule != null)
                    {
                        ICanPassThrough canPassThroughModule = module as ICanPassThrough;

                        // Pass-through loads only when the module has at least as many channels as
                        // the file has entries; otherwise none are loaded. Module channels beyond
                        // the file's count keep their values.
                        if (canPassThroughModule?.CanPassThrough != null &&
                            canPassThroughModule.CanPassThrough.Channels.Count >= canSettings.CanPassThrough.Count)
                        {
                            for (int i = 0; i < canSettings.CanPassThrough.Count; i++)
                            {
                                // CAN Identifier loading
                                canPassThroughModule.CanPassThrough.Channels[i].IsExtended =
                                    canSettings.CanPassThrough[i].TxIdentifier.IsExtended;
                                canPassThroughModule.CanPassThrough.Channels[i].Identifier =
                                    canSettings.CanPassThrough[i].TxIdentifier.Identifier;
                                canPassThroughModule.CanPassThrough.Channels[i].IsInUse =
                                    canSettings.CanPassThrough[i].TxIdentifier.IsInUse;

                                // Source Channel loading
                                if (module is IVBoxApi)
                                {
                                    // An IVBoxApi unit must also be IAdasV2. If it is not,
                                    // NotImplementedException is thrown after channel i's
                                    // identifier fields were already written.
                                    if (!(module is IAdasV2))
                                    {
                                        throw new NotImplementedException(
                                            "RCF File - unit implements IVBoxApi but not IAdasV2, this is not supported.");
                                    }
                                    // The file's channel index is mapped through channelMapping,
                                    // turned into a Channel_t and then resolved against the
                                    // module's available channels. The same is done for Channel1.
                                    canPassThroughModule.CanPassThrough.Channels[i].Channel0 =
                                        AvailableChannel.GetAvailableChannelFromChannelInfo_t(
                                            speedSensorModule.AvailableChannels,
                                            AvailableChannel.GetChannel_tFromRcfChannelIndex(
                                                AvailableChannel.GetMappedChannel(canSettings.CanPassThrough[i].Channel0Index, channelMapping)));
                                    canPassThroughModule.CanPassThrough.Channels[i].Channel1 =
                                        AvailableChannel.GetAvailableChannelFromChannelInfo_t(
                                            speedSensorModule.AvailableChannels,
                                            AvailableChannel.GetChannel_tFromRcfChannelIndex(
                                                AvailableChannel.GetMappedChannel(canSettings.CanPassThrough[i].Channel1Index, channelMapping)));
                                }
                                else
                                {
                                    // For other units, the mapped index is cast to byte before
                                    // lookup, so values above 255 wrap; for example, 256 becomes
                                    // 0.
                                    canPassThroughModule.CanPassThrough.Channels[i].Channel0 =
                                        MelmevoModule.GetAvailableChannel(
                                            speedSensorModule.AvailableChannels,
                                            (byte) SpeedSensorModule.GetMappedChannelIndex(
                                                channelMapping, canSettings.CanPassThrough[i].Channel0Index));
                                    canPassThroughModule.CanPassThrough.Channels[i].Channel1 =
                                        MelmevoModule.GetAvailableChannel(
                                            speedSensorModule.AvailableChannels,
                                            (byte) SpeedSensorModule.GetMappedChannelIndex(
                                                channelMapping, canSettings.CanPassThrough[i].Channel1Index));
                                }
                            }
                        }
                    }
                }
                #endregion
            }
        }

        #endregion Load

    }

}
