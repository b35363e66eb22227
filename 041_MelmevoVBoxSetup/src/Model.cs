/*
 * Mirrors the unit's EEPROM layout as packed sequential structures, so that a raw byte image can
 * be read as named fields. The constructor passes the whole byte array to
 * StructureFunctions.Create to fill EepromDefinition. Other code then reads and writes fields of
 * the public eeprom instance; LapBeacon, for example, takes its gate settings from StartLine,
 * FinishLine and Splits and writes them back. With Pack = 1 no padding goes between fields, so
 * field order, field types and the fixed array lengths decide every byte offset.
 */
using System;
using System.Runtime.InteropServices;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    public class Model
    {
        #region EepromDefinition

        /// <summary>
        /// Members take the values 0 to 7 in declaration order, so inserting or reordering names
        /// changes how a stored value decodes. The underlying type is int, so the EEPROM field
        /// takes four bytes.
        /// </summary>
        public enum GpsEngineType
        {
            Javad,
            Ublox,
            Sx2,
            Oem1,
            Oem1Dual,
            B110,
            UBloxM9,
            Unknown
        }

        /// <summary>
        /// Size sets the marshalled size to 24 bytes, padded at the end if the fields take less.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 24)]
        public struct AnalogueOutputDefinition
        {
            #region fields

            public AnalogueDigitalIOMode Mode;
            public float Scale;
            public float Offset;
            public float TestValue;
            public UInt32 Polarity;
            public UInt32 PulseWidth;

            #endregion
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 4)]
        public struct DigitalInputDefinition
        {
            #region fields

            public AnalogueDigitalIOMode Mode;

            #endregion
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 20)]
        public struct DigitalOutputDefinition
        {
            #region fields

            public AnalogueDigitalIOMode Mode;
            public float PulsesPerMetre;
            public float TestValue;
            public UInt32 Polarity;
            public UInt32 PulseWidth;

            #endregion
        }

        /// <summary>
        /// Eight 4-byte floats, matching Size = 32.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 32)]
        public struct NmeaMessageSpeedsDefinition
        {
            #region fields

            public float Gga;
            public float Gll;
            public float Gsa;
            public float Gst;
            public float Gsv;
            public float Rmc;
            public float Vtg;
            public float Zda;

            #endregion
        }

        /// <summary>
        /// Four 8-byte doubles fill exactly the declared 32 bytes, the length LapBeacon expects
        /// when it downloads a captured gate. Coordinates are in radians, and LapBeacon treats a
        /// gate whose main pair is zero as unset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 32)]
        public struct VirtualGateDefinition
        {
            public double LongitudeRadians;
            public double LatitudeRadians;

            public double LongitudeRadiansMinus10;
            public double LatitudeRadiansMinus10;
        }
        #endregion

        /// <summary>
        /// A public field rather than a property, so callers can change it in place or pass it by
        /// ref, as LapBeacon.PropertyHasChanged requires.
        /// </summary>
        public EepromDefinition eeprom;

        /// <summary>
        /// The byte array is read as a whole EEPROM image in EepromDefinition's layout.
        /// </summary>
        public Model(byte[] data)
        {
            this.eeprom = (EepromDefinition)StructureFunctions.Create(data, typeof(EepromDefinition));
        }
        /// <summary>
        /// No Size is given, so the marshalled size is the packed sum of all fields, with the
        /// fixed-length arrays counted inline.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EepromDefinition
        {
            public byte LocationZero;
            /// <summary>
            /// ByValArray with SizeConst embeds a fixed number of elements inline, so the array
            /// occupies that many slots whatever it holds.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            public sbyte[] EepromVersionString;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public sbyte[] EepromVersionDate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public sbyte[] EepromVersionTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] Spare;

            public float GpsVelocityZero;

            public uint CanOutputIdentifier1;
            public uint CanOutputIdentifier2;
            public uint CanOutputIdentifier3;
            public uint CanOutputIdentifier4;
            public uint CanOutputIdentifier5;
            public uint CanOutputIdentifier6;
            public uint CanOutputIdentifier7;

            public byte CanBtr0;
            public byte CanBtr1;

            public short CanActiveTermination;

            public float BrakeTriggerActivationSpeed;
            public float BrakeVelocityZero;
            public uint BrakeTriggerReload;

            public int GpsUtcTime;
            public int OptionsFlags;
            public int DeltaTimeDifferenceDueToLeapSeconds;

            public uint HardwareLevel;

            public float CurrentGpsUpdateRateHzMain;
            public NmeaMessageSpeedsDefinition GpsUpdateRateHzNmea;

            public SerialBaudRate NmeaBaudRate;

            public float SmiLevel;

            public uint EepromSpecialCode;

            public DigitalInputDefinition DigitalInput;
            public DigitalOutputDefinition DigitalOutput;
            public AnalogueOutputDefinition AnalogueOutput;

            /// <summary>
            /// Each gate takes 32 bytes. GateWidth holds metres, which LapBeacon converts to user
            /// units for display.
            /// </summary>
            public VirtualGateDefinition StartLine;
            public VirtualGateDefinition FinishLine;
            public float GateWidth;

            public float LateralAccelerationSmoothLevel;
            public float LongitudinalAccelerationSmoothLevel;
            public float VelocityKiolmetresPerHourSmoothLevel;
            public float VelocityMetresPerSecondSmoothLevel;
            public float RadiusOfTurnSmoothLevel;

            public byte DgpsModeRequired;
            public byte CanDelay;

            public byte RollModeEnabled;
            public byte SwapAntennas;

            public float HeadingOffset;
            public float PitchOffset;

            /// <summary>
            /// Distance between dual antennas
            /// </summary>
            public float DualAntennaSeparation;
            /// <summary>
            /// CoG lateral offset (relative to vehicle centre line)
            /// </summary>
            public float DualAntennaCoGLateralOffset;
            /// <summary>
            /// CoG longitudinal offset (relative to vehicle transverce axes)
            /// </summary>
            public float DualAntennaCoGLongitudinalOffset;
            public float DualAntennaFrontLeftLateralOffset;
            /// <summary>
            /// Longitudinal offset (relative to vehicle transverce axes)
            /// </summary>
            public float DualAntennaFrontLeftLongitudinalOffset;

            public float DualAntennaFrontRightLateralOffset;
            /// <summary>
            /// Longitudinal offset (relative to vehicle transverce axes)
            /// </summary>
            public float DualAntennaFrontRightLongitudinalOffset;

            public float DualAntennaRearLeftLateralOffset;
            /// <summary>
            /// Longitudinal offset (relative to vehicle transverce axes)
            /// </summary>
            public float DualAntennaRearLeftLongitudinalOffset;

            public float DualAntennaRearRightLateralOffset;
            /// <summary>
            /// Longitudinal offset (relative to vehicle transverce axes)
            /// </summary>
            public float DualAntennaRearRightLongitudinalOffset;

            public UInt32 ElevationMask;

            public float GyroScale1;
            public float GyroOffset1;

            public float GyroScale2;
            public float GyroOffset2;

            public float MinimumSpeed;

            /// <summary>
            /// Eight gates inline, 8 × 32 = 256 bytes. LapBeacon reads every entry and writes slots
            /// up to its own MaximumSplitCount.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public VirtualGateDefinition[] Splits;
            /// <summary>
            /// LapBeacon widens this to a double for editing and narrows it back to float when
            /// writing.
            /// </summary>
            public float TimeBeforeReTrigger;
            /// <summary>
            /// LapBeacon treats this as a flag: zero is off, and enabling it stores 255.
            /// </summary>
            public int LapTimingSplitToSplitTime;
            public int LapTimingCanPulseWidth;

            public float CorrectedDistanceNominatedSpeed;

            public float DecelTestStartSpeed;

            public float DecelTestEndSpeed;

            public int CorrectedDistanceAuto;

            public float NmeaUpdateRateHzAtt;

            public int SlipModuleEnabled;

            /// <summary>
            /// Reserved block whose length fixes the offset of every field after it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3360)]
            public byte[] Spare3;

            public uint CanOutputIdentifier8;
            public uint CanOutputIdentifier9;
            public uint CanOutputIdentifierA;
            public uint CanOutputIdentifierB;
            public uint CanOutputIdentifierC;
            public uint CanOutputIdentifierD;

            /// <summary>
            /// Stored as the enum's int value, four bytes.
            /// </summary>
            public GpsEngineType GpsEngineType;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] UpgradeMessage;

            public UInt32 SerialNumber;
           
            public UInt16 UnitType;
            public UInt16 Checksum;
        }
    }
}
