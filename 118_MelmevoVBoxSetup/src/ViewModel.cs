/*
 * Connects the packed EEPROM model to the setup framework for one unit type. CreateModel builds
 * the model from downloaded bytes, GetEepromDataAsByteList and GetEepromSize turn it back into
 * bytes, and BeginEdit, CancelEdit and EndEdit keep a byte-built backup for undo. OutputConfigure
 * is created lazily from the model's frequency and analogue settings. Its apply callback writes
 * them back into the model and uploads them unless a group write is in progress. GPS engine
 * detection tries one receiver family first, then falls back to another and reads the revision
 * from the port.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.Core.Html;
using Melmevo.Setup.ModulesContract;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    [MelmevoModule(UnitType = new short[] { 3754 })]
    public partial class ViewModel : MelmevoGpsModule, IOutputConfigure, IDebugMode
    {
        // Null until CreateModel runs, so most members here need the EEPROM to have been loaded
        // first.
        private Model model;
        // Snapshot taken at BeginEdit; it is replaced, not cleared to null, at EndEdit.
        private Model backupModel;
        private OutputConfigure outputConfigure;

        [ImportingConstructor]
        public ViewModel([Import("ModuleSetup")]ModuleSetup moduleSetup)
            : base(moduleSetup)
        {
        }

        public override Version Version
        {
            get
            {
                return GetVersion(model.eeprom.EepromVersionString);
            }
        }

        public override GpsEngine Gps
        {
            get
            {
                // Created on first use and stored through the setter, so the first access also
                // raises the property-changed notification.
                return gps ?? (Gps = new GpsEngine(this, GetGpsRevisionCallBack, null));
            }

            set
            {
                gps = value;
                RaisePropertyChanged(() => Gps);
            }
        }

        // If the first detection reports Unknown, the engine type is fixed to the fallback and
        // only the revision string is read from the port.
        public override GpsEngineType GetGpsRevision(out string gpsRevision)
        {
            GpsEngineType gpsEngineType = Javad.GetRevision(this, out gpsRevision);
            if (gpsEngineType == GpsEngineType.Unknown)
            {
                gpsEngineType = GpsEngineType.NovAtelOem617D;
                gpsRevision = Port.GetGpsRevision();
            }

            return gpsEngineType;
        }

        public override void BeginEdit()
        {
            // Store a "clean" copy of Setup Data
            if (IsEditing == false)
            {
                // Rebuilds the backup from a byte image instead of copying the struct directly. A
                // direct struct copy would share the array fields with the working model.
                backupModel = new Model(StructureFunctions.StructureToByteArray(model.eeprom));
                IsEditing = true;
            }
        }

        public override void CancelEdit()
        {
            // If we have a backup, the data is changed....
            if (IsEditing)
            {
                // Passes both by reference so the base overload can swap or restore the working
                // model from the backup.
                CancelEdit(ref model, ref backupModel);
            }
        }

        public override void EndEdit()
        {
            // Clear the backup
            if (IsEditing)
            {
                // Leaves backupModel non-null, so ApplyOutputConfigureChanges will still update it
                // after editing has ended.
                backupModel = new Model(new byte[0]);
                IsEditing = false;
            }
        }

        public OutputConfigure OutputConfigure
        {
            get
            {
                // Built once from the settings current at first access. A model reloaded later is
                // not reflected here unless the property is reassigned.
                return outputConfigure ?? (outputConfigure = new OutputConfigure(ApplyOutputConfigureChanges, this, model.eeprom.OutputConfigureFrequencySettings, model.eeprom.OutputConfigureAnalogueSettings, false));
            }

            set
            {
                outputConfigure = value;
                RaisePropertyChanged(() => OutputConfigure);
            }
        }

        public bool StartStopTestMode(bool startTest)
        {
            return OutputConfigure.EnterTestMode(Port, startTest, this, false);
        }

        public bool SetTestValue(double value)
        {
            return OutputConfigure.SetFrequencyOutputDebugVelocity(Port, value);

        }

        // Merges the editor's changes into the model before any upload. During a group write it
        // returns true without contacting the unit.
        public bool ApplyOutputConfigureChanges()
        {
            bool result = true;
            model.eeprom.OutputConfigureFrequencySettings = OutputConfigure.UpdateFrequencySetup(model.eeprom.OutputConfigureFrequencySettings);
            model.eeprom.OutputConfigureAnalogueSettings = OutputConfigure.UpdateAnalogueSetup(model.eeprom.OutputConfigureAnalogueSettings);

            // Upload unless we are in a group setup
            if (!IsWritingToUnit)
            {
                // Result stays false unless both uploads succeed.
                result = false;

                // The analogue block is attempted only if this frequency block upload succeeds.
                if (Port.UploadToUnit_StandardProtocol(132, StructureFunctions.StructureToByteArray(model.eeprom.OutputConfigureFrequencySettings).ToList()))
                {
                    // Copies the four uploaded values into the backup so a cancel does not revert
                    // settings that are already on the unit.
                    if (backupModel != null)
                    {
                        backupModel.eeprom.OutputConfigureFrequencySettings.NewFrequencyConstant1 = model.eeprom.OutputConfigureFrequencySettings.NewFrequencyConstant1;
                        backupModel.eeprom.OutputConfigureFrequencySettings.NewFrequencyConstant2 = model.eeprom.OutputConfigureFrequencySettings.NewFrequencyConstant2;
                        backupModel.eeprom.OutputConfigureFrequencySettings.NewFrequencyMaxSpeed = model.eeprom.OutputConfigureFrequencySettings.NewFrequencyMaxSpeed;
                        backupModel.eeprom.OutputConfigureFrequencySettings.NewFrequencyMinSpeed = model.eeprom.OutputConfigureFrequencySettings.NewFrequencyMinSpeed;
                    }

                    if (Port.UploadToUnit_StandardProtocol(144, StructureFunctions.StructureToByteArray(model.eeprom.OutputConfigureAnalogueSettings).ToList()))
                    {
                        result = true;
                        if (backupModel != null)
                        {
                            backupModel.eeprom.OutputConfigureAnalogueSettings.NewFrequencyConstant1 = model.eeprom.OutputConfigureAnalogueSettings.NewFrequencyConstant1;
                            backupModel.eeprom.OutputConfigureAnalogueSettings.NewFrequencyConstant2 = model.eeprom.OutputConfigureAnalogueSettings.NewFrequencyConstant2;
                            backupModel.eeprom.OutputConfigureAnalogueSettings.NewFrequencyMaxSpeed = model.eeprom.OutputConfigureAnalogueSettings.NewFrequencyMaxSpeed;
                            backupModel.eeprom.OutputConfigureAnalogueSettings.NewFrequencyMinSpeed = model.eeprom.OutputConfigureAnalogueSettings.NewFrequencyMinSpeed;
                        }
                    }
                }
            }

            return result;
        }

        public void ClearDebugMode()
        {
            Port.UploadToUnit_StandardProtocol(82, new List<byte>() { 0, 0 });
        }

        /// <summary>
        /// Generate an eeprom Model from the passed data
        /// </summary>
        /// <param name="data">The eeprom data as a byte array.</param>
        protected override void CreateModel(byte[] data)
        {
            // The model is built before the raw bytes are kept as the original copy.
            model = new Model(data);
            CreateCopyOfOriginalEeprom(data);
        }

        /// <summary>
        /// Generates a copy of the eeprom data based on the Model.
        /// </summary>
        /// <returns>Generate a copy of the eeprom data based on the Model.</returns>
        public override List<byte> GetEepromDataAsByteList()
        {
            // The byte count matches GetEepromSize, because both come from the same packed struct.
            return StructureFunctions.StructureToByteArray(model.eeprom).ToList();
        }

        protected override void SetEepromSpecialCode(List<byte> data)
        {
            // Rejects buffers shorter than the struct. The loop below writes from index 1 onward
            // into data.
            if (data.Count < GetEepromSize())
            {
                throw new ArgumentException("SetEepromSpecialCode length of data does not match EEPROM structure");
            }

            // The downloaded bytes overwrite the buffer starting at index 1. If 65 bytes come
            // back, they cover exactly offsets 1 to 65, which are the version string, date and
            // time fields (1 + 25 + 20 + 20).
            List<byte> specialCodeData = Port.DownloadFromUnit_StandardProtocol(1, 65);
            for (int index = 0; index < specialCodeData.Count; index++)
            {
                data[1 + index] = specialCodeData[index];
            }
        }

        protected override int GetEepromSize()
        {
            // Measures the packed unmanaged size, fixed-length arrays included. Because the struct
            // is packed, this is exactly the sum of its field sizes.
            return Marshal.SizeOf(model.eeprom);
        }
    }
}
