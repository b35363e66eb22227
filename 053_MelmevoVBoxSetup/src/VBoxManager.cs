/*
 * Configures an attached manager unit whose settings are a five-byte EEPROM image, read from and
 * written to the device over a serial port and addressed by serial number. ReadVBoxManagerData
 * replaces the model and drops the Data wrapper, so the next read of Data wraps the new model.
 * Edits made through the wrapper set IsModified, except while a read or write has _initialising
 * set. The write paths send the image back and clear IsModified only when the port reports
 * success. BeginEdit, CancelEdit and EndEdit keep a byte copy of the image so that edits can be
 * rolled back.
 */
using System.IO.Ports;
using System;
using System.Collections.Generic;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Comms.Serial;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class VBoxManager.
    /// </summary>
    public partial class VBoxManager : CanBaseModule
    {
        #region Fields
        
        /// <summary>
        /// The model
        /// </summary>
        private VBoxManagerModel _model;

        /// <summary>
        /// The backup model
        /// </summary>
        private VBoxManagerModel _backupModel;
        
        /// <summary>
        /// The port
        /// </summary>
        private ComPort _port;

        /// <summary>
        /// Backing field for Data. Only a wrapper created by the Data getter gets the handler that
        /// sets IsModified.
        /// </summary>
        private VBoxManagerData data;
        #endregion

        /// <summary>
        /// Fetches then Writes data to module
        /// </summary>
        internal override void WriteDataToModule()
        {
            // Nothing is sent while another write is in progress or when there are no unsent
            // changes.
            if (!IsBusy && IsModified)
            {
                IsBusy = true;

                // If the port reports failure, IsModified stays true, so the changes remain
                // pending and the write command stays available.
                if (this._port.VBoxManagerWriteData(this.SerialNumber, this._model.Eeprom.StructureToByteArray()))
                {
                    this.IsModified = false;
                }

                IsBusy = false;
            }
        }
        
        /// <summary>
        /// Writes the data to module VBox API.
        /// </summary>
        /// <exception cref="NotSupportedException"></exception>
        internal override void WriteDataToModuleVboxApi()
        {
            // Writes for this module go through the serial path in WriteDataToModule instead.
            throw new NotSupportedException();
        }

        /// <summary>
        /// The setter raises a change for CanExecuteWriteChannelSettings on every assignment, so
        /// the write command's availability is re-checked whenever the pending state is set.
        /// </summary>
        public bool IsModified
        {
            get
            {
                return this._isModified;
            }

            private set
            {
                this._isModified = value;
                this.RaisePropertyChanged(nameof(this.CanExecuteWriteChannelSettings));
            }
        }
        #region Constructors

        /// <summary>
        /// The stored port is used by both write paths and by the command check, while reading uses
        /// the port passed to ReadVBoxManagerData.
        /// </summary>
        public VBoxManager(EventHandler<ReadWriteCanChannelEventArgs> readWriteChannelData, MelmevoModule VBox, CanModulesDefinition canModuleDefinition, ComPort port, Action checkLogEnabledStatus, Func<CanModuleChannel, bool> isLoggingEnabled) :
            base(readWriteChannelData, VBox, canModuleDefinition.SerialNumber, (short)canModuleDefinition.UnitType, canModuleDefinition.ExtraInformation, ModuleStatus.Detected, checkLogEnabledStatus, isLoggingEnabled)
        {
            this._port = port;
        }
        #endregion

        #region Public Methods

        public VBoxManagerData Data
        {
            get
            {
                // The wrapper is created lazily over the model that is current at that moment.
                // Once created, it keeps that reference until a later read replaces the model and
                // discards the wrapper.
                if (this.data == null)
                {
                    this.data = new VBoxManagerData(this._model);
                    // Any setting changed through the wrapper marks the manager modified, but not
                    // while a read or write has _initialising set.
                    data.PropertyChanged += (s, e) =>
                    {
                        if (!_initialising)
                        {
                            IsModified = true;
                        }
                    };
                }

                return this.data;
            }

            set
            {
                this.data = value;
                this.RaisePropertyChanged(nameof(this.Data));
            }
        }

        /// <summary>
        /// Reads the VBox Manager data.
        /// </summary>
        /// <param name="port">The port.</param>
        public void ReadVBoxManagerData(ComPort port)
        {
            // The flag is set before the reload so that change notifications raised while
            // rebinding to the new data do not mark the manager modified.
            this._initialising = true;
            var rawData = new List<byte>();

            // If the device does not respond, the previous model and wrapper are kept unchanged.
            if (port.VBoxManagerReadData(this.SerialNumber, rawData))
            {
                //device has responded
                this._model = new VBoxManagerModel(rawData.ToArray());
                // The old wrapper still refers to the previous model, so it is dropped rather than
                // reused.
                this.data = null;
                this.RaiseAllPropertiesChanged();
            }

            this._initialising = false;
        }

        /// <summary>
        /// Writes the VBox Manager data.
        /// </summary>
        /// <param name="port">The port.</param>
        public void WriteVBoxManagerData(ComPort port)
        {
            this._initialising = true;
            // Unlike WriteDataToModule, this write does not check IsBusy or IsModified first.
            if (_port.VBoxManagerWriteData(this.SerialNumber, this._model.Eeprom.StructureToByteArray()))
            {
                this.IsModified = false;
            }

            this._initialising = false;
        }

        public override void BeginEdit()
        {
            if (!this.IsEditing)
            {
                // The snapshot is rebuilt from the serialized bytes, so later edits to the live
                // model do not reach it. A repeated BeginEdit while already editing keeps the
                // first snapshot.
                this._backupModel = new VBoxManagerModel(this._model.Eeprom.StructureToByteArray());
                this.IsEditing = true;
            }
        }

        public override void CancelEdit()
        {
            if (this.IsEditing)
            {
                // EepromDefinition is a struct, so this copies the saved bytes back by value.
                // IsEditing stays true, so cancelling again restores the same snapshot.
                this._model.Eeprom = this._backupModel.Eeprom;
            }
        }

        public override void EndEdit()
        {
            if (this.IsEditing)
            {
                this._backupModel = new VBoxManagerModel(new byte[0]);
                this.IsEditing = false;
            }
        }
        #endregion

        #region Protected Methods
        protected override bool CanExecuteWriteChannelSettings(object param)
        {
            // Writing is offered only when no write is running, there are unsent changes and the
            // port is open.
            return !IsBusy && IsModified && this._port.IsOpen;
        }

        protected override void ExecuteWriteChannelSettings(object param)
        {
            CanBaseModuleExtensions.GetWriteDataToModule(this).Invoke();
        }

        #endregion

        #region Fields

        private bool _isModified;
        private bool _initialising;
        #endregion

        /// <summary>
        /// Each property maps one EEPROM byte to an enum or a flag. A getter returns a default when
        /// the stored byte is not a defined member of its enum, and leaves the byte untouched until
        /// a setter writes it.
        /// </summary>
        public class VBoxManagerData : BasePropertyChanged
        {
            private VBoxManagerModel _model;

            internal VBoxManagerData(VBoxManagerModel model)
            {
                this._model = model;
            }
            public VBoxManagerSpeedUnits SpeedUnits
            {
                get
                {
                    // The byte is widened to int because Enum.IsDefined needs a value of the
                    // enum's underlying type.
                    return Enum.IsDefined(typeof(VBoxManagerSpeedUnits), (int)_model.Eeprom.VelocityUnits) ? (VBoxManagerSpeedUnits)_model.Eeprom.VelocityUnits : VBoxManagerSpeedUnits.KilometresPerHour;
                }

                set
                {
                    this._model.Eeprom.VelocityUnits = (byte)value;
                    this.RaisePropertyChanged(nameof(this.SpeedUnits));
                }
            }

            public VBoxManagerTimeBase TimeBase
            {
                get
                {
                    return Enum.IsDefined(typeof(VBoxManagerTimeBase), (int)_model.Eeprom.TimeBase) ? (VBoxManagerTimeBase)_model.Eeprom.TimeBase : VBoxManagerTimeBase.Six;
                }

                set
                {
                    this._model.Eeprom.TimeBase = (byte)value;
                    this.RaisePropertyChanged(nameof(this.TimeBase));
                }
            }

            public VBoxManagerSpeedRange SpeedRange
            {
                get
                {
                    return Enum.IsDefined(typeof(VBoxManagerSpeedRange), (int)_model.Eeprom.VelocityRange) ? (VBoxManagerSpeedRange)_model.Eeprom.VelocityRange : VBoxManagerSpeedRange.ZeroToTen;
                }

                set
                {
                    this._model.Eeprom.VelocityRange = (byte)value;
                    this.RaisePropertyChanged(nameof(this.SpeedRange));
                }
            }

            public bool GraphEnabled
            {
                get
                {
                    // Only 0x01 reads as enabled, and any other stored byte reads as false. The
                    // setter writes only 0x01 or 0x00.
                    return _model.Eeprom.DisplayMode == 0x01;
                }

                set
                {
                    this._model.Eeprom.DisplayMode = (byte)(value ? 0x01 : 0x00);
                    this.RaisePropertyChanged(nameof(this.GraphEnabled));
                }
            }

            /// <summary>
            /// Gets or sets the display direction.
            /// </summary>
            /// <value>
            /// The display direction.
            /// </value>
            public VBoxManagerDisplayDirection DisplayDirection
            {
                get
                {
                    return Enum.IsDefined(typeof(VBoxManagerDisplayDirection), (int)_model.Eeprom.DisplayDirection) ? (VBoxManagerDisplayDirection)_model.Eeprom.DisplayDirection : VBoxManagerDisplayDirection.RightHand;
                }

                set
                {
                    this._model.Eeprom.DisplayDirection = (byte)value;
                    this.RaisePropertyChanged(nameof(this.DisplayDirection));
                }
            }

            /// <summary>
            /// Every default goes through its setter, so each one raises a change, which marks the
            /// manager modified through the wrapper's handler.
            /// </summary>
            public void Reset()
            {
                this.SpeedUnits = VBoxManagerSpeedUnits.KilometresPerHour;
                this.TimeBase = VBoxManagerTimeBase.Six;
                this.SpeedRange = VBoxManagerSpeedRange.ZeroToTen;
                this.GraphEnabled = false;
                this.DisplayDirection = VBoxManagerDisplayDirection.RightHand;
            }
        }
    }
}
