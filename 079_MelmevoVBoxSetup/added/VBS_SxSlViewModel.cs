using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The base of the VBOX II SX / SL module (<see cref="VBoxIISxSl"/>): it holds the unit's settings
    /// memory image (<see cref="Model"/>), the GPS engine, which the SX / SL units configure through
    /// the receiver rather than the settings memory, and the image's read and write as the module base
    /// asks for them.
    /// </summary>
    public abstract class VBS_SxSlViewModel : SpeedSensorModule, IKalmanFilter
    {
        protected Model _model;
        private KalmanFilter kalmanFilter;

        protected VBS_SxSlViewModel(ModuleSetup moduleSetup, Assembly assembly)
            : base(moduleSetup, assembly)
        {
        }

        /// <summary>The unit's Kalman filter settings, from the settings memory image; a change recounts the log usage.</summary>
        public KalmanFilter KalmanFilter
        {
            get => this.kalmanFilter ?? (this.kalmanFilter = new KalmanFilter(this._model.eeprom.KalmanFilter, this.CalculateLogUsage));
            set
            {
                this.kalmanFilter = value;
                this.RaisePropertyChanged();
            }
        }

        public override GpsEngine Gps
        {
            get => this.gps ?? (this.gps = new GpsEngine(this, this.GetGpsRevisionCallBack, null));
            set
            {
                this.gps = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>The engine is recognised from the receiver's revision string (SX2i, SX2g, DF5, ...).</summary>
        public override GpsEngineType GetGpsRevision(out string gpsRevision) => GpsEngine.GetRevision(this, out gpsRevision);

        /// <summary>Something about the log rate has changed: the channels' log usage is counted again.</summary>
        protected void CalculateLogUsage()
        {
            VBoxModule.CalculateLogUsage(this.UnitType, this.Version, this as ILogging, this as IStandardChannels, this as ISupportsMelmevoCanModules, this as IInternalAnalogueToDigital, this);
        }

        /// <summary>Something about the serial rate has changed: the channels' serial usage is counted again.</summary>
        protected void CalculateSerialUsage()
        {
            VBoxModule.CalculateSerialUsage(this.UnitType, this as ILogging, this as IStandardChannels, this as ISupportsMelmevoCanModules, this as IInternalAnalogueToDigital, this as IAdasV2);
        }

        public override List<byte> GetEepromDataAsByteList() => StructureFunctions.StructureToByteArray(this._model.eeprom).ToList();

        protected override int GetEepromSize() => Marshal.SizeOf(typeof(Model.EepromDefinition));

        protected override void CreateModel(byte[] data)
        {
            this._model = new Model(data);
            this.CreateCopyOfOriginalEeprom(data);
        }

        public override void ReCreateModel(IEnumerable<byte> data)
        {
            this._model = new Model(data.ToArray());
        }
    }
}
