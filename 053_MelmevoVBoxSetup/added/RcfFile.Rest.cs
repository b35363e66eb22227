using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core;
using Melmevo.FileRoutines;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Loading a whole RCF file into a unit's module and saving one: the file is read with the
    /// data file routines' reader and each section it holds is handed to the section loaders
    /// beside this file; modules in the file are matched to the connected ones (asking the user
    /// where more than one could take the settings). Saving writes the file's header, the
    /// unit's options line and the robot section (the one section whose text the module can
    /// give: "robot - {version,noisy IMU,settings bytes as hex}").
    /// </summary>
    public partial class RcfFile
    {
        /// <summary>The version written in the header: the reader's newest settings version.</summary>
        private static string RcfVersionLine => "rcf 1.0.0.0." + FileRoutines.RcfFile.VBoxSettingsVersion.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Asks for the file to load (with the configuration file filters) and loads it.
        /// </summary>
        private void LoadRcfFile(MelmevoModule module, string fileName, bool isAdasUnit)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                var openFileDialog = new Microsoft.Win32.OpenFileDialog
                {
                    Filter = FileRoutines.Resources.AllConfigFilesFilter + "|" + FileRoutines.Resources.RsfFilter + "|" + FileRoutines.Resources.RcfFilter
                };
                if (openFileDialog.ShowDialog() != true)
                {
                    return;
                }
                fileName = openFileDialog.FileName;
                CurrentFilePath = fileName;
            }

            LoadRcfFile(module, fileName, CurrentFilePath, isAdasUnit);
        }

        /// <summary>
        /// Loads the file into the module; the path kept for saving is left as given (a file
        /// opened from outside the program does not become the file the settings are saved to).
        /// </summary>
        private void LoadRcfFile(MelmevoModule module, string fileName, string currentFilePath, bool isAdasUnit)
        {
            CurrentFilePath = currentFilePath;
            var rcfLoaded = FileRoutines.RcfFile.Load(module.UnitType, module.SubType, fileName, FileRoutines.RcfFile.AllSections);
            if (!rcfLoaded.Status.HasFlag(FileRoutines.RcfFile.FileStatus.Success))
            {
                if (rcfLoaded.Status != FileRoutines.RcfFile.FileStatus.Cancelled)
                {
                    Messenger.Default.Send(new WPF.Utilities.InformationMessage(BaseModulesResources.UnableToLoadConfigurationFile + Environment.NewLine + rcfLoaded.Status.LocalisedString(), BaseModulesResources.Information), "SlidingInformationMessage");
                }
                return;
            }

            if (!CheckExternalModuleConfigurationIsOK(module, rcfLoaded, out string error))
            {
                Messenger.Default.Send(new WPF.Utilities.InformationMessage(BaseModulesResources.UnableToLoadConfigurationFile + Environment.NewLine + error, BaseModulesResources.Information), "SlidingInformationMessage");
                return;
            }

            module.IsLoadingSettings = true;
            var sectionsNotLoaded = new StringBuilder();
            string externalModuleInformation = null;
            try
            {
                var sections = rcfLoaded.SectionsLoaded;
                List<Tuple<int, int>> channelMapping = null;
                if (sections.HasFlag(FileRoutines.RcfFile.FileSection.Can) || sections.HasFlag(FileRoutines.RcfFile.FileSection.InternalVci))
                {
                    LoadExternalModules(module, rcfLoaded.LogTelemMemoryDump, rcfLoaded.ExternalModulesMemoryDump, rcfLoaded.ExternalModules, rcfLoaded.InternalVciSettings, ref externalModuleInformation, out channelMapping);
                    LoadCanSettings(module, rcfLoaded, isAdasUnit);
                }
                if (sections.HasFlag(FileRoutines.RcfFile.FileSection.Gps))
                {
                    LoadGps(module, rcfLoaded.GpsSettings, ref sectionsNotLoaded, isAdasUnit);
                }
                if (sections.HasFlag(FileRoutines.RcfFile.FileSection.InternalAD))
                {
                    LoadInternalAtoD(module, rcfLoaded.InternalAtoDSettings);
                }
                if (sections.HasFlag(FileRoutines.RcfFile.FileSection.Adas))
                {
                    if (module is IAdasV2 adasV2 && module is IVBoxApi api)
                    {
                        LoadAdasV2(api, adasV2, rcfLoaded.AdasV2Settings, true);
                    }
                    else if (module is IAdas && !(module is IAdasV2))
                    {
                        LoadAdas(module, rcfLoaded.AdasSettings, rcfLoaded.AdasV2Settings, rcfLoaded.AdasModules, ref sectionsNotLoaded);
                        LoadAdasMode(module, rcfLoaded.AdasSettings, rcfLoaded.AdasV2Settings);
                        LoadAdasCanTxIdentifiers(module, rcfLoaded.AdasSettings);
                    }
                }
                if (sections.HasFlag(FileRoutines.RcfFile.FileSection.Robot) && module is IRobotSetup robot)
                {
                    LoadRobotSettings(robot, rcfLoaded.RobotSettings, ref sectionsNotLoaded, false);
                }
            }
            finally
            {
                module.IsLoadingSettings = false;
                module.IsBusy = false;
            }

            var message = new StringBuilder(BaseModulesResources.ConfigurationFileLoaded);
            message.AppendLine().Append(fileName);
            if (sectionsNotLoaded.Length > 0)
            {
                message.AppendLine().Append(sectionsNotLoaded);
            }
            if (!string.IsNullOrEmpty(externalModuleInformation))
            {
                message.AppendLine().Append(externalModuleInformation);
            }
            Messenger.Default.Send(new WPF.Utilities.InformationMessage(message.ToString(), BaseModulesResources.Information), "SlidingInformationMessage");
        }

        /// <summary>The file the settings were last loaded from or saved to (offered when saving).</summary>
        public string CurrentFilePath { get; private set; }

        /// <summary>
        /// Applies an RCF file's ADAS settings to a unit with the second ADAS generation: the
        /// smoothing, the reference (kept in radians as the unit holds it), the lines, the test
        /// direction heading reference and, when asked, the ADAS mode.
        /// </summary>
        private void LoadAdasV2(IVBoxApi apiModule, IAdasV2 adasV2Module, RcfAdasV2Settings settings, bool setMode)
        {
            var adas = adasV2Module.Adas;
            adas.SpeedThreshold = settings.SpeedThreshold;
            adas.SmoothingDistance = settings.SmoothingDistance;
            adasV2Module.Reference = new GEODETICpoint_t
            {
                LatRad = settings.Reference.Latitude,
                LngRad = settings.Reference.Longitude,
                Alt = settings.Reference.Altitude,
            };

            if (settings.Lines.HasValue && settings.Lines.Value.Lines != null)
            {
                adas.LineSettings.Lines.Clear();
                foreach (var line in settings.Lines.Value.Lines)
                {
                    adas.LineSettings.Lines.Add((line.Name, line.LaneDefinition));
                }
            }

            if (settings.VBoxTargets.HasValue)
            {
                adas.VBoxTargets.TestDirectionHeadingReference = settings.VBoxTargets.Value.TestDirectionHeadingReference;
            }

            if (setMode)
            {
                adas.CurrentAdasModeNewFormat = adas.InitializeCurrentMode(settings.Mode.HasValue ? (AdasMode_t.Modes)settings.Mode.Value : default(AdasMode_t.Modes), adas.TargetModeSettings);
            }
        }

        /// <summary>
        /// Applies the robot section ("version,noisy IMU,settings bytes as hex"); a section of a
        /// later version or that does not read is named in sectionsNotLoaded.
        /// </summary>
        private void LoadRobotSettings(IRobotSetup robotModule, string robotSettings, ref StringBuilder sectionsNotLoaded, bool fromRobotSetup)
        {
            string[] parts = (robotSettings ?? string.Empty).Split(',');
            if (parts.Length == 3
                && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int version)
                && version <= RobotSettingsVersion
                && parts[2].Length == System.Runtime.InteropServices.Marshal.SizeOf(typeof(Eeprom.RobotConfig_t)) * 2)
            {
                byte[] data = Enumerable.Range(0, parts[2].Length / 2).Select(i => byte.Parse(parts[2].Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)).ToArray();
                var settings = (Eeprom.RobotConfig_t)StructureFunctions.Create(data, typeof(Eeprom.RobotConfig_t));
                robotModule.OnRcfFileLoaded(settings, parts[1] == "1", fromRobotSetup);
            }
            else
            {
                sectionsNotLoaded.AppendLine("robot");
            }
        }

        /// <summary>The robot section's text for the module's settings.</summary>
        internal static string RobotSettingsText(IRobotSetup robotModule)
        {
            var (settings, isNoisyImu) = robotModule.GetRcfSettings();
            string hex = string.Concat(StructureFunctions.StructureToByteArray(settings).Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
            return string.Format(CultureInfo.InvariantCulture, "robot - {{{0},{1},{2}}}", RobotSettingsVersion, isNoisyImu ? 1 : 0, hex);
        }

        /// <summary>
        /// Asks for the file name (the file the settings came from is offered) and writes the
        /// file; the callback gets the result. adasOnly writes an ADAS settings file.
        /// </summary>
        private void SaveRcfFile(MelmevoModule module, Action<RcfFileEventArgs> onSettingsSaved, bool adasOnly)
        {
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = FileRoutines.Resources.RcfFilter,
                AddExtension = true,
                FileName = CurrentFilePath == null ? string.Empty : Path.GetFileName(CurrentFilePath),
            };
            if (saveFileDialog.ShowDialog() != true)
            {
                onSettingsSaved?.Invoke(new RcfFileEventArgs(RcfFileStatus.Cancelled, null));
                return;
            }

            onSettingsSaved?.Invoke(Save(module, saveFileDialog.FileName, adasOnly));
        }

        /// <summary>
        /// Writes the module's settings file: "rcf" version header, the sections saved, the unit's
        /// options line ("VBOX - {VB3 ...}", "VBox3iv3" for an ADAS unit) and the robot section.
        /// </summary>
        internal RcfFileEventArgs Save(MelmevoModule module, string fileName, bool adasOnly)
        {
            try
            {
                bool isAdasUnit = module.UnitType == 60 && module.SubType > 96;
                var lines = new List<string> { RcfVersionLine, "[Sections Saved]", adasOnly ? "ADAS Settings" : "VBOX Settings", string.Empty };
                if (adasOnly)
                {
                    lines.Add("[ADAS Options]");
                }
                else
                {
                    lines.Add("[VBOX Options]");
                    lines.Add(string.Format(CultureInfo.InvariantCulture, "VBOX - {{{0} {1} {2}}}", isAdasUnit ? "VBox3iv3" : "VB3i", module.SerialNumber, (char)module.SubType));
                }
                if (module is IRobotSetup robot)
                {
                    lines.Add(RobotSettingsText(robot));
                }

                File.WriteAllLines(fileName, lines);
                CurrentFilePath = fileName;
                return new RcfFileEventArgs(RcfFileStatus.Success, new FileInfo(fileName)) { SaveAdasSettingsOnly = adasOnly };
            }
            catch (IOException)
            {
                return new RcfFileEventArgs(RcfFileStatus.UnknownError, new FileInfo(fileName));
            }
            catch (UnauthorizedAccessException)
            {
                return new RcfFileEventArgs(RcfFileStatus.UnknownError, new FileInfo(fileName));
            }
        }

        /// <summary>
        /// Puts the settings the file holds for a module into the connected module: its extra and
        /// module data, and for each channel (in order) name, units, scale, offset, status, extra
        /// information and whether it is sent over serial.
        /// </summary>
        private void ConfigureModule(CanModule module, RcfInternalVci data)
        {
            if (module == null || data.Channels == null)
            {
                return;
            }

            if (data.ExtraData != null && data.ExtraData.Length > 0)
            {
                module.ExtraData = new System.Collections.ObjectModel.ObservableCollection<byte>(data.ExtraData);
            }
            if (data.ModuleData != null)
            {
                for (int i = 0; i < data.ModuleData.Length && i < module.ModuleData.Count; i++)
                {
                    module.ModuleData[i] = data.ModuleData[i];
                }
            }

            for (int i = 0; i < data.Channels.Length && i < module.Channels.Count; i++)
            {
                var setting = data.Channels[i];
                var channel = module.Channels[i];
                channel.Name = setting.Name;
                channel.Units = setting.Units;
                channel.Scale = setting.Scale;
                channel.Offset = setting.Offset;
                channel.Status = (short)setting.Status;
                channel.IsBeingSentOverSerial = setting.IsSendOverSerial;
                if (setting.ExtraInfo != null && setting.ExtraInfo.Length > 0)
                {
                    channel.SetExtraInformation(setting.ExtraInfo.Take(channel.ExtraInformation.Length).Select(v => (short)v).ToArray());
                }
            }
        }

        /// <summary>
        /// The connected CAN modules of the setting's unit type that could take it: detected, with
        /// another serial number, and not already paired with a setting.
        /// </summary>
        private void GetContendersForMatchingUnitTypeAndDifferentSerialNumber(RcfExternalModule rcfSetting, IList<CanBaseModule> modules, IList<(int RcfSerialNumber, int ModuleSerialNumber)> modulesToConfigure, List<CanModule> contenders)
        {
            if (modulesToConfigure.Any(m => m.RcfSerialNumber == rcfSetting.SerialNumber))
            {
                return;
            }

            contenders.AddRange(modules.OfType<CanModule>().Where(m => m.ModuleStatus == ModuleStatus.Detected
                && m.UnitType == rcfSetting.UnitType
                && m.SerialNumber != rcfSetting.SerialNumber
                && !modulesToConfigure.Any(c => c.ModuleSerialNumber == m.SerialNumber)));
        }

        /// <summary>
        /// The settings in the file that a contender could take: of its unit type and not paired
        /// with a module yet.
        /// </summary>
        private List<RcfExternalModule> GetPossibleSettings(IList<RcfExternalModule> externalModuleSettings, IList<(int RcfSerialNumber, int ModuleSerialNumber)> modulesToConfigure, IList<CanModule> contenders) =>
            externalModuleSettings.Where(s => contenders.Any(c => c.UnitType == s.UnitType) && !modulesToConfigure.Any(m => m.RcfSerialNumber == s.SerialNumber)).ToList();

        /// <summary>
        /// One connected module could take several of the file's settings: the user picks which
        /// (by the serial number the settings were saved from).
        /// </summary>
        private void LetUserSelectSettingsFromOneContender(RcfExternalModule rcfSetting, IList<(int rcfSerialNumber, int moduleSerialNumber)> modulesToConfigure, CanModule contender, List<RcfExternalModule> possibleSettings)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var module = Modules.List.FirstOrDefault(md => md.UnitType == contender.UnitType);
                MelmevoModule.GetExternalModuleDisplayName(module, out string group, out string name);
                var unitSelection = new RcfUnitSelection
                {
                    UnitNotFoundDescription = name,
                    UnitNotFoundSerialNumber = contender.SerialNumber,
                    UnitNotFoundChannels = contender.Channels.Select(c => c.Name + " (" + c.Units + ")").ToList(),
                    UnitsAvailableForSelection = possibleSettings.Select(s => s.SerialNumber.ToString(CultureInfo.InvariantCulture)).ToList(),
                };
                if (unitSelection.ShowDialog() == true && unitSelection.SelectedUnit != null)
                {
                    modulesToConfigure.Add((int.Parse(unitSelection.SelectedUnit, CultureInfo.InvariantCulture), contender.SerialNumber));
                }
            }));
        }
    }
}
