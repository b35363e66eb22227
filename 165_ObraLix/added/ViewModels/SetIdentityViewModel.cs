using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Melmevo.Comms.Serial;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.Core;
using Melmevo.DataSource;

namespace ObraLix.ViewModels
{
    /// <summary>
    /// View model of <see cref="Views.SetIdentityView"/>: writes a unit's identity (unit type, sub
    /// type, serial number and, when asked, hardware revision) through its bootloader, and reads
    /// it back when asked to check it. An upgrade file that carries a serial number sets the
    /// identity through it too.
    /// </summary>
    internal class SetIdentityViewModel : ViewModelBase
    {
        private readonly ComPort port;
        private readonly Func<ComPort, List<MelmevoPort>> checkForUsbUnits;
        private readonly Action<string> setStatusText;
        private ModuleDefinition module;
        private SubTypeDefinition subType;
        private string serialNumber = string.Empty;
        private string pcbInformation = string.Empty;

        /// <param name="upgradeFileInfo">The upgrade file whose module and serial number are offered; may be null.</param>
        /// <param name="checkForUsbUnits">Finds the units connected over USB, to open the port of the one found; null to use the port as it is.</param>
        internal SetIdentityViewModel(ComPort port, UpgradeUnitInformation upgradeFileInfo, Func<ComPort, List<MelmevoPort>> checkForUsbUnits, Action<string> setStatusText)
        {
            this.port = port;
            this.checkForUsbUnits = checkForUsbUnits;
            this.setStatusText = setStatusText;
            module = upgradeFileInfo?.Module;
            if (upgradeFileInfo?.SerialList.Count > 0)
            {
                serialNumber = upgradeFileInfo.SerialList[0].ToString();
            }
            SetIdentityCommand = new RelayCommand(
                () => SetIdentity(port, Module, SubType?.Value ?? Module.DefaultSubType ?? 0, new StringBuilder(SerialNumber), true, false, true, GPSEngine.SX2, 65535, PcbInformation ?? string.Empty),
                () => Module != null && !string.IsNullOrEmpty(SerialNumber));
        }

        public IReadOnlyList<ModuleDefinition> Modules => Melmevo.Core.Modules.List;

        public ModuleDefinition Module
        {
            get => module;
            set
            {
                if (Set(ref module, value))
                {
                    RaisePropertyChanged(nameof(SubTypes));
                    RaisePropertyChanged(nameof(PcbInformationList));
                    SubType = null;
                }
            }
        }

        public IReadOnlyList<SubTypeDefinition> SubTypes => module?.SubTypes ?? new List<SubTypeDefinition>();

        public SubTypeDefinition SubType
        {
            get => subType;
            set
            {
                if (Set(ref subType, value))
                {
                    RaisePropertyChanged(nameof(PcbInformationList));
                }
            }
        }

        /// <summary>
        /// The main PCB revisions the unit may have: a CAN gateway's, a VIPS board's (by its sub
        /// type), an HD Lite's, an NTRIP modem's or an audible sensor's; none for other units.
        /// </summary>
        public IReadOnlyList<string> PcbInformationList
        {
            get
            {
                switch (module?.UnitType)
                {
                    case 102:
                        return CanGatewayPcbInformation.PcbInformation;
                    case 104:
                        return subType == null ? null : VipsPcbInformation.GetPcbInformation(subType);
                    case 105:
                        return HdLitePcbInformation.PcbInformation;
                    case 108:
                        return NtripModemPcbInformation.PcbInformation;
                    case 109:
                        return VboxAdasAudibleSensorPcbInformation.PcbInformation;
                    default:
                        return null;
                }
            }
        }

        public string PcbInformation
        {
            get => pcbInformation;
            set => Set(ref pcbInformation, value);
        }

        public string SerialNumber
        {
            get => serialNumber;
            set => Set(ref serialNumber, value);
        }

        public ICommand SetIdentityCommand { get; }

        /// <summary>
        /// Writes the identity: unlocks the unit, writes its unit type, sub type and serial number,
        /// then its hardware revision when setHardwareRevision is set, and with verify reads the
        /// identity back to compare. The GPS engine and the PCB information are for units that
        /// keep them in their unit information block, which this write leaves alone.
        /// </summary>
        internal bool SetIdentity(ComPort port, ModuleDefinition module, byte subType, StringBuilder serialNumber, bool verify, bool setHardwareRevision, bool showError, GPSEngine gpsEngine, int hardwareRevision, string pcbInformation)
        {
            if (!int.TryParse(serialNumber.ToString().Trim(), out int serial) || serial < 0)
            {
                setStatusText?.Invoke(Properties.Resources.FailedToSetSerialNumber);
                return false;
            }

            if (!port.IsOpen && checkForUsbUnits != null)
            {
                List<MelmevoPort> units = checkForUsbUnits(port);
                if (units.Count == 1)
                {
                    MainViewModel.OpenPort(port, module.UnitType, units[0].PortName);
                }
            }

            bool result = port.Str_Unlock(showError);
            if (!result)
            {
                setStatusText?.Invoke(Properties.Resources.MemoryUnlockFail);
                return false;
            }

            result = port.Str_SetSerial(module.UnitType, subType, serial, showError);
            if (result && setHardwareRevision)
            {
                result = port.Str_SetHardwareVersion(hardwareRevision, showError);
            }
            if (result && verify)
            {
                var unitInfo = new UnitInformation();
                result = port.Str_GetSerial(unitInfo, false, out _, showError)
                    && unitInfo.UnitType == module.UnitType && unitInfo.SubType == (char)subType && unitInfo.SerialNumber == serial;
            }

            setStatusText?.Invoke(result ? string.Empty : Properties.Resources.FailedToSetSerialNumber + Environment.NewLine + port.GetLastErrorCode());
            return result;
        }
    }
}
