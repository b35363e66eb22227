using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Base of every module the set-up program talks to: the units it connects to
    /// (<see cref="MelmevoModule"/>, the modules that ModuleSetup imports) and the CAN modules behind
    /// them (<see cref="CanBaseModule"/>). It holds the unit type and sub type, the firmware
    /// version and the settings memory as it was read, and takes part in editing (begin, cancel,
    /// end). The firmware versions from which features are available are named here; the
    /// versions of the units' firmware are not in the tree, so the numbers are chosen.
    /// </summary>
    public abstract partial class BaseModule : BasePropertyChanged, IMelmevoModule, IEditableObject
    {
        public static readonly Version Vb3i8KEeprom = new Version(2, 0);
        public static readonly Version AdasMultiStaticPointModeAvailable = new Version(2, 5);
        public static readonly Version AdasThreeTargetModeAvailable = new Version(2, 6);
        public static readonly Version AdasUseNewSmoothing = new Version(2, 7);
        public static readonly Version DgpsMovingBaseSupported = new Version(2, 5);
        public static readonly Version DgpsRtcmV3Supported = new Version(2, 5);
        public static readonly Version SerialNumberInStandardChannelsSupported = new Version(2, 5);
        public static readonly Version TopnetSupported = new Version(2, 5);
        public static readonly Version VB3iSLSupportsIdentifiers0x313And0x314 = new Version(2, 5);
        public static readonly Version VB3iSupportsIdentifier0x314 = new Version(2, 5);
        public static readonly Version VB3iSupportsIdentifier0x322 = new Version(2, 6);
        public static readonly Version VB3iSupportsIdentifier0x323And0x324 = new Version(2, 6);

        private byte[] originalEeprom;
        private byte subType;
        private bool isBusy;
        private int serialNumber;

        /// <summary>The dispatcher of the thread the module was made on (the UI thread).</summary>
        public Dispatcher UiDispatcher { get; } = Dispatcher.CurrentDispatcher;

        public int SerialNumber
        {
            get => serialNumber;
            set
            {
                serialNumber = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>True while the module talks to the unit (the view shows it as busy).</summary>
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>The version details of the module's library (its software version).</summary>
        public Melmevo.Core.Updater.AssemblyInfo AssemblyInformation { get; protected set; }

        /// <summary>Whether the unit's GPS engine may be stopped while its settings are read or written.</summary>
        public virtual bool AllowsStoppingOfGpsEngine => true;

        /// <summary>True between <see cref="BeginEdit"/> and the end or cancel of the edit.</summary>
        public bool IsEditing { get; protected set; }

        /// <summary>Set when settings were written that the unit only takes after reloading its settings memory.</summary>
        public bool ReloadEepromRequired { get; set; }

        /// <summary>Tells bindings that every property may have changed.</summary>
        public void RaiseAllPropertiesChanged()
        {
            RaisePropertyChanged(string.Empty);
        }

        /// <summary>
        /// Shows a message box above every other window, on the UI thread, and returns the
        /// user's answer.
        /// </summary>
        public MessageBoxResult ShowMessageBoxAlwaysOnTop(string text, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            return UiDispatcher.Invoke(() => MessageBox.Show(text, caption, button, image, defaultResult, MessageBoxOptions.DefaultDesktopOnly));
        }

        /// <summary>Unit type, the high byte of the unit type codes the modules are exported for.</summary>
        public byte UnitType { get; protected set; }

        /// <summary>Sub type, the low byte of the unit type codes.</summary>
        public virtual byte SubType
        {
            get => subType;
            protected set => subType = value;
        }

        /// <summary>The module's firmware version.</summary>
        public virtual Version Version { get; protected set; } = new Version();

        public bool IsWritingToUnit { get; protected set; }

        public virtual void SetUnitInformation(short unitType, byte subType)
        {
            UnitType = (byte)(unitType & 0xFF);
            this.subType = subType;
        }

        public virtual byte[] GetOriginalEeprom() => originalEeprom;

        public virtual bool IsOriginalEepromNull => originalEeprom == null;

        public virtual void SetOriginalEeprom(byte[] data)
        {
            originalEeprom = data;
        }

        /// <summary>Puts the bytes into the settings memory read, from the given address on.</summary>
        public virtual void SetOriginalEeprom(int address, List<byte> data)
        {
            if (originalEeprom == null || originalEeprom.Length < address + data.Count)
            {
                byte[] larger = new byte[address + data.Count];
                originalEeprom?.CopyTo(larger, 0);
                originalEeprom = larger;
            }

            data.CopyTo(originalEeprom, address);
        }

        public virtual void CloseLogFile(bool showError, ComPort port)
        {
        }

        public virtual void RestartSerialComms(ComPort port)
        {
        }

        public virtual void RestartSerialCommsOnExit(ComPort port, bool isAppClosing, bool restartLogging = true)
        {
        }

        /// <summary>True once setup has told the module that it is disconnecting.</summary>
        public bool IsClosing { get; private set; }

        public virtual void SetIsClosing()
        {
            IsClosing = true;
        }

        public virtual void BeginEdit()
        {
        }

        public virtual void CancelEdit()
        {
        }

        public virtual void EndEdit()
        {
        }

        public virtual void Dispose()
        {
            this.DisposeOfThis();
        }
    }
}
