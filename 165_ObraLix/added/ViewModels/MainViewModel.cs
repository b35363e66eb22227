using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Comms.Serial;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.Core;
using ObraLix.Messages;
using ObraLix.Update;

namespace ObraLix.ViewModels
{
    /// <summary>
    /// View model of the main window: the unit's port, the upgrade file read (RUF, STR or
    /// ".UPGRADE"), the update sent to the unit, the identity set, the debug security read or
    /// cleared, and the status line that all of them write to. A ".UPGRADE" file and a RUF file
    /// of hex records go to the unit's bootloader over the serial line (<see cref="Str"/>, which
    /// lays the records out as a flat image); a RUF file of a flat image (its checksum closing the
    /// 0x1E0 pages of 256 bytes) goes through a CAN adapter to the module's CAN bootloader
    /// (<see cref="CANBootloader"/>), which programs those pages.
    /// </summary>
    internal class MainViewModel : ViewModelBase
    {
        private string statusText = string.Empty;
        private string portName = string.Empty;
        private string fileName = string.Empty;
        private double progress;
        private UpgradeUnitInformation upgradeInformation;

        internal MainViewModel()
        {
            Port = new ComPort();
            SetIdentity = new SetIdentityViewModel(Port, null, CheckForUsbUnits, SetStatusText);
            Str.OnProgressChanged += OnProgressChanged;
            CANBootloader.OnProgressChanged += OnProgressChanged;
            LoadFileCommand = new RelayCommand(() => LoadFile(null));
            UpdateCommand = new RelayCommand(() => Update(), () => upgradeInformation != null);
            GetSecurityCommand = new RelayCommand(() => SetStatusText(Str.GetSecurity(Port, CheckForUsbUnits)));
            ClearSecurityCommand = new RelayCommand(() => SetStatusText(Str.ClearSecurity(Port, CheckForUsbUnits)));
        }

        public ComPort Port { get; }

        public SetIdentityViewModel SetIdentity { get; }

        public string StatusText
        {
            get => statusText;
            private set => Set(ref statusText, value);
        }

        /// <summary>The port the unit is on; the port's own name when left empty.</summary>
        public string PortName
        {
            get => portName;
            set => Set(ref portName, value);
        }

        public string FileName
        {
            get => fileName;
            private set => Set(ref fileName, value);
        }

        public double Progress
        {
            get => progress;
            private set => Set(ref progress, value);
        }

        /// <summary>True when the file read goes through a CAN adapter to a module's CAN bootloader.</summary>
        internal bool UsesCanBootloader =>
            upgradeInformation != null && upgradeInformation.StrData == null
            && !upgradeInformation.FileName.EndsWith(".UPGRADE", StringComparison.OrdinalIgnoreCase);

        internal UpgradeUnitInformation UpgradeInformation => upgradeInformation;

        public ICommand LoadFileCommand { get; }

        public ICommand UpdateCommand { get; }

        public ICommand GetSecurityCommand { get; }

        public ICommand ClearSecurityCommand { get; }

        internal void SetStatusText(string text)
        {
            StatusText = text;
            Messenger.Default.Send(new StatusTextMessage(text));
        }

        /// <summary>
        /// Reads an upgrade file (the open dialog asks for one when none is given); false with the
        /// reason in the status line when it is refused.
        /// </summary>
        internal bool LoadFile(string path)
        {
            UpgradeUnitInformation information = upgradeInformation;
            bool loaded = FileRoutines.Load(out string name, ref information, out string message, path);
            if (loaded)
            {
                upgradeInformation = information;
                FileName = name;
            }
            SetStatusText(message);
            return loaded;
        }

        /// <summary>
        /// Sends the file read to the unit; the error, or an empty string when the update worked.
        /// </summary>
        internal string Update()
        {
            string result;
            if (!Port.IsOpen && !OpenPort(Port, upgradeInformation.Module.UnitType, PortName))
            {
                result = Properties.Resources.FailedToFindUnit;
            }
            else if (UsesCanBootloader)
            {
                result = CANBootloader.Update(new UpgradeOptions(), upgradeInformation, Port);
            }
            else
            {
                result = Str.Update(new UpgradeOptions(), upgradeInformation, Port);
            }
            SetStatusText(string.IsNullOrEmpty(result) ? Properties.Resources.UpdateComplete : result);
            return result;
        }

        /// <summary>
        /// Opens the port (by name, or under the name it has when none is given) at the baud rate
        /// of the unit type's module.
        /// </summary>
        internal static bool OpenPort(ComPort port, byte unitType, string portName)
        {
            ModuleDefinition module = Modules.List.FirstOrDefault(m => m.UnitType == unitType);
            port.BaudRate = (SerialBaudRate)(module?.DefaultBaudRate ?? Modules.DefaultBaudRate);
            return string.IsNullOrEmpty(portName) ? port.Open() : port.Open(portName);
        }

        private static List<MelmevoPort> CheckForUsbUnits(ComPort port) => port.GetAllMelmevoUsbPorts();

        private void OnProgressChanged(object sender, UpdateProgressChangedEventArgs e)
        {
            StatusText = e.Status;
            Progress = e.TotalProgress;
        }
    }
}
