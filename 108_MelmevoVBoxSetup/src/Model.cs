/*
 * Gives typed access to a device EEPROM image. The constructor passes a byte array and the
 * EepromDefinition type to a structure-creation helper and keeps the returned struct in the eeprom
 * field. EepromDefinition and the nested structs use sequential layout with Pack = 1, so fields
 * follow each other with no alignment gaps. Each field's byte offset is the sum of the sizes
 * declared before it. Fixed Size values and ByValArray lengths pin those offsets, so reordering,
 * inserting or resizing any field shifts every field after it.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable SA1300 // Element must begin with upper-case letter
#pragma warning disable SA1307 // Accessible fields must begin with upper-case letter
#pragma warning disable SA1649 // File name should match first type name

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Each instance holds one parsed copy of the image, taken once at construction.
    /// </summary>
    internal class Model
#pragma warning restore SA1649 // File name should match first type name
    {
        /// <summary>
        /// With Flags the values combine bitwise: LowDynamicKf | NoisyImu is 3, and ToString on 3
        /// yields both names.
        /// </summary>
        [Flags]
        public enum KfStatusBits
        {
            /// <summary>
            /// Because None is zero, HasFlag(None) is true for every value, so test the individual
            /// bits instead.
            /// </summary>
            None = 0,
            LowDynamicKf = 1,
            NoisyImu = 2,
        }

        /// <summary>
        /// EepromDefinition is a value type, so copying this field to a local copies every scalar
        /// field, while the array fields still refer to the same arrays. Scalar edits made on a
        /// copy are lost unless written back to this field.
        /// </summary>
        internal EepromDefinition eeprom;

        /// <summary>
        /// The helper's object result is unboxed by the cast, which throws InvalidCastException if
        /// it is not an EepromDefinition. The byte array is expected to follow the EepromDefinition
        /// layout.
        /// </summary>
        internal Model(byte[] data)
        {
            this.eeprom = (EepromDefinition)Core.StructureFunctions.Create(data, typeof(EepromDefinition));
        }

        /// <summary>
        /// Size = 8 * 1024 makes the marshaled struct at least 8192 bytes. If the declared fields
        /// add up to less, the remainder is trailing padding after Checksum.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 8 * 1024)]
        internal struct EepromDefinition
        {
            internal byte LocationZero;
            /// <summary>
            /// ByValArray with SizeConst embeds the array inline at a fixed length. Marshaling
            /// creates a managed array of exactly 25 elements here, whatever bytes the text
            /// contains.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            internal sbyte[] EepromVersionString;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            internal sbyte[] EepromVersionDate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            internal sbyte[] EepromVersionTime;
            /// <summary>
            /// LocationZero is at offset 0 and the three text arrays take 25, 20 and 20 bytes at
            /// offsets 1, 26 and 46, so LogChannels1 starts at 66. With Pack = 1 there is no
            /// rounding up to a 4-byte boundary.
            /// </summary>
            internal uint LogChannels1;
            internal uint LogChannels2a;
            internal uint TelemetryChannels1;
            internal uint TelemetryChannels2a;
            internal ushort DebugBits;
            internal byte CompatibilityMode;
            /// <summary>
            /// Continuing from 66, the four uints end at 81, DebugBits is 82–83 and
            /// CompatibilityMode is 84, so GpsMinimumSpeed sits at odd offset 85. Default packing
            /// would insert a pad byte here and move every later field.
            /// </summary>
            internal ushort GpsMinimumSpeed;
            internal ushort GpsMinimumTime;
            internal uint CanOutputIdentifier1;
            internal uint CanOutputIdentifier2;
            internal uint CanOutputIdentifier3;
            internal uint CanOutputIdentifier4;
            internal byte CanBtr0;
            internal byte CanBtr1;
            internal uint CanOutputIdentifierF;
            internal uint FrequencyConstant2;
            internal ushort FrequencyMinSpeed;
            internal ushort FrequencyMaxSpeed;
            internal uint AnalogueConstant1;
            internal uint AnalogueConstant2;
            internal ushort AnalogueMinSpeed;
            internal ushort AnalogueMaxSpeed;
            internal byte SkipCounterReload;
            public OutputConfigureFrequencyDefinition OutputConfigureFrequency;
            internal uint NewAnalogueConstant1;
            internal uint NewAnalogueConstant2;
            internal ushort NewAnalogueMinSpeed;
            internal ushort NewAnalogueMaxSpeed;
            internal short VoltageOffset;
            internal uint CanOutputIdentifier5;
            internal ushort GpsVelocityZero;
            internal ushort BrakeTriggerActivationSpeed;
            internal ushort BrakeVelocityZero;
            internal ushort BrakeTriggerReload;
            internal uint LogChannels3;
            internal byte VciVehicleCanBtr0;
            internal byte VciVehicleCanBtr1;
            internal byte KeepLoggingTime;
            internal byte ClosedCanBus;
            internal float CoastTime;
            internal byte ReceiverTime;
            internal uint OptionsFlags;
            internal uint LogChannels2b;
            internal uint TelemetryChannels2b;
            internal uint CanOutputIdentifier6;
            internal uint CanOutputIdentifierA;
            internal uint CanOutputIdentifierB;
            internal uint CanOutputIdentifierC;
            internal uint CanOutputIdentifierD;
            internal byte CanOutputIdentifierAToIdentifierHEnable;
            internal byte CanActiveTermination;
            internal sbyte Dtls;
            internal byte NewImuKalmanRequired;
            internal ushort VehicleSeperationMode;
            internal byte VehicleSeperationModeSpare;
            internal ushort VehicleSeperationModeCode;
            internal uint ReceiverTimeOffsetCode;
            internal uint ReceiverTimeOffset;
            internal uint OverTemperature;
            internal uint OverTemperatureHysteresis;
            internal byte SerialUpdateRate;
            internal uint GroupPollIdentifier;
            internal byte HardwareLevel;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            internal byte[] GpsSpeed;
            internal uint CanOutputIdentifierE;
            internal byte AdasSmoothingLevel;
            /// <summary>
            /// An array of structs with ByValArray is laid out element by element, so these 16
            /// entries take 16 times the element struct's size inline, and changing that struct
            /// moves everything after this field.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal CanModulesDefinition[] CanModules;
            internal KalmanFilterDefinition KalmanFilter;
            internal byte SmiLevel;
            internal uint CanPassThroughEnable;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal uint[] CanPassThroughIdentifier;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal CanPassThroughChannelsDefinition[] CanPassThroughChannels;
            internal ushort ElevationMaskConfigured;
            internal ushort ElevationMask;
            internal sbyte DgpsMode;
            internal byte TextRseValue;
            internal uint DgpsBaudRate;
            internal uint CanOutputIdentifierG;
            internal uint CanOutputIdentifierH;
            internal byte CanOutputIdentifierIToIdentifierPEnable;
            internal uint CanOutputIdentifierI;
            internal byte SlRollModeEnabled;
            internal uint CanOutputIdentifierJ;
            internal uint CanOutputIdentifierK;
            internal uint CanOutputIdentifierL;
            internal uint CanOutputIdentifierM;
            internal uint CanOutputIdentifierN;
            internal uint CanOutputIdentifierO;
            internal uint CanOutputIdentifierP;
            internal byte CanOutputIdentifierQToIdentifierXEnable;
            internal uint CanOutputIdentifierQ;
            internal uint CanOutputIdentifierR;
            internal uint CanOutputIdentifierS;
            internal uint CanOutputIdentifierT;
            internal uint CanOutputIdentifierU;
            internal uint CanOutputIdentifierV;
            internal uint CanOutputIdentifierW;
            internal uint CanOutputIdentifierX;
            internal byte CanOutputIdentifierYToIdentifierF1Enable;
            internal uint CanOutputIdentifierY;
            internal uint CanOutputIdentifierZ;
            internal uint CanOutputIdentifierA1;
            internal uint CanOutputIdentifierB1;
            internal uint CanOutputIdentifierC1;
            internal uint CanOutputIdentifierD1;
            internal uint CanOutputIdentifierE1;
            internal uint CanOutputIdentifierF1;
            /// <summary>
            /// Spare arrays reserve bytes so later fields keep their offsets. A new field carved
            /// from a spare must shrink its SizeConst by the new field's size, or every following
            /// offset shifts.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
            internal byte[] Spare;
            internal byte AdasTargetLogControl;
            internal byte AdasMultiTarget;
            internal sbyte CustomJavasSmiLevel;
            internal uint LogChannels4;
            internal byte IsSlipEnabled;
            /// <summary>
            /// Doubles and floats here sit at unaligned offsets, which Pack = 1 allows. Their bytes
            /// are copied in the host's byte order.
            /// </summary>
            internal double StaticPoint2LongitudeRadians;
            internal double StaticPoint2LatitudeRadians;
            internal double StaticPoint2Altitude;
            internal double StaticPointLongitudeRadians;
            internal double StaticPointLatitudeRadians;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal byte[] Spare1;
            /// <summary>
            /// Embedded by value, so its own layout size counts toward every later offset in this
            /// struct.
            /// </summary>
            internal DigitalPulseOutputDefinition DigitalPulseOutput;
            internal uint EEpromSpecialCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal VehicleSeparationDefinition[] VehicleSeparationUnit;
            internal double StaticPointAltitude;
            internal float LongitudeRangeOffsetRemote;
            internal float LatitudeRangeOffsetRemote;
            internal float LongitudeRangeOffsetLocal;
            internal float LatitudeRangeOffsetLocal;
            internal float AdasSmoothSpeedThreshold;
            internal float AdasSmoothDistance;
            internal sbyte Oem1DoppSmsmValue;
            internal float Oem1DoppBandValue;
            internal float Oem1GpsEngine1Separation;
            internal sbyte Oem1SwapAntennas;
            internal short LateralAccelerationSmoothingLevel;
            internal short LongitudinalAccelerationSmoothingLevel;
            internal short SlipSmoothingLevel;
            internal short PitchSmoothingLevel;
            internal sbyte CustomSmi;
            internal byte HighSpeedLoggingEnabled;
            internal float LngRangeOffsetTarget2;
            internal float LaneDepartureFrontLeftOffsetWidth;
            internal float LaneDepartureFrontLeftOffsetLength;
            internal float LaneDepartureFrontLeftOffsetHeight;
            internal float LaneDepartureFrontRightOffsetWidth;
            internal float LaneDepartureFrontrightOffsetLength;
            internal float LaneDepartureFrontrightOffsetHeight;
            internal byte AdasAngleSmoothingLevel;
            internal byte ClosedCanBus2;
            internal uint NewEepromSpecialCode;
            internal byte ModuleCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal VehicleSeparationDefinition[] LaneDepartureUnit;
            internal uint CanOutputIdentifier7;
            internal uint CanOutputIdentifier8;
            internal uint CanOutputIdentifier9;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            internal byte[] Spare2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            internal CanModuleConfigurationDefinition[] CanModuleConfiguration;
            internal byte CanDelayEnabled;
            internal float LeverArmImu2GpsX;
            internal float LeverArmImu2GpsY;
            internal float LeverArmImu2GpsZ;
            internal byte ImuRoofMountEnabled;
            internal byte RobotMode;
            internal byte SpareB;
            /// <summary>
            /// Byte holding the same bits as the Model.KfStatusBits enum; casting it to that enum
            /// gives, for example, 3 when both LowDynamicKf and NoisyImu are set.
            /// </summary>
            internal byte KfStatusBits;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
            internal byte[] Spare3;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal VciUnitDefinition[] InternalVCIUnitPart2;
            internal byte CanBusConfig;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal VciUnitDefinition[] InternalVCIUnitPart1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal AdvancedLoggingFilterDefinition[] AdvancedLoggingFilter;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            internal VBox3AnalogueOutputDefinition[] AnalogueOutput;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            internal AnalogueDefinition[] InternalAnalogue;
            internal uint SerialNumber;
            internal byte UnitType;
            internal ushort Checksum4096;
            internal sbyte DataAtTarget;
            internal ImuParametersDefinition ImuParameters;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 28)]
            internal byte[] Spare4;
            internal float LeverArmImuRoofMountX;
            internal float LeverArmImuRoofMountY;
            internal float LeverArmImuRoofMountZ;
            /// <summary>
            /// VCIUnit_t is embedded by value, 16 bytes for each of these two fields.
            /// </summary>
            internal VCIUnit_t imu_WheelSpeed1;
            internal VCIUnit_t imu_WheelSpeed2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal byte[] Spare5;
            internal sbyte DtlsCheckByte;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal VehicleSeparationDefinition[] LaneDepartureUnit2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal VehicleSeparationDefinition[] VehicleSeparationUnit2Part1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal VehicleSeparationDefinition[] VehicleSeparationUnit2Part2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal VehicleSeparationDefinition[] XSensorUnit;
            internal sbyte IaFilterDebug;
            /// <summary>
            /// A 607-byte reserve between IaFilterDebug and the wheel lever arm. Taking fields from
            /// it without reducing SizeConst by the same amount would move LeverArmImuToWheelX and
            /// everything after it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 607)]
            internal byte[] Spare6;
            internal float LeverArmImuToWheelX;
            internal float LeverArmImuToWheelY;
            internal float LeverArmImuToWheelZ;
            internal sbyte UseWheelSpeed;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 74)]
            internal byte[] Spare7;
            internal float Oem1DualAntennaCoGOffsetLatRange;
            internal float Oem1DualAntennaCoGOffsetLngRange;
            internal float Oem1DualAntennaFrontLeftOffsetLatRange;
            internal float Oem1DualAntennaFrontLeftOffsetLngRange;
            internal float Oem1DualAntennaFrontRightOffsetLatRange;
            internal float Oem1DualAntennaFrontRightOffsetLngRange;
            internal float Oem1DualAntennaRearLeftOffsetLatRange;
            internal float Oem1DualAntennaRearLeftOffsetLngRange;
            internal float Oem1DualAntennaRearRightOffsetLatRange;
            internal float Oem1DualAntennaRearRightOffsetLngRange;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal VehicleSeparationDefinition[] SlipAngleUnit;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal VehicleSeparationDefinition[] VehicleSeparationUnit2;
            /// <summary>
            /// Each reference lane point is 24 bytes: three doubles.
            /// </summary>
            internal LaneDeparturePointDefinition AdasOffsetReferenceLanePoint1;
            internal LaneDeparturePointDefinition AdasOffsetReferenceLanePoint2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 480)]
            internal byte[] Spare8;
            internal uint CanOutputIdentifierG1;
            internal uint CanOutputIdentifierH1;
            internal uint CanOutputIdentifierI1;
            internal uint CanOutputIdentifierJ1;
            internal uint CanOutputIdentifierK1;
            internal uint CanOutputIdentifierL1;
            internal uint CanOutputIdentifierM1;
            internal uint CanOutputIdentifierN1;
            internal byte CanOutputIdentifierG1ToIdentifierN1Enable;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 59)]
            internal byte[] Spare9;
            internal int RobotBlendMode;
            internal uint LaneDepartureNumber;
            internal ushort KBExtraCanChannels;
            /// <summary>
            /// Last declared field. Any padding added by Size comes after it.
            /// </summary>
            internal ushort Checksum;
        }

        /// <summary>
        /// Thirty doubles of 8 bytes each make exactly the declared 240 bytes, so the Size
        /// attribute adds no padding here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 240)]
        internal struct ImuParametersDefinition
        {
            internal double TimeStep;
            internal double InitialAccelerationUncertainty;
            internal double AccelerationCorrelationTime;
            internal double AccelerationScaleFactorUncertainty;
            internal double AccelerationScaleFactorRandomWalk;
            internal double AccelerationCrossCoupleUncertainty;
            internal double InitialGyroUncertainty;
            internal double GyroCorrelationTime;
            internal double GyroScaleFactorUncertainty;
            internal double GyroScaleFactorRandomWalk;
            internal double GyroCrossCoupleUncertainty;
            internal double GyroDepBiasUncertainty;
            internal double AccelerometerXRandomWalk;
            internal double AccelerometerYRandomWalk;
            internal double AccelerometerZRandomWalk;
            internal double AccelerometerXBiasVariation;
            internal double AccelerometerYBiasVariation;
            internal double AccelerometerZBiasVariation;
            internal double GyroXRandomWalk;
            internal double GyroYRandomWalk;
            internal double GyroZXRandomWalk;
            internal double GyroXBiasVariation;
            internal double GyroYBiasVariation;
            internal double GyroZBiasVariation;
            internal double InitialRollErrorStd;
            internal double InitialPitchErrorStd;
            internal double InitialYawErrorStd;
            internal double UnusedLeverArmImu2GpsX;
            internal double UnusedLeverArmImu2GpsY;
            internal double UnusedLeverArmImu2GpsZ;
        }

        /// <summary>
        /// Three doubles make exactly the declared 24 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 8 + 8 + 8)]
        internal struct GpsParametersDefinition
        {
            internal double InitialVelocityUncertainty;
            internal double InitialPositionUncertainty;
            internal double GpsTimeStep;
        }

        /// <summary>
        /// Eight LaneDeparturePointDefinition entries of 24 bytes each fill the declared 24 * 8 =
        /// 192 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 24 * 8)]
        internal struct LaneDepartureDefinition
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal LaneDeparturePointDefinition[] LaneDetail;
        }

        /// <summary>
        /// Three consecutive doubles with no padding, 24 bytes in all. This matches the Size used
        /// wherever points are embedded.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 8 + 8 + 8)]
        internal struct LaneDeparturePointDefinition
        {
            internal double LatitudeRadians;
            internal double LongitudeRadians;
            internal double Altitude;
        }

        /// <summary>
        /// The fields add up to 18 bytes: 6 flag bytes, 2 padding bytes and 5 shorts. The declared
        /// Size of 8 + 10 + 10 = 28 leaves 10 trailing bytes after MeasurementThreshold.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 8 * 1 + 2 * 5 + 10)]
        internal struct SwitchesDefinition
        {
            internal byte KalmanFilterOn;
            internal byte KalmanFilterInitialised;
            internal byte ConstantGravity;
            internal byte ZUPT;
            internal byte KFMU;
            internal byte KFReInitialise;
            /// <summary>
            /// Pack = 1 inserts nothing, so these two explicit bytes place NumberOfGnssForZUPT at
            /// offset 8 and the five shorts at offsets 8 to 17.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            internal byte[] Padding;
            internal short NumberOfGnssForZUPT;
            internal short HorizontalPosP0Threshold;
            internal short VerticalPosP0Threshold;
            internal short MeasureCovRatioThreshold;
            internal short MeasurementThreshold;
        }

        /// <summary>
        /// The declared size 4 + 1 + 1 + 1 + 1 + 4 + 4 = 16 equals the field sizes in order, so
        /// Scale sits at offset 8 and Offset at offset 12.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 4 + 1 + 1 + 1 + 1 + 4 + 4)]
        public struct VCIUnit_t
        {
            public uint RequestID;
            public byte RequestPositionStart;
            public byte RequestLength;
            public byte RequestDirection;
            public byte DLC;
            public float Scale;
            public float Offset;
        }

        /// <summary>
        /// Size fixes each element at 30 bytes when the fields fit, so a 16-element array of it
        /// spans 16 × 30 = 480 bytes in the EEPROM layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 30)]
        internal struct VehicleSeparationDefinition
        {
            internal ChannelScaleOffsetDefinition ScaleOffset;
            internal StringTenBytes Name;
            internal StringNineBytes Units;
            internal byte DataType;
            internal ushort Status;
        }
    }
}
