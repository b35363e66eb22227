/*
 * Matches the module settings stored in an RCF file against the CAN modules that are actually
 * connected, then applies each matched setting. LoadExternalModulesVBoxApi drives the sequence. It
 * clears the CAN status flags and pairs settings with modules of the same unit type and serial
 * number. It then resolves settings whose module has a different serial number, asking the user
 * through a dialog where more than one pairing is possible. All passes share one list of (RCF
 * serial, module serial) pairs, so each pass sees the pairings made before it, and unpaired
 * settings and unconfigured modules are reported as text through a ref string.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.Core;
using System.Linq;
using Melmevo.Utilities;
using Melmevo.FileRoutines.AnalogueChannel;
using Melmevo.SerialBus;

namespace Melmevo.VBox.Setup
{
    public partial class RcfFile : BasePropertyChanged
    {
        private static int RobotSettingsVersion = 2;

        #region Module Configuration

        /// <summary>
        /// Runs through Dispatcher.Invoke, which blocks until the modal dialog closes. The dialog
        /// shows the setting's module name, its channels as "name (units)" and every contender's
        /// serial number. At most one pair is added, and only when the dialog returns true with a
        /// unit selected.
        /// </summary>
        private void LetUserSelectSettingsFromMutipleContenders(RcfExternalModule rcfSetting, IList<(int rcfSerialNumber, int moduleSerialNumber)> modulesToConfigure, IList<CanModule> contenders)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var module = Modules.List.FirstOrDefault(md => md.UnitType == rcfSetting.UnitType);
                MelmevoModule.GetExternalModuleDisplayName(module, out string group, out string name);
                List<string> channels = new List<string>();
                foreach (RcfInternalVciChannel channel in rcfSetting.Data.Channels)
                {
                    channels.Add(channel.Name + " (" + channel.Units + ")");
                }
                List<string> contendersSerialNumber = new List<string>();
                foreach (CanModule contender in contenders)
                {
                    contendersSerialNumber.Add(contender.SerialNumber.ToString());
                }
                RcfUnitSelection unitSelection = new RcfUnitSelection()
                {
                    UnitNotFoundDescription = name,
                    UnitNotFoundSerialNumber = rcfSetting.SerialNumber,
                    UnitNotFoundChannels = channels,
                    UnitsAvailableForSelection = contendersSerialNumber
                };
                if (unitSelection.ShowDialog().Value && unitSelection.SelectedUnit != null)
                {
                    // A pair is added only if the selected text equals some contender's serial
                    // string; the break stops duplicates, and the parsed selection becomes the
                    // module serial.
                    foreach (CanModule matchingContender in contenders.Where(c => string.Equals(c.SerialNumber.ToString(), unitSelection.SelectedUnit)))
                    {
                        modulesToConfigure.Add((rcfSetting.SerialNumber, int.Parse(unitSelection.SelectedUnit)));
                        break;
                    }
                }
            }));
        }

        /// <summary>
        /// Builds one report line per setting that ended up without a pair, but only for settings
        /// that have a channel flagged in bit 0x80 of its Status.
        /// </summary>
        private StringBuilder GetModuleInfo(IList<RcfExternalModule> externalModuleSettings, IList<(int RcfSerialNumber, int ModuleSerialNumber)> modulesToConfigure)
        {
            StringBuilder moduleInfo = new StringBuilder();

            // Settings with unit type 100 never appear in the report.
            foreach (var rcfSetting in externalModuleSettings.Where(s => s.UnitType != 100))
            {
                (int RcfSerialNumber, int ModuleSerialNumber) setting = modulesToConfigure.DefaultIfEmpty((RcfSerialNumber: 0, ModuleSerialNumber: 0)).FirstOrDefault(c => c.RcfSerialNumber == rcfSetting.SerialNumber);
                // DefaultIfEmpty covers an empty list and FirstOrDefault covers no match; both
                // yield (0, 0), which is read here as "this setting was not paired".
                if (setting.RcfSerialNumber == 0 && setting.ModuleSerialNumber == 0)
                {
                    bool headerAdded = false;
                    // The loop always ends after its first flagged channel, so a setting gives at
                    // most one line, and a setting with no flagged channel gives none.
                    foreach (RcfInternalVciChannel channel in rcfSetting.Data.Channels.Where(c => (c.Status & 128) == 128))
                    {
                        string name = "";

                        // Serial numbers 30006 and 30007 take fixed resource names; any other
                        // serial is named through the unit-type lookup in Modules.List.
                        switch (rcfSetting.SerialNumber)
                        {
                            case 30006:
                                name = Properties.BaseModulesResources.SerialImu;
                                break;
                            case 30007:
                                name = Properties.BaseModulesResources.ImuAttitude;
                                break;
                            default:
                                var module = Modules.List.FirstOrDefault(md => md.UnitType == rcfSetting.UnitType);
                                MelmevoModule.GetExternalModuleDisplayName(module, out string group, out name);
                                break;
                        }

                        if (headerAdded)
                        {
                            break;
                        }

                        headerAdded = true;
                        moduleInfo.AppendLine(string.Format(Properties.BaseModulesResources.RcfModuleSettingsNotAppled, name, rcfSetting.SerialNumber));
                        break;
                    }
                }
            }

            return moduleInfo;
        }

        /// <summary>
        /// Unit types 0x0B, 0x23 and 0x07 are never expected to take RCF settings. Any other type
        /// needs configuration only when Helper accepts its serial number.
        /// </summary>
        private bool ModuleRequiresConfiguration(short unitType, uint serialNumber)
        {
            switch (unitType)
            {
                case 0x0B:
                case 0x23:
                case 0x07:
                    return false;
                default:
                    return Helper.IsSerialNumberValid(serialNumber, out _);
            }
        }

        /// <summary>
        /// Extends the unpaired-settings report with a line for each connected module that needed
        /// configuration but received no pair.
        /// </summary>
        private void CheckAllConnectedModulesHaveBeenConfigured(IList<RcfExternalModule> externalModuleSettings, IList<CanBaseModule> modules, IList<(int RcfSerialNumber, int ModuleSerialNumber)> modulesToConfigure, ref string externalModuleInformation)
        {
            StringBuilder moduleInfo = GetModuleInfo(externalModuleSettings, modulesToConfigure);
            // Only modules with ModuleStatus 0 are checked, and each one is looked up by module
            // serial, the reverse of the lookup used for settings.
            foreach (CanBaseModule can in modules.Where(c => c.ModuleStatus == 0 && ModuleRequiresConfiguration(c.UnitType, (uint)c.SerialNumber)))
            {
                (int RcfSerialNumber, int ModuleSerialNumber) setting = modulesToConfigure.DefaultIfEmpty((RcfSerialNumber: 0, ModuleSerialNumber: 0)).FirstOrDefault(c => c.ModuleSerialNumber == can.SerialNumber);
                if (setting.RcfSerialNumber == 0 && setting.ModuleSerialNumber == 0)
                {
                    var module = Modules.List.FirstOrDefault(md => md.UnitType == can.UnitType);
                    MelmevoModule.GetExternalModuleDisplayName(module, out _, out string name);
                    moduleInfo.AppendLine(string.Format(Properties.BaseModulesResources.ModuleNotConfiguredFromRcfFile, name, can.SerialNumber));
                }
            }

            // When there is nothing to report, the ref string is left as the caller passed it.
            if (moduleInfo.Length > 0)
            {
                externalModuleInformation = moduleInfo.ToString();
            }
        }

        /// <summary>
        /// For each setting, gathers modules of the same unit type but a different serial. With
        /// exactly one contender that fits exactly one setting, the pair is made directly;
        /// otherwise the user decides. A setting with zero contenders stays unpaired.
        /// </summary>
        private void CheckRcfForMatchingUnitTypeAndDifferentSerialNumber(IList<RcfExternalModule> externalModuleSettings, IList<CanBaseModule> modules, IList<(int RcfSerialNumber, int ModuleSerialNumber)> modulesToConfigure)
        {
            (List<CanModule> Contenders, List<RcfExternalModule> PossibleSettings) contenderCheck = (new List<CanModule>(), new List<RcfExternalModule>());
            foreach (RcfExternalModule rcfSetting in externalModuleSettings)
            {
                GetContendersForMatchingUnitTypeAndDifferentSerialNumber(rcfSetting, modules, modulesToConfigure, contenderCheck.Contenders);
                if (contenderCheck.Contenders.Count == 1)
                {
                    contenderCheck.PossibleSettings = GetPossibleSettings(externalModuleSettings, modulesToConfigure, contenderCheck.Contenders);
                    if (contenderCheck.PossibleSettings.Count == 1)
                    {
                        //The Contender has not been previously set for a different device and this is the only possible option for it
                        modulesToConfigure.Add((rcfSetting.SerialNumber, contenderCheck.Contenders[0].SerialNumber));
                    }
                    else
                    {
                        //The contender has not been previously set for a different device, but there are multiple options for it to be the contender for.
                        //Get the user to choose
                        LetUserSelectSettingsFromOneContender(rcfSetting, modulesToConfigure, contenderCheck.Contenders[0], contenderCheck.PossibleSettings);
                    }
                }
                else if (contenderCheck.Contenders.Count > 1)
                {
                    //There is more than one contender for the rcfSetting module. Multiple modules of the same UnitType. Get the user to choose
                    LetUserSelectSettingsFromMutipleContenders(rcfSetting, modulesToConfigure, contenderCheck.Contenders);
                }

                // The same list is handed to the contender lookup for every setting, so clearing
                // it keeps one setting's contenders from counting toward the next.
                contenderCheck.Contenders.Clear();
            }
        }

        /// <summary>
        /// Does nothing when moduleSupport is null, so the ref string is then left unchanged.
        /// </summary>
        private void LoadExternalModulesVBoxApi(IVBoxApi vboxApi, ISupportsMelmevoCanModules moduleSupport, List<RcfExternalModule> externalModuleSettings, List<RcfExternalModule> internalVciSettings, ref string externalModuleInformation)
        {
            if (moduleSupport != null)
            {
                ClearAllCanStatusFlags(moduleSupport.CanModules.Modules);
                // Pre-sized to the number of settings, since each setting is paired at most once
                // by the passes below.
                List<(int rcfSerialNumber, int moduleSerialNumber)> modulesToConfigure = new List<(int rcfSerialNumber, int moduleSerialNumber)>(externalModuleSettings.Count);
                // Exact matches are found first so that the different-serial pass and the report
                // both see them as already paired.
                CheckRcfForMatchingUnitTypeAndSerialNumber(externalModuleSettings, moduleSupport.CanModules.Modules, modulesToConfigure);
                CheckRcfForMatchingUnitTypeAndDifferentSerialNumber(externalModuleSettings, moduleSupport.CanModules.Modules, modulesToConfigure);
                CheckAllConnectedModulesHaveBeenConfigured(externalModuleSettings, moduleSupport.CanModules.Modules, modulesToConfigure, ref externalModuleInformation);
                // Applies each pair by configuring every connected module with the pair's module
                // serial with the data of every setting that has the pair's RCF serial.
                foreach (var moduleAndSetting in modulesToConfigure)
                {
                    foreach (CanBaseModule module in moduleSupport.CanModules.Modules.Where(m => m.SerialNumber == moduleAndSetting.moduleSerialNumber))
                    {
                        foreach (RcfExternalModule rcfModule in externalModuleSettings.Where(ext => ext.SerialNumber == moduleAndSetting.rcfSerialNumber))
                        {
                            ConfigureModule(module as CanModule, rcfModule.Data);
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Rates under 1000 keep two decimals and larger rates are rounded to whole numbers, so 500
        /// gives "500.00" and 1000.6 gives "1001", each followed by the Kbps unit text.
        /// </summary>
        static internal string FormatBaudRate(double baudRate)
        {
            return (baudRate < 1000 ? baudRate.ToString("0.00") : baudRate.ToString("0")) + " " + Properties.BaseModulesResources.Kbps;
        }

        /// <summary>
        /// Only sets bits and never clears them; index 3 ORs in 8. Because the operand is long, C#
        /// masks the shift count to its low six bits.
        /// </summary>
        static internal void SetBit(bool isSet, byte index, ref long data)
        {
            if (isSet)
            {
                data |= 1L << index;
            }
        }

        /// <summary>
        /// True only for unit type 0x23 with serial 99991 or 99992. Unit type 0x23 is also one that
        /// ModuleRequiresConfiguration excludes.
        /// </summary>
        static internal bool IsCanHubVci2(byte unitType, int serialNumber)
        {
            return unitType == 0x23 && (serialNumber == 99991 || serialNumber == 99992);
        }
    }
}
