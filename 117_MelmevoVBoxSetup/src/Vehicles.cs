/*
 * Keeps the editable list of vehicle definitions and converts it between three forms: fixed-size
 * binary records in the EEPROM image, XML, and view-model values shown in the user's units. The
 * constructor decodes the EEPROM records through CreateVehicleList, so Defined starts with a
 * placeholder entry followed by one VehicleDefinition per record. ReturnDataAsByteArray encodes
 * the entries whose Name is not null back into records, and AddData and GetDataSize both use it.
 * Request links are 16-bit codes: the top four bits choose broadcast or OBD, and the low twelve
 * bits index the matching request collection, offset by one. SetRequestTest and SetRequestTests
 * convert these codes in each direction. BeginEdit, CancelEdit and EndEdit keep a cloned backup so
 * edits can be undone, while change handlers set IsModified whenever a vehicle or the list
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core;
using static Melmevo.VBox.Setup.Model;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.WPF.Utilities;
using System.Xml;

namespace Melmevo.VBox.Setup
{
    public class Vehicles : GalviVan
    {
        /// <summary>
        /// Clones of the named vehicles taken by BeginEdit. CancelEdit restores them, and it is
        /// null outside an edit.
        /// </summary>
        private List<VehicleDefinition> _backup;
        private VehicleDefinition selectedItem;
        /// <summary>
        /// Unit preferences used to convert pressures, speeds and distances. Values go into user
        /// units on load and back to psi, km/h and metres on save, so both directions must use the
        /// same units.
        /// </summary>
        private Units _units;
        /// <summary>
        /// Shared request collections. SetRequestTest and SetRequestTests index into them, so
        /// reordering them changes which request a stored code refers to.
        /// </summary>
        private ObservableCollection<BroadcastRequestDefinition> _broadcastRequests;
        private ObservableCollection<ObdRequestDefinition> _obdRequests;
        private ObservableCollection<VehicleDefinition> defined;

        /// <summary>
        /// Passed to every new VehicleDefinition and compared with "JP" in CheckCentrelineSettings.
        /// </summary>
        private string ConfigType { get; set; }

        /// <summary>
        /// Order matters here. TestSettings, _units and ConfigType must be assigned before
        /// CreateVehicleList runs, because it reads all three for each VehicleDefinition it
        /// creates.
        /// </summary>
        internal Vehicles(EepromDefinition eeprom, ObservableCollection<BroadcastRequestDefinition> broadcastRequests, ObservableCollection<ObdRequestDefinition> obdRequests, Units units, TestSettings testSettings, string configType)
        {
            ConfigType = configType;
            this.TestSettings = testSettings;
            this._broadcastRequests = broadcastRequests;
            this._obdRequests = obdRequests;
            _units = units;
            Defined = CreateVehicleList(eeprom, units);
            // RequestDefinitions builds a new collection on every get, so any change to either
            // source collection is announced as a change of that property, and bindings then fetch
            // a fresh list.
            _broadcastRequests.CollectionChanged += (s, e) => { RaisePropertyChanged("RequestDefinitions"); };
            _obdRequests.CollectionChanged += (s, e) => { RaisePropertyChanged("RequestDefinitions"); };
            // Clears the flag after construction, so any change notification during loading
            // doesn't start the set out as modified.
            IsModified = false; 
        }

        /// <summary>
        /// Fixed offsets and the structure id that this type reports through the overridden
        /// members. StructureIdLocation and StructureId are also passed to CheckStructureId when
        /// the EEPROM image is decoded.
        /// </summary>
        public override int AddressLocation
        {
            get { return 496; }
        }

        public ObservableCollection<VehicleDefinition> Defined
        {
            // Creates an empty collection on first read if none was assigned, so callers never get
            // null. The setter replaces the collection and raises a change notification.
            get { return defined ?? (defined = new ObservableCollection<VehicleDefinition>()); }
            set { defined = value; RaisePropertyChanged("Defined"); }
        }

        public override int NumberLocation
        {
            get { return 500; }
        }

        public ObservableCollection<RequestDefinition> RequestDefinitions
        {
            // OBD requests are added first and all of them are kept, then only the broadcast
            // requests that are non-null and have a name. Index 0 is therefore the first OBD entry
            // if there is one, and SetRequestTest uses it as its fallback.
            get
            {
                var definitions = new List<RequestDefinition>();

                foreach (var bad in _obdRequests)
                    definitions.Add(bad);

                foreach (var bad in _broadcastRequests.Where(it => it != null && it.Name != null))
                    definitions.Add(bad);

                return new ObservableCollection<RequestDefinition>(definitions);
            }
        }

        public VehicleDefinition SelectedItem
        {
            get { return selectedItem; }
            set { selectedItem = value; RaisePropertyChanged("SelectedItem"); }
        }

        public override ushort StructureId
        {
            get { return 0x0A; }
        }

        public override int StructureIdLocation
        {
            get { return 502; }
        }

        private TestSettings TestSettings { get; set; }

        public override List<byte> AddAddressNumberAndIdData(List<byte> data, int index, ushort count)
        {
            // Delegates to the base default writer for the address, count and structure id fields.
            return AddDefaultData(data, index, count);
        }

        public override List<byte> AddData(List<byte> data, ref int index)
        {
            // The count written is Defined.Count. The record bytes are then copied over the list
            // starting at index, and index is advanced by reference so the caller sees the
            // position after the last vehicle byte. The list must already be long enough, because
            // elements are assigned by index and not appended.
            data = AddAddressNumberAndIdData(data, index, (ushort)Defined.Count);

            foreach (var magic in ReturnDataAsByteArray())
                data[index++] = magic;
            return data;
        }

        public override void BeginEdit()
        {
            // A nested BeginEdit is ignored, so the backup always reflects the state when the
            // first BeginEdit was called.
            if (!_IsEditing)
            {
                 _IsEditing = true;
                _backup = new List<VehicleDefinition>();
                foreach (var vehicle in Defined.Where(it => it != null && it.Name != null))
                {
                    // Stores clones rather than the live objects, so edits made during the session
                    // don't alter the backup.
                    _backup.Add((VehicleDefinition)vehicle.Clone());
                }
            }
        }

        public override void CancelEdit()
        {
            if (_IsEditing)
            {
                // The restore rebuilds the list from the backup, which has no placeholder, so the
                // placeholder is added back first and the modified flag is kept as it was.
                bool wasModified = IsModified;
                Defined.Clear();
                Defined.Add(new VehicleDefinition(_units, TestSettings.SubType, ConfigType));
                foreach (VehicleDefinition vehicle in _backup)
                {
                    // The clone is a new object, so the modified handler has to be attached again.
                    // Without it, later edits to restored vehicles would not set IsModified.
                    Defined.Add((VehicleDefinition)vehicle.Clone());
                    Defined[defined.Count - 1].PropertyChanged += (s,e)=> IsModified = true;
                }
                IsModified = wasModified;
                _backup = null;
                _IsEditing = false;
            }
        }

        public override void EndEdit()
        {
            if (_IsEditing)
            {
                // Accepts the edits by dropping the backup and leaving Defined as it is.
                _backup = null;
                _IsEditing = false;
            }
        }

        public override int GetDataSize()
        {
            // Measures by fully encoding the list. Each named vehicle adds one marshalled record
            // of RequiredStructureSize bytes; for example, three named vehicles give three times
            // that size.
            return ReturnDataAsByteArray().Length;
        }

        public override void ReadXml(XmlReader reader)
        {
            // Rebuilds the list the same way the constructor does, with a placeholder first and
            // then one entry per Vehicle element.
            Defined.Clear();
            Defined.Add(new VehicleDefinition(_units, TestSettings.SubType, ConfigType));
            {
                // An empty element such as an empty Vehicle_Definitions is fully consumed by
                // ReadStartElement and has no end tag. The flag must be read before that call so
                // ReadEndElement is skipped in that case.
                bool wasEmpty = reader.IsEmptyElement;
                reader.ReadStartElement();
                if (!wasEmpty)
                {
                    VehicleDefinition vehicle;
                    // MoveToContent skips whitespace and comments, and the loop ends at the first
                    // node that is not an element.
                    while (reader.MoveToContent() == XmlNodeType.Element)
                    {
                        if (reader.LocalName == "Vehicle")
                        {
                            vehicle = new VehicleDefinition(_units, TestSettings.SubType, ConfigType);
                            vehicle.ReadXml(reader);
                            // The handler is attached after ReadXml has filled the vehicle, so
                            // loading does not itself mark the set modified.
                            vehicle.PropertyChanged += (s, e) => { IsModified = true; };
                            Defined.Add(vehicle);
                        }
                        else
                        {
                            reader.Skip();
                        }

                        // Vehicle elements are consumed by vehicle.ReadXml and any other child
                        // element is skipped, so the loop always advances.
                        if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            if (reader.Name == "Vehicle_Definitions")
                            {
                                break;
                            }
                        }
                    }

                    // Consumes the closing tag of the wrapper element, so the reader ends up after
                    // it for the caller.
                    reader.ReadEndElement();
                }
            }
        }

        public override int RequiredStructureSize()
        {
            // Size of one marshalled vehicle record; every record in the EEPROM image and in the
            // encoded output has this length.
            return Marshal.SizeOf(typeof(Model.VehicleDefinition));
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Vehicle_Definitions");
            // Only vehicles with a non-null Name are written, so the placeholder never reaches
            // XML; ReadXml adds a new one on load.
            foreach (VehicleDefinition vehicle in Defined.Where(it => it != null && it.Name != null))
            {
                writer.WriteStartElement("Vehicle");
                vehicle.WriteXml(writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        internal void SetRequests()
        {
            // Each call gets a freshly built RequestDefinitions collection that reflects the
            // current request sets.
            foreach (VehicleDefinition vehicle in Defined.Where(it => it != null && it.Name != null))
            {
                vehicle.SetRequest(RequestDefinitions);
            }

            // Cleared after the loop, so any change notifications raised by SetRequest don't leave
            // the set marked modified.
            IsModified = false;
        }

        private ObservableCollection<VehicleDefinition> CreateVehicleList(EepromDefinition eeprom, Units units)
        {
            var vehicles = new ObservableCollection<VehicleDefinition>();
            // The placeholder is added whether or not the EEPROM check passes, so the list always
            // has at least one entry.
            vehicles.Add(new VehicleDefinition(_units, TestSettings.SubType, ConfigType));
            ValueIs isRec = CheckStructureId(eeprom, StructureIdLocation, StructureId);
            if (isRec == ValueIs.OK)
            {
                // Records are contiguous. offset starts at the layout's vehicle address and keeps
                // advancing across all VehicleNumber records, one record size each.
                uint offset = eeprom.LayoutStyle.VehicleAddress;

                byte[] oneVehicle = new byte[Marshal.SizeOf(typeof(Model.VehicleDefinition))];

                // The whole EEPROM image is converted to bytes once, and each record is then
                // sliced out of it.
                byte[] tempMem = eeprom.StructureToByteArray();

                for (int i = 0; i < eeprom.LayoutStyle.VehicleNumber; i++)
                {
                    for (int loop = 0; loop < oneVehicle.Length; loop++)
                        oneVehicle[loop] = tempMem[offset++];

                    VehicleDefinition definition;

                    Model.VehicleDefinition def = (Model.VehicleDefinition)oneVehicle.Create(typeof(Model.VehicleDefinition));
                    definition = new VehicleDefinition(_units, TestSettings.SubType, ConfigType);
                    // A missing name becomes an empty string rather than null, so every decoded
                    // vehicle counts as named when saved and written to XML.
                    definition.Name = def.Name.Data ?? string.Empty;
                    // A mask type byte that isn't a defined VinMaskType falls back to
                    // AutomationControlSystem instead of failing.
                    definition.SelectedMaskType = Enum.IsDefined(typeof(VinMaskType), def.MaskType) ? (VinMaskType)(byte)def.MaskType : VinMaskType.AutomationControlSystem;

                    // Both the VIN mask and the bar-code mask are filled from the same stored
                    // VinMask bytes. On save, only the one chosen by SelectedMaskType is written
                    // back.
                    for (int loop = 0; loop < VehicleDefinition.LengthOfVehicleIdentificationNumberMask; loop++)
                    {
                        definition.VehicleIdentificationNumberMask[loop] = def.VinMask[loop];
                    }

                    for (int loop = 0; loop < VehicleDefinition.LengthOfVehicleIdentificationNumberBarCodeMask; loop++)
                    {
                        definition.VehicleIdentificationNumberBarCodeMask[loop] = def.VinMask[loop];
                    }

                    // An undefined stored test type falls back to GPS.
                    definition.SetCentrelineTestType(Enum.IsDefined(typeof(CentrelineTestType), def.CentrelineTestType) ? (CentrelineTestType)def.CentrelineTestType : CentrelineTestType.GPS);
                    // Pressures are stored in psi. The ToleranceValue gets a psi-to-user-units
                    // scale, while headings and steering angles use a scale of 1, which means no
                    // conversion.
                    definition.FrontTyrePressure = new ToleranceValue(def.FrontTpms, def.FrontTolerance, GpsUnitsConverter.PressurePsiToUserUnitsScale(units.PressureUnits));
                    definition.FrontDifferenceTolerance = GpsUnitsConverter.PressurePsiToUserUnits(def.FrontDiffTolerance, units.PressureUnits);
                    definition.RearDifferenceTolerance = GpsUnitsConverter.PressurePsiToUserUnits(def.RearDiffTolerance, units.PressureUnits);
                    definition.RearTyrePressure = new ToleranceValue(def.RearTpms, def.RearTolerance, GpsUnitsConverter.PressurePsiToUserUnitsScale(units.PressureUnits));
                    definition.RequiredBatteryVoltage = def.BatteryVoltage;
                    definition.BatteryVoltageMaximum = def.BatteryMaximum;
                    definition.BatteryVoltageMinimum = def.BatteryMinimum;
                    definition.CentrelineInitialSpeed = new ToleranceValue(def.CentrelineInitialSpeed, def.CentrelineInitialSpeedTolerance, GpsUnitsConverter.SpeedKmhToUserUnitsScale(units.SpeedUnits));
                    // The left-hand and right-hand initial headings share the single stored
                    // heading tolerance field, and only that field is written back on save.
                    definition.CentrelineInitialHeading = new ToleranceValue(def.CentrelineInitialHeading, def.CentrelineInitialHeadingTolerance, 1);
                    definition.CentrelineRightHandInitialHeading = new ToleranceValue(def.CentrelineRightHandInitialHeading, def.CentrelineInitialHeadingTolerance, 1);
                    // Any non-zero byte counts as true; on save true is written as 0xFF.
                    definition.CalculateLocalHeading = def.CalculateLocalHeading != 0;
                    definition.CentrelineDrift = GpsUnitsConverter.DistanceMetresToUserUnits(def.CentrelineDriftPositive, units.DistanceUnits);
                    // Negative limits are stored as negative numbers but held in the view model as
                    // magnitudes. Math.Abs here pairs with the negation on save: a stored -0.5 m
                    // loads as 0.5 and is written back as -0.5.
                    definition.CentrelineDriftNegative = GpsUnitsConverter.DistanceMetresToUserUnits(Math.Abs(def.CenrelineDriftNegative), units.DistanceUnits);
                    definition.CentrelineRightHandDrift = GpsUnitsConverter.DistanceMetresToUserUnits(def.CentrelineRightHandDriftPositive, units.DistanceUnits);
                    definition.CentrelineRightHandDriftNegative = GpsUnitsConverter.DistanceMetresToUserUnits(Math.Abs(def.CenrelineRightHandDriftNegative), units.DistanceUnits);
                    definition.CentrelineInitialDeviationTolerance = GpsUnitsConverter.DistanceMetresToUserUnits(def.CentrelineInitialDeviationTolerance, _units.DistanceUnits);
                    definition.CentrelineHeadingRateOfChangeTolerance = def.CentrelineHeadingRateOfChangeTolerance;
                    definition.SteeringAngleSensorLimit = new ToleranceValue(def.SteeringAngle, def.ClearVisionSteeringAngleSensorLimit, 1);
                    definition.CentreLineDriverInterferenceValueKmh = GpsUnitsConverter.SpeedKmhToUserUnits(def.CentreLineDriverInterferenceValue1_kmh, _units.SpeedUnits);
                    definition.CentreLineDriverInterferenceValueSeconds = def.CentreLineDriverInterferenceValue2_seconds;
                    definition.CentrelineTestDistance = def.CentrelineTestDistance;
                    definition.CentrelineTestPreStartDistance = def.CentrelineTestPreStartDistance;
                    // Decodes the required-tests bit field. Bits 0x20 and 0x40 are not read back;
                    // on save they are set from a constant and from TestSettings.
                    definition.TyrePressureTestEnabled = (def.TestsRequiredFlags & 0x1) == 0x1;
                    definition.ClearVisionTestEnabled = (def.TestsRequiredFlags & 0x2) == 0x2;
                    definition.CentrelineTestEnabled = (def.TestsRequiredFlags & 0x4) == 0x4;
                    definition.SpeedoTestEnabled = (def.TestsRequiredFlags & 0x8) == 0x8;
                    definition.BrakeTestEnabled = (def.TestsRequiredFlags & 0x10) == 0x10;
                    definition.PowerBackDoorCalibrationEnabled = (def.TestsRequiredFlags & 0x80) == 0x80;
                    // Bit 0x1 of the configuration byte is right-hand drive and bit 0x2 is support
                    // for the non-default drive side; the same bits are rebuilt on save.
                    definition.IsRightHandDrive = (def.VehicleConfiguration & 0x1) == 0x1;
                    definition.VehicleSupportsNonDefaultDrive = (def.VehicleConfiguration & 0x2) == 0x2;
                    definition.UpperSpeedLimit = GpsUnitsConverter.SpeedKmhToUserUnits(def.UpperSpeedLimit, _units.SpeedUnits);
                    definition.LowerSpeedLimit = GpsUnitsConverter.SpeedKmhToUserUnits(def.LowerSpeedLimit, _units.SpeedUnits);
                    definition.RequiredSpeed = GpsUnitsConverter.SpeedKmhToUserUnits(def.RequiredSpeed, _units.SpeedUnits);
                    // Both lateral speed limits are held as magnitudes; on save the negative ones
                    // are negated again.
                    definition.CentrelineLateralSpeed = Math.Abs(GpsUnitsConverter.SpeedKmhToUserUnits(def.CentrelineLateralSpeedPositive, _units.SpeedUnits));
                    definition.CentrelineLateralSpeedNegative = Math.Abs(GpsUnitsConverter.SpeedKmhToUserUnits(def.CentrelineLateralSpeedNegative, _units.SpeedUnits));
                    definition.CentrelineRightHandLateralSpeed = Math.Abs(GpsUnitsConverter.SpeedKmhToUserUnits(def.CentrelineRightHandLateralSpeedPositive, _units.SpeedUnits));
                    definition.CentrelineRightHandLateralSpeedNegative = Math.Abs(GpsUnitsConverter.SpeedKmhToUserUnits(def.CentrelineRightHandLateralSpeedNegative, _units.SpeedUnits));
                    definition.BrakeUpperSpeedLimit = GpsUnitsConverter.SpeedKmhToUserUnits(def.BrakeUpperSpeedLimit, _units.SpeedUnits);
                    definition.BrakeLowerSpeedLimit = GpsUnitsConverter.SpeedKmhToUserUnits(def.BrakeLowerSpeedLimit, _units.SpeedUnits);
                    definition.BrakeRequiredSpeed = GpsUnitsConverter.SpeedKmhToUserUnits(def.BrakeRequiredSpeed, _units.SpeedUnits);
                    definition.BrakeRequiredDistance = GpsUnitsConverter.DistanceMetresToUserUnits(def.BrakeRequiredDistance, _units.DistanceUnits);
                    definition.ClearVisionStandardDeviationTolerance = GpsUnitsConverter.DistanceMetresToUserUnits(def.ClearVisionStandardDeviationTolerance, _units.DistanceUnits);
                    definition.ClearVisionSteeringAngleSensorRateOfChangeLimit = def.ClearVisionSteeringAngleSensorRateOfChangeLimit;
                    definition.ClearVisionSteeringAngleSensorRateOfChangeDetectionTime = def.ClearVisionSteeringAngleSensorRateOfChangeLimitTime;
                    // Only the negative clear-vision angles are stored as negatives, so only those
                    // pass through Math.Abs.
                    definition.ClearVisionCvAngleLeftHandDriveNegative = Math.Abs(def.ClearVisionCVAngleLeftHandDriveNegative);
                    definition.ClearVisionCvAngleLeftHandDrivePositive = def.ClearVisionCVAngleLeftHandDrivePositive;
                    definition.ClearVisionCvAngleRightHandDriveNegative = Math.Abs(def.ClearVisionCVAngleRightHandDriveNegative);
                    definition.ClearVisionCvAngleRightHandDrivePositive = def.ClearVisionCVAngleRightHandDrivePositive;
                    definition.CentrelineSteeringAngle = new ToleranceValue(def.CentrelineSteeringAngle, def.CentrelineSteeringAngleTolerance, 1);
                    // Each stored request code is decoded into the matching broadcast or OBD
                    // request, or the fallback entry if the index is out of range.
                    definition.FrontLeftTyrePressureTest = SetRequestTest(def.TestTmpsFrontLeft, _broadcastRequests, _obdRequests);
                    definition.FrontRightTyrePressureTest = SetRequestTest(def.TestTmpsFrontRight, _broadcastRequests, _obdRequests);
                    definition.RearLeftTyrePressureTest = SetRequestTest(def.TestTmpsRearLeft, _broadcastRequests, _obdRequests);
                    definition.RearRightTyrePressureTest = SetRequestTest(def.TestTmpsRearRight, _broadcastRequests, _obdRequests);
                    definition.RpmTest = SetRequestTest(def.TestRpm, _broadcastRequests, _obdRequests);
                    definition.SteeringAngleTest = SetRequestTest(def.TestSteeringAngle, _broadcastRequests, _obdRequests);
                    definition.BatteryVoltageTest = SetRequestTest(def.TestBatteryVoltage, _broadcastRequests, _obdRequests);
                    definition.VehicleSpeedTest = SetRequestTest(def.TestVehicleSpeed, _broadcastRequests, _obdRequests);
                    definition.HandbrakeTest = SetRequestTest(def.TestHandbrake, _broadcastRequests, _obdRequests);
                    definition.BrakePedalTest = SetRequestTest(def.TestBrakePedal, _broadcastRequests, _obdRequests);
                    definition.IgnitionTest = SetRequestTest(def.TestIgnition, _broadcastRequests, _obdRequests);
                    definition.PowerBackDoorOpenClosedState = SetRequestTest(def.PowerBackDoorOpenClosedState, _broadcastRequests, _obdRequests);
                    definition.PowerBackDoorMonitorCalibration = SetRequestTest(def.PowerBackDoorMonitorCalibration, _broadcastRequests, _obdRequests);
                    definition.PowerBackDoorClearCalibration = SetRequestTest(def.PowerBackDoorClearCalibration, _broadcastRequests, _obdRequests);
                    definition.PowerBackDoorVerifyClearCalibration = SetRequestTest(def.PowerBackDoorVerifyClearCalibration, _broadcastRequests, _obdRequests);
                    definition.HeadlightsOnTest = SetRequestTest(def.TestHeadlightsOn, _broadcastRequests, _obdRequests);
                    definition.HeadlightsOffTest = SetRequestTest(def.TestHeadlightsOff, _broadcastRequests, _obdRequests);
                    definition.TransitModeEnableTest = SetRequestTest(def.TestTransitModeEnable, _broadcastRequests, _obdRequests);
                    definition.TransitModeDisableTest = SetRequestTest(def.TestTransitModeDisable, _broadcastRequests, _obdRequests);

                    // The modified handler is attached only after all properties are set, so
                    // decoding does not mark the set modified.
                    definition.PropertyChanged += (s, e) => { IsModified = true; };
                    vehicles.Add(definition);
                }
            }
            else
            {
                // A FirmwareIsOutOfDate result gets the firmware-update message; any other non-OK
                // result gets the software-update message. In both cases the list holds only the
                // placeholder.
                string errorMessage = isRec == ValueIs.FirmwareIsOutOfDate
                    ? Properties.GalviVan_JapanResources.FirmwareOutOfDate + Environment.NewLine + Properties.GalviVan_JapanResources.UpdateFirmware
                    : Properties.GalviVan_JapanResources.SoftwareOutOfDate + Environment.NewLine + Properties.GalviVan_JapanResources.UpdateSoftware;

                Messenger.Default.Send(new InformationMessage(errorMessage, Properties.GalviVan_JapanResources.Information),
                    StringConstants.SlidingInformationMessageKey);
            }

            // This is attached after all vehicles are added, so building the list doesn't trigger
            // it. Later, any add, remove or clear, including those in ReadXml and CancelEdit, sets
            // IsModified.
            vehicles.CollectionChanged += (s, e) => { IsModified = true; };

            return vehicles;
        }

        private byte[] ReturnDataAsByteArray()
        {
            // The capacity is sized for the whole list including the placeholder, so the buffer
            // never has to grow.
            var collection = new List<byte>(Defined.Count * Marshal.SizeOf(typeof(Model.VehicleDefinition)));
            foreach (VehicleDefinition defined in Defined.Where(d => d.Name != null))
            {
                Model.VehicleDefinition vehicle = new Model.VehicleDefinition();

                vehicle.Name.Data = defined.Name ?? string.Empty;
                vehicle.MaskType = (byte)defined.SelectedMaskType;
                // The stored mask field is always 0x18 bytes, whatever the length of the chosen
                // mask.
                vehicle.VinMask = new byte[0x18];

                // A mask type byte of 0 selects the VIN mask; any other value selects the bar-code
                // mask.
                List<byte> tempMask = ((byte)defined.SelectedMaskType == 0)
                    ? defined.VehicleIdentificationNumberMask.ToList()
                    : defined.VehicleIdentificationNumberBarCodeMask.ToList();

                // The counter is shared by both loops, so the second loop zero-fills whatever the
                // first left. For example, a 17-byte mask leaves bytes 17 to 23 set to 0.
                short loop = 0;
                for (loop = 0; loop < tempMask.Count; loop++)
                {
                    vehicle.VinMask[loop] = tempMask[loop];
                }

                for (; loop < 0x18; )
                {
                    vehicle.VinMask[loop++] = 0;
                }

                vehicle.CentrelineTestType = (byte)defined.CentrelineTestType;
                // Front pressure writes the stored raw value and tolerance with no unit
                // conversion, while rear pressure converts its user-unit Value and Tolerance back
                // to psi.
                vehicle.FrontTpms = (float)defined.FrontTyrePressure.rawValue;
                vehicle.FrontTolerance = (float)defined.FrontTyrePressure.rawTolerance;
                vehicle.RearTpms = (float)GpsUnitsConverter.PressureUserUnitsToPsi(defined.RearTyrePressure.Value, _units.PressureUnits);
                vehicle.RearTolerance = (float)GpsUnitsConverter.PressureUserUnitsToPsi(defined.RearTyrePressure.Tolerance, _units.PressureUnits);
                vehicle.FrontDiffTolerance = (float)GpsUnitsConverter.PressureUserUnitsToPsi(defined.FrontDifferenceTolerance, _units.PressureUnits);
                vehicle.RearDiffTolerance = (float)GpsUnitsConverter.PressureUserUnitsToPsi(defined.RearDifferenceTolerance, _units.PressureUnits);
                vehicle.BatteryVoltage = (float)defined.RequiredBatteryVoltage;
                vehicle.BatteryMinimum = (float)defined.BatteryVoltageMinimum;
                vehicle.BatteryMaximum = (float)defined.BatteryVoltageMaximum;
                vehicle.CentrelineInitialSpeed = (float)GpsUnitsConverter.SpeedUserUnitsToKmh(defined.CentrelineInitialSpeed.Value, _units.SpeedUnits);
                vehicle.CentrelineInitialSpeedTolerance = (float)GpsUnitsConverter.SpeedUserUnitsToKmh(defined.CentrelineInitialSpeed.Tolerance, _units.SpeedUnits);
                vehicle.CentrelineInitialHeading = (float)defined.CentrelineInitialHeading.Value;
                vehicle.CentrelineRightHandInitialHeading = (float)defined.CentrelineRightHandInitialHeading.Value;
                // Only the left-hand heading tolerance is written; the right-hand heading reuses
                // it on load.
                vehicle.CentrelineInitialHeadingTolerance = (float)defined.CentrelineInitialHeading.Tolerance;
                vehicle.CalculateLocalHeading = defined.CalculateLocalHeading ? (byte)0xFF : (byte)0x00;
                vehicle.CentrelineDriftPositive = (float)GpsUnitsConverter.DistanceUserUnitsToMetres(Math.Abs(defined.CentrelineDrift), _units.DistanceUnits);
                // Negative limits are written as negative metres by negating the converted
                // magnitude, so the sign is correct even if the view model holds a signed value.
                vehicle.CenrelineDriftNegative = -(float)GpsUnitsConverter.DistanceUserUnitsToMetres(Math.Abs(defined.CentrelineDriftNegative), _units.DistanceUnits);
                vehicle.CentrelineRightHandDriftPositive = (float)GpsUnitsConverter.DistanceUserUnitsToMetres(Math.Abs(defined.CentrelineRightHandDrift), _units.DistanceUnits);
                vehicle.CenrelineRightHandDriftNegative = -(float)GpsUnitsConverter.DistanceUserUnitsToMetres(Math.Abs(defined.CentrelineRightHandDriftNegative), _units.DistanceUnits);
                vehicle.CentrelineInitialDeviationTolerance = (float)GpsUnitsConverter.DistanceUserUnitsToMetres(defined.CentrelineInitialDeviationTolerance, _units.DistanceUnits);
                vehicle.CentrelineHeadingRateOfChangeTolerance = (float)defined.CentrelineHeadingRateOfChangeTolerance;
                vehicle.CentrelineTestDistance = (float)defined.CentrelineTestDistance;
                vehicle.CentrelineTestPreStartDistance = (float)defined.CentrelineTestPreStartDistance;
                vehicle.SteeringAngle = (float)defined.SteeringAngleSensorLimit.Value;
                vehicle.ClearVisionSteeringAngleSensorLimit = (float)defined.SteeringAngleSensorLimit.Tolerance;
                vehicle.RequiredSpeed = (float)GpsUnitsConverter.SpeedUserUnitsToKmh(defined.RequiredSpeed, _units.SpeedUnits);
                vehicle.UpperSpeedLimit = (float)GpsUnitsConverter.SpeedUserUnitsToKmh(defined.UpperSpeedLimit, _units.SpeedUnits);
                vehicle.LowerSpeedLimit = (float)GpsUnitsConverter.SpeedUserUnitsToKmh(defined.LowerSpeedLimit, _units.SpeedUnits);
                vehicle.BrakeRequiredSpeed = (float)GpsUnitsConverter.SpeedUserUnitsToKmh(defined.BrakeRequiredSpeed, _units.SpeedUnits);
                vehicle.BrakeUpperSpeedLimit = (float)GpsUnitsConverter.SpeedUserUnitsToKmh(defined.BrakeUpperSpeedLimit, _units.SpeedUnits);
                vehicle.BrakeLowerSpeedLimit = (float)GpsUnitsConverter.SpeedUserUnitsToKmh(defined.BrakeLowerSpeedLimit, _units.SpeedUnits);
                vehicle.BrakeRequiredDistance = (float)GpsUnitsConverter.DistanceUserUnitsToMetres(defined.BrakeRequiredDistance, _units.DistanceUnits);
                vehicle.ClearVisionStandardDeviationTolerance = (float)GpsUnitsConverter.DistanceUserUnitsToMetres(defined.ClearVisionStandardDeviationTolerance, _units.DistanceUnits);
                vehicle.ClearVisionSteeringAngleSensorRateOfChangeLimit = (float)defined.ClearVisionSteeringAngleSensorRateOfChangeLimit;
                vehicle.ClearVisionSteeringAngleSensorRateOfChangeLimitTime = (float)defined.ClearVisionSteeringAngleSensorRateOfChangeDetectionTime;

                vehicle.ClearVisionCVAngleLeftHandDriveNegative = -(float)defined.ClearVisionCvAngleLeftHandDriveNegative;
                vehicle.ClearVisionCVAngleLeftHandDrivePositive = (float)defined.ClearVisionCvAngleLeftHandDrivePositive;
                vehicle.ClearVisionCVAngleRightHandDriveNegative = -(float)defined.ClearVisionCvAngleRightHandDriveNegative;
                vehicle.ClearVisionCVAngleRightHandDrivePositive = (float)defined.ClearVisionCvAngleRightHandDrivePositive;

                vehicle.CentrelineSteeringAngle = (float)defined.CentrelineSteeringAngle.Value;
                vehicle.CentrelineSteeringAngleTolerance = (float)defined.CentrelineSteeringAngle.Tolerance;
                vehicle.CentreLineDriverInterferenceValue1_kmh = (float)GpsUnitsConverter.SpeedUserUnitsToKmh(defined.CentreLineDriverInterferenceValueKmh, _units.SpeedUnits);
                vehicle.CentreLineDriverInterferenceValue2_seconds = (float)defined.CentreLineDriverInterferenceValueSeconds;

                vehicle.CentrelineLateralSpeedPositive = (float)GpsUnitsConverter.SpeedUserUnitsToKmh(defined.CentrelineLateralSpeed, _units.SpeedUnits);
                vehicle.CentrelineLateralSpeedNegative = -(float)GpsUnitsConverter.SpeedUserUnitsToKmh(Math.Abs(defined.CentrelineLateralSpeedNegative), _units.SpeedUnits);

                vehicle.CentrelineRightHandLateralSpeedPositive = (float)GpsUnitsConverter.SpeedUserUnitsToKmh(defined.CentrelineRightHandLateralSpeed, _units.SpeedUnits);
                vehicle.CentrelineRightHandLateralSpeedNegative = -(float)GpsUnitsConverter.SpeedUserUnitsToKmh(Math.Abs(defined.CentrelineRightHandLateralSpeedNegative), _units.SpeedUnits);

                // Rebuilt from zero on each encode. For example, with only the tyre and brake
                // tests enabled and RepeatTests off, the result is 0x1 | 0x10 | 0x20 = 0x31.
                vehicle.TestsRequiredFlags = 0;
                if (defined.TyrePressureTestEnabled)
                {
                    vehicle.TestsRequiredFlags |= 0x1;
                }
                if (defined.ClearVisionTestEnabled)
                {
                    vehicle.TestsRequiredFlags |= 0x2;
                }
                if (defined.CentrelineTestEnabled)
                {
                    vehicle.TestsRequiredFlags |= 0x4;
                }
                if (defined.SpeedoTestEnabled)
                {
                    vehicle.TestsRequiredFlags |= 0x8;
                }
                if (defined.BrakeTestEnabled)
                {
                    vehicle.TestsRequiredFlags |= 0x10;
                }

                // The repeat bit comes from the shared TestSettings rather than from the vehicle,
                // so every vehicle in the output gets the same value.
                if (TestSettings.RepeatTests)
                    vehicle.TestsRequiredFlags |= 0x40;

                if (defined.PowerBackDoorCalibrationEnabled)
                {
                    vehicle.TestsRequiredFlags |= 0x80;
                }

                vehicle.TestsRequiredFlags |= 0x20; // Guidance enabled bit - but not shown in UI

                // Each request slot is encoded as a type flag plus an index. A slot with no
                // request, or with a request whose Name is null, is written as 0x7FFF.
                SetRequestTests(defined.FrontLeftTyrePressureTest, ref vehicle.TestTmpsFrontLeft);
                SetRequestTests(defined.FrontRightTyrePressureTest, ref vehicle.TestTmpsFrontRight);
                SetRequestTests(defined.RearLeftTyrePressureTest, ref vehicle.TestTmpsRearLeft);
                SetRequestTests(defined.RearRightTyrePressureTest, ref vehicle.TestTmpsRearRight);
                SetRequestTests(defined.VehicleSpeedTest, ref vehicle.TestVehicleSpeed);
                SetRequestTests(defined.RpmTest, ref vehicle.TestRpm);
                SetRequestTests(defined.SteeringAngleTest, ref vehicle.TestSteeringAngle);
                SetRequestTests(defined.BatteryVoltageTest, ref vehicle.TestBatteryVoltage);
                SetRequestTests(defined.IgnitionTest, ref vehicle.TestIgnition);
                SetRequestTests(defined.HandbrakeTest, ref vehicle.TestHandbrake);
                SetRequestTests(defined.BrakePedalTest, ref vehicle.TestBrakePedal);
                SetRequestTests(defined.PowerBackDoorOpenClosedState, ref vehicle.PowerBackDoorOpenClosedState);
                SetRequestTests(defined.PowerBackDoorMonitorCalibration, ref vehicle.PowerBackDoorMonitorCalibration);
                SetRequestTests(defined.PowerBackDoorClearCalibration, ref vehicle.PowerBackDoorClearCalibration);
                SetRequestTests(defined.PowerBackDoorVerifyClearCalibration, ref vehicle.PowerBackDoorVerifyClearCalibration);
                SetRequestTests(defined.HeadlightsOnTest, ref vehicle.TestHeadlightsOn);
                SetRequestTests(defined.HeadlightsOffTest, ref vehicle.TestHeadlightsOff);
                SetRequestTests(defined.TransitModeEnableTest, ref vehicle.TestTransitModeEnable);
                SetRequestTests(defined.TransitModeDisableTest, ref vehicle.TestTransitModeDisable);
                
                // Rebuilt from zero, mirroring the two configuration bits decoded in
                // CreateVehicleList.
                vehicle.VehicleConfiguration = 0;
                if (defined.IsRightHandDrive)
                {
                    vehicle.VehicleConfiguration |= 0x1;
                }

                if (defined.VehicleSupportsNonDefaultDrive)
                {
                    vehicle.VehicleConfiguration |= 0x2;
                }

                // Each named vehicle adds exactly one marshalled record, in list order.
                foreach (byte magic in vehicle.StructureToByteArray())
                    collection.Add(magic);
            }

            return collection.ToArray();
        }

        private RequestDefinition SetRequestTest(ushort testIndex, ObservableCollection<BroadcastRequestDefinition> broadcastRequests, ObservableCollection<ObdRequestDefinition> obdRequests)
        {
            // Fallback when the code's index is beyond the chosen collection, for example 0x7FFF
            // written for an empty slot, unless a collection has more than 4096 entries.
            RequestDefinition definition = RequestDefinitions[0];
            // The top four bits hold the signal type. A value that isn't a defined CanSignalType,
            // such as the 0x7000 in 0x7FFF, is treated as broadcast.
            ushort flags = (ushort)(testIndex & 0xF000);
            CanSignalType type = CanSignalType.Broadcast;
            if (Enum.IsDefined(typeof(CanSignalType), flags))
            {
                type = (CanSignalType)flags;
            }

            // The low twelve bits are the index, so the range is 0 to 4095.
            testIndex &= 0x0FFF;
            switch (type)
            {
                case CanSignalType.Obd:
                    // Stored indexes are offset by one, so a stored 2 selects element 3. The
                    // bounds check makes out-of-range codes use the fallback instead of throwing.
                    if (obdRequests.Count > testIndex + 1)
                    {
                        definition = obdRequests[testIndex + 1];
                    }

                    break;
                default:
                    if (broadcastRequests.Count > testIndex + 1)
                    {
                        definition = broadcastRequests[testIndex + 1];
                    }

                    break;
            }

            return definition;
        }

        /// <summary>
        /// Inverse of SetRequestTest. A request that is neither broadcast nor OBD leaves data as it
        /// was.
        /// </summary>
        private void SetRequestTests(RequestDefinition requestDefinition, ref ushort data)
        {
            if (requestDefinition == null || requestDefinition.Name == null)
            {
                data = 0x7FFF;
            }
            else if (requestDefinition is BroadcastRequestDefinition)
            {
                // The position is reduced by one to undo the offset applied on load. For example,
                // the broadcast request at position 3 is stored as 2 ORed with the broadcast flag,
                // and reading it back gives element 3 again.
                data = (ushort)(_broadcastRequests.IndexOf((BroadcastRequestDefinition)requestDefinition) - 1);
                data |= (ushort)CanSignalType.Broadcast;
            }
            else if (requestDefinition is ObdRequestDefinition)
            {
                data = (ushort)(_obdRequests.IndexOf((ObdRequestDefinition)requestDefinition) - 1);
                data |= (ushort)CanSignalType.Obd;
            }
        }

        internal void CheckCentrelineSettings(VirtualGateDefinition centrelineTestSplit,
            VirtualGateDefinition centrelineTestRightHandSplit, double centrelineTestDistance, double centrelineTestPreStartDistance)
        {
            // Every entry is visited, including the placeholder, and each vehicle is checked on
            // its own.
            foreach (VehicleDefinition vehicle in Defined)
            {
                // Applies only when ConfigType is exactly "JP", and only to vehicles whose own
                // split is not valid; vehicles that already have a valid split keep their split
                // and distances.
                if (!vehicle.CentrelineTestSplit.IsValid && string.Equals(ConfigType, "JP"))
                {
                    // The left-hand split is preferred. The right-hand split is used only when the
                    // left-hand one is invalid, and each vehicle gets a new VirtualGateDefinition
                    // built from it.
                    if (centrelineTestSplit.IsValid)
                    {
                        vehicle.CentrelineTestSplit = new VirtualGateDefinition(centrelineTestSplit);
                    }
                    else if (centrelineTestRightHandSplit.IsValid)
                    {
                        vehicle.CentrelineTestSplit = new VirtualGateDefinition(centrelineTestRightHandSplit);
                    }

                    // The distances are copied only if a valid split was actually found. If both
                    // given splits are invalid, the vehicle is left unchanged.
                    if (vehicle.CentrelineTestSplit.IsValid)
                    {
                        vehicle.CentrelineTestDistance = centrelineTestDistance;
                        vehicle.CentrelineTestPreStartDistance = centrelineTestPreStartDistance;
                    }

                }
            }
        }
    }
}
