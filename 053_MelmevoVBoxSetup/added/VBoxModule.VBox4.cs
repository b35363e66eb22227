using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The modules of a settings file that a module sets up in the unit's modules (the later set-up
    /// core's form, as the VBOX 4 module, 091, asks it): each file module the filter takes is
    /// configured in the unit's module of its type, the one of its serial number among them.
    /// </summary>
    public abstract partial class VBoxModule
    {
        protected Dictionary<RecordId, (byte[] Module, List<byte[]> Channels)> GetModulesToConfigure(IReadOnlyCollection<(byte[] Module, List<byte[]> Channels)> rsfModules, bool disableUserDialoguePrompt,
            Func<(byte[] Module, List<byte[]> Channels), bool> isModuleToConfigure)
        {
            var modulesToConfigure = new Dictionary<RecordId, (byte[] Module, List<byte[]> Channels)>();
            var unitModules = (this as IVBoxApi)?.Modules;
            foreach (var rsfModule in rsfModules.Where(m => m.Module != null && isModuleToConfigure(m)))
            {
                var unitType = MelmevoSettingsFiles.GetUnitTypeFromModuleInfo(rsfModule.Module, false);
                var contenders = unitModules?.Where(m => m.UnitType == unitType && !modulesToConfigure.ContainsKey(m.VbbId)).Select(m => (m.VbbId, m.UnitType, m.SerialNumber)).ToList()
                    ?? new List<(RecordId, ushort, int)>();
                this.ConfigureRsfModule(rsfModule, contenders, null, modulesToConfigure).Wait();
            }

            return modulesToConfigure;
        }

        /// <summary>
        /// Takes the file module for the unit's module of the same serial number among the
        /// contenders; none found is reported for the module to handle.
        /// </summary>
        protected virtual Task<DeviceConfigurationResults?> ConfigureRsfModule((byte[] Module, List<byte[]> Channels) rsfModule, List<(RecordId Id, ushort UnitType, int SerialNumber)> contenders, List<byte[]> undeployedSlotCache,
            Dictionary<RecordId, (byte[] Module, List<byte[]> Channels)> modulesToConfigure)
        {
            var serialNumber = MelmevoSettingsFiles.GetSerialNumberFromModuleInfo(rsfModule.Module);
            var match = contenders.Where(c => c.SerialNumber == serialNumber).ToList();
            if (match.Count == 0)
            {
                return Task.FromResult<DeviceConfigurationResults?>(DeviceConfigurationResults.NoModuleFound);
            }

            modulesToConfigure[match[0].Id] = rsfModule;
            return Task.FromResult<DeviceConfigurationResults?>(DeviceConfigurationResults.Configured);
        }
    }
}
