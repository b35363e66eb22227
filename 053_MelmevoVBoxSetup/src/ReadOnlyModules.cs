using Melmevo.VBox.Setup.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Holds the fixed channel layouts for add-on modules that cannot describe themselves, and
    /// picks one from unit type, serial number, version and the current ADAS mode. The static
    /// layouts are shared instances, so anything returned from them must be treated as read only.
    /// </summary>
    public class ReadOnlyModules
    {
        /// <summary>
        /// List of modules that can support read only attributes. This is the list we use in our GetModules method.
        /// </summary>
        private static List<short> Modules = new List<short>()
        {
            0x0017, // IMU
            0x002B, // Internal Slip
            0x004D, // Lane Departure
            0x0055, // ADAS (single target)
            0x0057, // ADAS (multi target)
            0x0062, // Imu Attitude
            0x0065, // Steering Wheel Sensor
        };

        /// <summary>
        /// This module has 4 data channels
        /// 
        /// Torque
        /// Torque_Spd
        /// Angle
        /// Spd
        /// Serial Number - 99995
        /// </summary>
        internal static ReadOnlyModule SteeringWheelSensor = new ReadOnlyModule(0x0065, new List<ReadOnlyChannel>()
        {
            new ReadOnlyChannel("Torque", "Nm", 0.01),
            new ReadOnlyChannel("Torque_Spd", "Nm/s", 1),
            new ReadOnlyChannel("Angle", "°", 0.1),
            new ReadOnlyChannel("Angle_spd", "°/s", 1),
        });

        /// <summary>
        /// This module has 7 data channels
        /// 
        /// YawRate
        /// X_Accel
        /// Y_Accel
        /// Temp
        /// PitchRate
        /// RollRate
        /// Z_Accel
        /// </summary>
        internal static ReadOnlyModule Imu = new ReadOnlyModule(0x0017, new List<ReadOnlyChannel>()
        {
            new ReadOnlyChannel("YawRate", "°/s"),
            new ReadOnlyChannel("X_Accel", "g"),
            new ReadOnlyChannel("Y_Accel", "g"),
            new ReadOnlyChannel("Temp", "°C"),
            new ReadOnlyChannel("PitchRate", "°/s"),
            new ReadOnlyChannel("RollRate", "°/s"),
            new ReadOnlyChannel("Z_Accel", "g"),
        });

        /// <summary>
        /// This module has 14 data channels
        /// 
        /// True_Head
        /// Slip_Angle
        /// Pitch_Ang.
        /// Lat_Vel.
        /// Yaw_Rate
        /// Roll_Angle
        /// Lng_Vel.
        /// Slip_COG
        /// Slip_FL
        /// Slip_FR
        /// Slip_RL
        /// Slip_RR
        /// SlipHead
        /// RobotHead
        /// Serial Number - 30003
        /// </summary>
        internal static ReadOnlyModule InternalSlip = new ReadOnlyModule(0x002B, new List<ReadOnlyChannel>()
        {
            new ReadOnlyChannel("True_Head", "°"),
            new ReadOnlyChannel("Slip_Angle", "°"),
            new ReadOnlyChannel("Pitch_Ang.", "°"),
            new ReadOnlyChannel("Lat._Vel.", "km/h"),
            new ReadOnlyChannel("Yaw_Rate", "km/h"),
            new ReadOnlyChannel("Roll_Angle", "°"),
            new ReadOnlyChannel("Lng._Vel.", "km/h"),
            new ReadOnlyChannel("Slip_COG", "°"),
            new ReadOnlyChannel("Slip_FL", "°"),
            new ReadOnlyChannel("Slip_FR", "°"),
            new ReadOnlyChannel("Slip_RL", "°"),
            new ReadOnlyChannel("Slip_RR", "°"),
            new ReadOnlyChannel("SlipHead", "°"),
            new ReadOnlyChannel("RobotHead", "°"),
        }) {SerialNumber = 30003, Version = new Version(1, 1, 0)};

        /// <summary>
        /// This module has 14 data channels
        /// 
        /// Range_FL
        /// Lat Spd FL
        /// TTLC FL
        /// Range_FR
        /// Lat Spd FR
        /// TTLC FR
        /// Angle
        /// Status
        /// Range_RL
        /// Lat Spd RL
        /// TTLC RL
        /// Range_RR
        /// Lat Spd RR
        /// TTLC RR
        /// </summary>
        internal static ReadOnlyModule LaneDeparture = new ReadOnlyModule(0x004D, new List<ReadOnlyChannel>()
        {
            new ReadOnlyChannel("Range_FL", "Metres"),
            new ReadOnlyChannel("Lat Spd FL", "km/h"),
            new ReadOnlyChannel("TTLC FL", "Seconds"),
            new ReadOnlyChannel("Range_FR", "Metres"),
            new ReadOnlyChannel("Lat Spd FR", "km/h"),
            new ReadOnlyChannel("TTLC FR", "Seconds"),
            new ReadOnlyChannel("Angle", "°"),
            new ReadOnlyChannel("Status", "(none)"),
            new ReadOnlyChannel("Range_RL", "Metres"),
            new ReadOnlyChannel("Lat Spd RL", "km/h"),
            new ReadOnlyChannel("TTLC RL", "Seconds"),
            new ReadOnlyChannel("Range_RR", "Metres"),
            new ReadOnlyChannel("Lat Spd RR", "km/h"),
            new ReadOnlyChannel("TTLC RR", "Seconds"),
        }) {Version = new Version(2, 1, 0)};

        /// <summary>
        /// This module has 7 data channels
        /// 
        /// Head_imu
        /// Pitch_imu
        /// Roll_imu
        /// Pos.Qual.
        /// Lng_Jerk
        /// Lat_Jerk
        /// Head_imu2
        /// Serial Number - 30007
        /// </summary>
        internal static ReadOnlyModule ImuAttitude = new ReadOnlyModule(0x0062, new List<ReadOnlyChannel>()
        {
            new ReadOnlyChannel("Head_imu", "°"),
            new ReadOnlyChannel("Pitch_imu", ""),
            new ReadOnlyChannel("Roll_imu", ""),
            new ReadOnlyChannel("Pos.Qual.", ""),
            new ReadOnlyChannel("Lng_Jerk", ""),
            new ReadOnlyChannel("Lat_Jerk", ""),
            new ReadOnlyChannel("Head_imu2", "°"),
        }) { SerialNumber = 30007, Version = new Version(0, 0, 0) };

        /// <summary>
        /// This module has 15 data channels
        /// 
        /// Range-tg{x}
        /// LngRsv-tg{x}
        /// LatRsv-tg{x}
        /// LatRreftg{x}
        /// T2Csv-tg{x}
        /// T2C2sv-tg{x}
        /// RelSpd-tg{x}
        /// LngRtg-tg{x}
        /// LatRtg-tg{x}
        /// Angle-tg{x}
        /// Latdif-tg{x}
        /// Lngdif-tg{x}
        /// Pntsv-tg{x}
        /// Pnttg{x}-sv
        /// LngRreftg{x}
        /// </summary>
        internal static ReadOnlyModule Adas1 = new ReadOnlyModule(0x0055, new List<ReadOnlyChannel>()
        {
            new ReadOnlyChannel("Range-tg{x}", "Metres"),
            new ReadOnlyChannel("LngRsv-tg{x}", "Metres"),
            new ReadOnlyChannel("LatRsv-tg{x}", "Metres"),
            new ReadOnlyChannel("LatRreftg{x}", "Metres"),
            new ReadOnlyChannel("T2Csv-tg{x}", "Seconds"),
            new ReadOnlyChannel("T2C2sv-tg{x}", "Seconds"),
            new ReadOnlyChannel("RelSpd-tg{x}", "km/h"),
            new ReadOnlyChannel("LngRtg-tg{x}", "Metres"),
            new ReadOnlyChannel("LatRtg-tg{x}", "Metres"),
            new ReadOnlyChannel("Angle-tg{x}", "°"),
            new ReadOnlyChannel("Latdif-tg{x}", "Minutes"),
            new ReadOnlyChannel("Lngdif-tg{x}", "Minutes"),
            new ReadOnlyChannel("Pntsv-tg{x}", "(none)"),
            new ReadOnlyChannel("Pnttg{x}-sv", "(none)"),
            new ReadOnlyChannel("LngRreftg{x}", "Metres")
        }) { Version = new Version(6, 0, 0) };

        /// <summary>
        /// This module has 12 data channels
        /// 
        /// Spd-tg{x}
        /// Accel-tg{x}
        /// LngSsv-tg{x}
        /// LatSsv-tg{x}
        /// Status-tg{x}
        /// Status-sv
        /// LkTime-tg{x}
        /// App_Mode
        /// SepTim-tg{x}
        /// T2Ctg-tg{x}
        /// Yawdif-tg{x}
        /// YawRat-tg{x}
        /// </summary>
        internal static ReadOnlyModule Adas2 = new ReadOnlyModule(0x0057, new List<ReadOnlyChannel>()
        {
            new ReadOnlyChannel("Spd-tg{x}", "km/h"),
            new ReadOnlyChannel("Accel-tg{x}", "g"),
            new ReadOnlyChannel("LngSsv-tg{x}", "km/h"),
            new ReadOnlyChannel("LatSsv-tg{x}", "km/h"),
            new ReadOnlyChannel("Status-tg{x}", "(none)"),
            new ReadOnlyChannel("Status-sv", "(none)"),
            new ReadOnlyChannel("LkTime-tg{x}", "(none)"),
            new ReadOnlyChannel("App_Mode", "(none)"),
            new ReadOnlyChannel("SepTim-tg{x}", "Seconds"),
            new ReadOnlyChannel("T2Ctg-tg{x}", "Seconds"),
            new ReadOnlyChannel("Yawdif-tg{x}", "°"),
            new ReadOnlyChannel("YawRat-tg{x}", "°/s")
        }) { Version = new Version(6, 0, 0) };

        /// <summary>
        /// This module has 12 data channels
        /// 
        /// Spd-sv
        /// Accel-sv
        /// LngSsv-tg1
        /// LatSsv-tg1
        /// Status-tg1
        /// Status-sv
        /// LkTime-sv
        /// App_Mode
        /// SepTim-tg1
        /// T2Ctg-tg1
        /// Yawdif-tg1
        /// YawRat-sv
        /// </summary>
        internal static ReadOnlyModule SingleTargetTargetAdas2 = new ReadOnlyModule(0x0057, new List<ReadOnlyChannel>()
        {
            new ReadOnlyChannel("Spd-sv", "km/h"),
            new ReadOnlyChannel("Accel-sv", "g"),
            new ReadOnlyChannel("LngSsv-tg1", "km/h"),
            new ReadOnlyChannel("LatSsv-tg1", "km/h"),
            new ReadOnlyChannel("Status-tg1", "(none)"),
            new ReadOnlyChannel("Status-sv", "(none)"),
            new ReadOnlyChannel("LkTime-sv", "(none)"),
            new ReadOnlyChannel("App_Mode", "(none)"),
            new ReadOnlyChannel("SepTim-tg1", "Seconds"),
            new ReadOnlyChannel("T2Ctg-tg1", "Seconds"),
            new ReadOnlyChannel("Yawdif-tg1", "°"),
            new ReadOnlyChannel("YawRat-sv", "°/s"),
        })
        { Version = new Version(6, 0, 0) };

        /// <summary>
        /// This module has 16 data channels
        /// 
        /// ID1
        /// Range1
        /// Lat_Range1
        /// Lng_Range1
        /// TTC1
        /// Angle1
        /// ID2
        /// Range2
        /// Lat_Range2
        /// Lng_Range2
        /// TTC2
        /// Angle2
        /// ID3
        /// Range3
        /// Lat_Range3
        /// Lng_Range3
        /// </summary>
        internal static ReadOnlyModule MultiStaticPoint1 = new ReadOnlyModule(0x0055, new List<ReadOnlyChannel>()
        {
            new ReadOnlyChannel("ID1", ""),
            new ReadOnlyChannel("Range1", "Metres"),
            new ReadOnlyChannel("Lat_Range1", "Metres"),
            new ReadOnlyChannel("Lng_Range1", "Metres"),
            new ReadOnlyChannel("TTC1", "Seconds"),
            new ReadOnlyChannel("Angle1", "°"),
            new ReadOnlyChannel("ID2", ""),
            new ReadOnlyChannel("Range2", "Metres"),
            new ReadOnlyChannel("Lat_Range2", "Metres"),
            new ReadOnlyChannel("Lng_Range2", "Metres"),
            new ReadOnlyChannel("TTC2", "Seconds"),
            new ReadOnlyChannel("Angle2", "°"),
            new ReadOnlyChannel("ID3", ""),
            new ReadOnlyChannel("Range3", "Metres"),
            new ReadOnlyChannel("Lat_Range3", "Metres"),
            new ReadOnlyChannel("Lng_Range3", "Metres"),
        }) { SerialNumber = 30000, Version = new Version(6, 0, 0) };

        /// <summary>
        /// This module has 14 data channels
        /// 
        /// TTC3
        /// Angle3
        /// ID4
        /// Range4
        /// Lat_Range4
        /// Lng_Range4
        /// TTC4
        /// Angle4
        /// ID5
        /// Range5
        /// Lat_Range5
        /// Lng_Range5
        /// TTC5
        /// Angle5
        /// </summary>
        internal static readonly ReadOnlyModule MultiStaticPoint2 = new ReadOnlyModule(0x0057, new List<ReadOnlyChannel>()
        {
            new ReadOnlyChannel("TTC3", "Seconds"),
            new ReadOnlyChannel("Angle3", "°"),
            new ReadOnlyChannel("ID4", ""),
            new ReadOnlyChannel("Range4", "Metres"),
            new ReadOnlyChannel("Lat_Range4", "Metres"),
            new ReadOnlyChannel("Lng_Range4", "Metres"),
            new ReadOnlyChannel("TTC4", "Seconds"),
            new ReadOnlyChannel("Angle4", "°"),
            new ReadOnlyChannel("ID5", ""),
            new ReadOnlyChannel("Range5", "Metres"),
            new ReadOnlyChannel("Lat_Range5", "Metres"),
            new ReadOnlyChannel("Lng_Range5", "Metres"),
            new ReadOnlyChannel("TTC5", "Seconds"),
            new ReadOnlyChannel("Angle5", "°"),
        }) { SerialNumber = 30002, Version = new Version(6, 0, 0) };

        /// <summary>
        /// This module has 12 data channels
        /// 
        /// Range-tg1
        /// LngRsv-tg1
        /// LatRsv-tg1
        /// LatRreftg1
        /// T2Csv-tg1
        /// T2C2sv-tg1
        /// RelSpd-tg1
        /// LngRtg-tg1
        /// LatRtg-tg1
        /// Angle-tg1
        /// Latdif-tg1
        /// Lngdif-tg1
        /// </summary>
        internal static ReadOnlyModule StaticPoint1 = new ReadOnlyModule(0x0055, new List<ReadOnlyChannel>()
        {
            new ReadOnlyChannel("Range-tg1", "Metres"),
            new ReadOnlyChannel("LngRsv-tg1", "Metres"),
            new ReadOnlyChannel("LatRsv-tg1", "Metres"),
            new ReadOnlyChannel("LatRreftg1", "Metres"),
            new ReadOnlyChannel("T2Csv-tg1", "Seconds"),
            new ReadOnlyChannel("T2C2sv-tg1", "Seconds"),
            new ReadOnlyChannel("RelSpd-tg1", "km/h"),
            new ReadOnlyChannel("LngRtg-tg1", "Metres"),
            new ReadOnlyChannel("LatRtg-tg1", "Metres"),
            new ReadOnlyChannel("Angle-tg1", "°"),
            new ReadOnlyChannel("Latdif-tg1", "Minutes"),
            new ReadOnlyChannel("Lngdif-tg1", "Minutes"),
        }) { SerialNumber = 30000, Version = new Version(6, 0, 0) };

        /// <summary>
        /// This module has 12 data channels
        /// 
        /// Spd-tg1
        /// Accel-tg1
        /// LngSsv-tg1
        /// LatSsv-tg1
        /// Status-tg1
        /// Status-sv
        /// LkTime-tg1
        /// App_Mode
        /// SepTim-tg1
        /// T2Ctg-tg1
        /// YawDif-tg1
        /// YawRat-tg1
        /// </summary>
        internal static ReadOnlyModule StaticPoint2 = new ReadOnlyModule(0x0057, new List<ReadOnlyChannel>()
        {
            new ReadOnlyChannel("Spd-tg1", "km/h"),
            new ReadOnlyChannel("Accel-tg1", "g"),
            new ReadOnlyChannel("LngSsv-tg1", ""),
            new ReadOnlyChannel("LatSsv-tg1", ""),
            new ReadOnlyChannel("Status-tg1", "(none)"),
            new ReadOnlyChannel("Status-sv", "(none)"),
            new ReadOnlyChannel("LkTime-tg1", "(none)"),
            new ReadOnlyChannel("App_Mode", "(none)"),
            new ReadOnlyChannel("SepTim-tg1", "Seconds"),
            new ReadOnlyChannel("T2Ctg-tg1", "Seconds"),
            new ReadOnlyChannel("YawDif-tg1", "°"),
            new ReadOnlyChannel("YawRat-tg1", "°/s"),
        }) { SerialNumber = 30002, Version = new Version(6, 0, 0) };

        /// <summary>
        /// This module has 13 data channels
        /// 
        /// Range-tg1
        /// LngRsv-tg1
        /// LatRsv-tg1
        /// LngRef-tg1
        /// LatRef-tg1
        /// LnRtg1-tg1
        /// LaRtg1-tg1
        /// Angle-tg1
        /// Spd-tg1
        /// Status-tg1
        /// LaneR-tg1
        /// LkTime-tg1
        /// LaneR-sv
        /// Serial Number - 99996
        /// </summary>
        internal static ReadOnlyModule OneTarget = new ReadOnlyModule(0x0065, new List<ReadOnlyChannel>()
        {
            new ReadOnlyChannel("Range-tg1", "Metres"),
            new ReadOnlyChannel("LngRsv-tg1", "Metres"),
            new ReadOnlyChannel("LatRsv-tg1", "Metres"),
            new ReadOnlyChannel("LngRef-tg1", "Metres"),
            new ReadOnlyChannel("LatRef-tg1", "Metres"),
            new ReadOnlyChannel("LnRtg1-tg1", "Metres"),
            new ReadOnlyChannel("LaRtg1-tg1", "Metres"),
            new ReadOnlyChannel("Angle-tg1", "°"),
            new ReadOnlyChannel("Spd-tg1", "km/h"),
            new ReadOnlyChannel("Status-tg1", "(N/A)"),
            new ReadOnlyChannel("LaneR-tg1", "Metres"),
            new ReadOnlyChannel("LkTime-tg1", "(N/A)"),
            new ReadOnlyChannel("LaneR-sv", "Metres"),
        }) { SerialNumber = 99996, Version = new Version(1, 0, 0) };

        /// <summary>
        /// This module has 12 data channels
        /// 
        /// Range-tg2
        /// LngRsv-tg2
        /// LatRsv-tg2
        /// LngRef-tg2
        /// LatRef-tg2
        /// LnRtg1-tg2
        /// LaRtg1-tg2
        /// Angle-tg2
        /// Spd-tg2
        /// Status-tg2
        /// LaneR-tg2
        /// LkTime-tg2
        /// Serial Number - 99997
        /// </summary>
        internal static ReadOnlyModule TwoTarget = new ReadOnlyModule(0x0065, new List<ReadOnlyChannel>()
        {
            new ReadOnlyChannel("Range-tg2", "Metres"),
            new ReadOnlyChannel("LngRsv-tg2", "Metres"),
            new ReadOnlyChannel("LatRsv-tg2", "Metres"),
            new ReadOnlyChannel("LngRef-tg2", "Metres"),
            new ReadOnlyChannel("LatRef-tg2", "Metres"),
            new ReadOnlyChannel("LnRtg1-tg2", "Metres"),
            new ReadOnlyChannel("LaRtg1-tg2", "Metres"),
            new ReadOnlyChannel("Angle-tg2", "°"),
            new ReadOnlyChannel("Spd-tg2", "km/h"),
            new ReadOnlyChannel("Status-tg2", "(N/A)"),
            new ReadOnlyChannel("LaneR-tg2", "Metres"),
            new ReadOnlyChannel("LkTime-tg2", "(N/A)"),
        }) { SerialNumber = 99997, Version = new Version(1, 0, 0) };

        /// <summary>
        /// This module has 15 data channels
        /// 
        /// Range-tg{x}
        /// LngRsv-tg{x}
        /// LatRsv-tg{x}
        /// LngRef-tg{x}
        /// LatRef-tg{x}
        /// LnRtg1-tg{x}
        /// LaRtg1-tg{x}
        /// Angle-tg{x}
        /// Spd-sv
        /// Status-tg1
        /// Status-sv
        /// Status-tg2
        /// Status-tg3
        /// LaneR-tg{x}
        /// LkTime-tg{x}
        /// Serial Number - 99996
        /// </summary>
        internal static ReadOnlyModule ThreeTargetTargetx = new ReadOnlyModule(0x0065, new List<ReadOnlyChannel>()
        {
            new ReadOnlyChannel("Range-tg{x}", "Metres"),
            new ReadOnlyChannel("LngRsv-tg{x}", "Metres"),
            new ReadOnlyChannel("LatRsv-tg{x}", "Metres"),
            new ReadOnlyChannel("LngRef-tg{x}", "Metres"),
            new ReadOnlyChannel("LatRef-tg{x}", "Metres"),
            new ReadOnlyChannel("LnRtg1-tg{x}", "Metres"),
            new ReadOnlyChannel("LaRtg1-tg{x}", "Metres"),
            new ReadOnlyChannel("Angle-tg{x}", "°"),
            new ReadOnlyChannel("Spd-sv", "km/h"),
            new ReadOnlyChannel("Status-tg1", "(N/A)"),
            new ReadOnlyChannel("Status-sv", "(N/A)"),
            new ReadOnlyChannel("Status-tg2", "(N/A)"),
            new ReadOnlyChannel("Status-tg3", "(N/A)"),
            new ReadOnlyChannel("LaneR-tg{x}", "Metres"),
            new ReadOnlyChannel("LkTime-tg{x}", "(N/A)"),
        }) { SerialNumber = 99996, Version = new Version(1, 0, 0) };

        /// <summary>
        /// This module has 13 data channels
        /// 
        /// Range-tg3
        /// LngRsv-tg3
        /// LatRsv-tg3
        /// LngRef-tg3
        /// LatRef-tg3
        /// LnRtg1-tg3
        /// LaRtg1-tg3
        /// Angle-tg3
        /// Spd-tg3
        /// Status-tg3
        /// LaneR-tg3
        /// LkTime-tg3
        /// TTC1-tg3
        /// Serial Number - 99998
        /// </summary>
        internal static ReadOnlyModule ThreeTarget = new ReadOnlyModule(0x0065, new List<ReadOnlyChannel>()
        {
            new ReadOnlyChannel("Range-tg3", "Metres"),
            new ReadOnlyChannel("LngRsv-tg3", "Metres"),
            new ReadOnlyChannel("LatRsv-tg3", "Metres"),
            new ReadOnlyChannel("LngRef-tg3", "Metres"),
            new ReadOnlyChannel("LatRef-tg3", "Metres"),
            new ReadOnlyChannel("LnRtg1-tg3", "Metres"),
            new ReadOnlyChannel("LaRtg1-tg3", "Metres"),
            new ReadOnlyChannel("Angle-tg3", "°"),
            new ReadOnlyChannel("Spd-tg3", "km/h"),
            new ReadOnlyChannel("Status-tg3", "(N/A)"),
            new ReadOnlyChannel("LaneR-tg3", "Metres"),
            new ReadOnlyChannel("LkTime-tg3", "(N/A)"),
            new ReadOnlyChannel("TTC1-tg3", "Metres"),
        }) { SerialNumber = 99998, Version = new Version(1,0,0) };

        /// <summary>
        /// This function is used to get a psudo read only module if the module we are using it on have been set up properly
        /// </summary>
        /// <param name="module">The module we are trying to get it's information</param>
        /// <param name="vbox">The selected VBox in VBox Setup</param>
        /// <returns></returns>
        internal static ReadOnlyModule? GetModule(CanModule module, SpeedSensorModule vbox)
        {
            // ReadOnlyModule is a struct, so null here means no layout applies. Every path that
            // finds no match leaves it null.
            ReadOnlyModule? result = null;

            // A VBox that does not implement ISupportsReadOnlyModules never gets a layout,
            // whatever module is attached.
            if (vbox is ISupportsReadOnlyModules)
            {
                // Any unit type not in Modules returns null. A new module type needs adding both
                // here and to the switch below, or it is never matched.
                if (Modules.Contains(module.UnitType))
                {
                    switch (module.UnitType)
                    {
                        case 0x0017:
                            result = Imu;
                            break;
                        case 0x002B:
                            result = InternalSlip;
                            break;
                        case 0x004D:
                            result = LaneDeparture;
                            break;
                        case 0x0055:
                        case 0x0057:
                            // Unit types 0x0055 and 0x0057 only have layouts in ADAS modes. If the
                            // VBox is not an IAdas, the result stays null.
                            if (vbox is IAdas adas)
                            {
                                result = GetAdasModule(adas, module);
                            }
                            break;
                        case 0x0062:
                            result = ImuAttitude;
                            break;
                        case 0x0065:
                            // Unit type 0x0065 is shared by the steering wheel sensor and the
                            // three-target ADAS modules. Serial 99995 must be tested first so the
                            // steering sensor is never sent through the ADAS lookup.
                            if (module.SerialNumber == 99995)
                            {
                                result = SteeringWheelSensor;
                            }
                            else if (vbox is IAdas adass)
                            {
                                result = GetAdasModule(adass, module);
                            }
                            break;
                    }
                }

                // A version check runs only when a layout was found.
                if (result != null)
                {
                    // if we have a version number but theules have differnt version numbers it's not a psudo module
                    if (result.Value.Version != null)
                    {
                        // System.Version.Equals returns false for a null argument. So a module
                        // reporting no version loses any layout that carries a version. Layouts
                        // built on the fly by GetAdasModule have a null Version, so they skip this
                        // check. The static ones, such as StaticPoint1 (6.0.0) or OneTarget
                        // (1.0.0), must match the module exactly.
                        if (!result.Value.Version.Equals(module.Version))
                        {
                            // On a version mismatch the module is treated as not having a fixed
                            // layout at all. There is no fallback to a nearer version.
                            result = null;
                        }
                    }
                }
            }

            // Returns null when the VBox, unit type, serial, ADAS mode or version does not match.
            return result;
        }

        /// <summary>
        /// This is used to get the right read only module based on the module we're looking at, the version of the documentation and the instrument
        /// </summary>
        /// <param name="adas">The adas we are going to look at</param>
        /// <param name="module">The module we are trying to get it's information</param>
        /// <returns></returns>
        private static ReadOnlyModule? GetAdasModule(IAdas adas, CanModule module)
        {
            // The layout depends on the serial number and on the VBox's current ADAS mode and
            // sub-mode. Any combination not listed below returns null.
            ReadOnlyModule? result = null;

            // Modes without a case here give no layout.
            switch (adas.Adas.CurrentAdasMode)
            {
                case AdasMode.StaticPoint:
                    // 0x7530 is 30000 and 0x7532 is 30002, the same serials stored on StaticPoint1
                    // and StaticPoint2.
                    if (module.SerialNumber == 0x7530)
                    {
                        result = StaticPoint1;
                    }
                    else if (module.SerialNumber == 0x7532)
                    {
                        result = StaticPoint2;
                    }
                    break;
                case AdasMode.MultiStaticPoint:
                    // Uses the same two serials as static point mode, but maps them to the multi
                    // static point layouts.
                    if (module.SerialNumber == 0x7530)
                    {
                        result = MultiStaticPoint1;
                    }
                    else if (module.SerialNumber == 0x7532)
                    {
                        result = MultiStaticPoint2;
                    }
                    break;
                case AdasMode.SingleTarget:
                    if (module.SerialNumber == 0x7530)
                    {
                        // In single target mode, serial 0x7530 gives the same layout for Subject
                        // and Target. Any other sub-mode gives null.
                        if (adas.Adas.CurrentAdasSubMode == BaseModulesResources.Subject || adas.Adas.CurrentAdasSubMode == BaseModulesResources.Target)
                        {
                            // Builds a new module with "{x}" replaced by "1". Its Version stays
                            // null, so GetModule's version check is skipped. The serial number is
                            // copied from the attached module.
                            result = new ReadOnlyModule(module.UnitType, Adas1.GetModifiedChannelNames("1")) {SerialNumber = module.SerialNumber};
                        }
                    }
                    else if (module.SerialNumber == 0x7532)
                    {
                        // For serial 0x7532 the sub-mode selects between two different channel
                        // sets.
                        if (adas.Adas.CurrentAdasSubMode == BaseModulesResources.Subject)
                        {
                            result = new ReadOnlyModule(module.UnitType, Adas2.GetModifiedChannelNames("1")) { SerialNumber = module.SerialNumber };
                        }
                        else if (adas.Adas.CurrentAdasSubMode == BaseModulesResources.Target)
                        {
                            // This returns the shared static instance. Its Version of 6.0.0 is
                            // checked in GetModule, unlike the layouts built on the fly.
                            result = SingleTargetTargetAdas2;
                        }
                    }
                    break;
                case AdasMode.MultiTarget:
                    // Multi target mode only has layouts for the Subject sub-mode. Other sub-modes
                    // return null.
                    if (adas.Adas.CurrentAdasSubMode == BaseModulesResources.Subject)
                    {
                        switch (module.SerialNumber)
                        {
                            // Serials 0x7530 and 0x7532 carry target 1. 0x7534 (30004) and 0x7535
                            // (30005) carry target 2, using the same Adas1 and Adas2 templates
                            // with "{x}" replaced by "2".
                            case 0x7530:
                                result = new ReadOnlyModule(module.UnitType, Adas1.GetModifiedChannelNames("1")) { SerialNumber = module.SerialNumber };
                                break;
                            case 0x7532:
                                result = new ReadOnlyModule(module.UnitType, Adas2.GetModifiedChannelNames("1")) { SerialNumber = module.SerialNumber };
                                break;
                            case 0x7534:
                                result = new ReadOnlyModule(module.UnitType, Adas1.GetModifiedChannelNames("2")) { SerialNumber = module.SerialNumber };
                                break;
                            case 0x7535:
                                result = new ReadOnlyModule(module.UnitType, Adas2.GetModifiedChannelNames("2")) { SerialNumber = module.SerialNumber };
                                break;
                        }
                    }
                    break;
                case AdasMode.OneTarget:
                    // One target mode maps serials the same way as single target mode.
                    switch (module.SerialNumber)
                    {
                        case 0x7530:
                            if (adas.Adas.CurrentAdasSubMode == BaseModulesResources.Subject || adas.Adas.CurrentAdasSubMode == BaseModulesResources.Target)
                            {
                                result = new ReadOnlyModule(module.UnitType, Adas1.GetModifiedChannelNames("1")) { SerialNumber = module.SerialNumber };
                            }
                            break;
                        case 0x7532:
                            if (adas.Adas.CurrentAdasSubMode == BaseModulesResources.Subject)
                            {
                                result = new ReadOnlyModule(module.UnitType, Adas2.GetModifiedChannelNames("1")) { SerialNumber = module.SerialNumber };
                            }
                            else if (adas.Adas.CurrentAdasSubMode == BaseModulesResources.Target)
                            {
                                result = SingleTargetTargetAdas2;
                            }
                            break;
                    }
                    break;
                case AdasMode.TwoTarget:
                    // Two target mode uses the same serial-to-target mapping as multi target mode,
                    // again only for Subject.
                    if (adas.Adas.CurrentAdasSubMode == BaseModulesResources.Subject)
                    {
                        switch (module.SerialNumber)
                        {
                            case 0x7530:
                                result = new ReadOnlyModule(module.UnitType, Adas1.GetModifiedChannelNames("1")) { SerialNumber = module.SerialNumber };
                                break;
                            case 0x7532:
                                result = new ReadOnlyModule(module.UnitType, Adas2.GetModifiedChannelNames("1")) { SerialNumber = module.SerialNumber };
                                break;
                            case 0x7534:
                                result = new ReadOnlyModule(module.UnitType, Adas1.GetModifiedChannelNames("2")) { SerialNumber = module.SerialNumber };
                                break;
                            case 0x7535:
                                result = new ReadOnlyModule(module.UnitType, Adas2.GetModifiedChannelNames("2")) { SerialNumber = module.SerialNumber };
                                break;
                        }
                    }
                    break;
                case AdasMode.ThreeTarget:
                    // In three target mode the Subject sub-mode uses the static OneTarget,
                    // TwoTarget and ThreeTarget layouts. These carry Version 1.0.0, so the module
                    // must report exactly that version.
                    if (adas.Adas.CurrentAdasSubMode == BaseModulesResources.Subject)
                    {
                        // Each of the three serials maps to one target's layout, and the checks
                        // are exclusive.
                        if (module.SerialNumber == 0x185FC)
                        {
                            result = OneTarget;
                        }
                        else if (module.SerialNumber == 0x185FD)
                        {
                            result = TwoTarget;
                        }
                        else if (module.SerialNumber == 0x185FE)
                        {
                            result = ThreeTarget;
                        }
                    }
                    else if (adas.Adas.CurrentAdasSubMode == BaseModulesResources.Target1)
                    {
                        // In a Target n sub-mode, only the serial matching that target gets a
                        // layout. The other two serials return null.
                        if (module.SerialNumber == 0x185FC)
                        {
                            // For example, "Range-tg{x}" becomes "Range-tg1". Names without "{x}",
                            // such as "Spd-sv" or "Status-tg2", are kept as they are.
                            result = new ReadOnlyModule(module.UnitType, ThreeTargetTargetx.GetModifiedChannelNames("1")) { SerialNumber = module.SerialNumber };
                        }
                    }
                    else if (adas.Adas.CurrentAdasSubMode == BaseModulesResources.Target2)
                    {
                        if (module.SerialNumber == 0x185FD)
                        {
                            result = new ReadOnlyModule(module.UnitType, ThreeTargetTargetx.GetModifiedChannelNames("2")) { SerialNumber = module.SerialNumber };
                        }
                    }
                    else if (adas.Adas.CurrentAdasSubMode == BaseModulesResources.Target3)
                    {
                        if (module.SerialNumber == 0x185FE)
                        {
                            result = new ReadOnlyModule(module.UnitType, ThreeTargetTargetx.GetModifiedChannelNames("3")) { SerialNumber = module.SerialNumber };
                        }
                    }
                    break;
            }

            // Null when no mode, sub-mode and serial combination matched.
            return result;
        }
    }

    /// <summary>
    /// This struture is used for storing read only modules from the user manual inside the setup programs
    /// </summary>
    public struct ReadOnlyModule
    {
        /// <summary>
        /// This is used for the last few bytes of the nine data bytes in the adas messages
        /// </summary>
        public byte[] ModuleData { get; internal set; }

        /// <summary>
        /// Keeps a readonly collection of channel information. We don't want the system to be able to modify this list
        /// </summary>
        public ReadOnlyCollection<ReadOnlyChannel> Channels { get; private set; }

        /// <summary>
        /// This is the group poll identifier is always 1024
        /// </summary>
        public int GroupPollIdentifier { get; }

        /// <summary>
        /// This is the can module unit type
        /// </summary>
        public short UnitType { get; private set; }

        /// <summary>
        /// This is the serial number of the module, this may not be known for all of them
        /// </summary>
        public int SerialNumber { get; internal set; }

        /// <summary>
        /// This is the version of the module, for instance the adas1 can message is different between version 5 and 6, some versions might be unknown so they will be null
        /// </summary>
        public Version Version { get; internal set; }

        /// <summary>
        /// This creates our new read only module, we set the unit type the version and create a readonly collection of the read only channels in this structure
        /// </summary>
        /// <param name="unitType">The unit type for this module</param>
        /// <param name="channels">A List of channels we want to create a readonly collection with</param>
        public ReadOnlyModule(short unitType, List<ReadOnlyChannel> channels)
        {
            // The constructor sets every member, as a struct constructor must before it returns.
            UnitType = unitType;
            // ReadOnlyCollection wraps the list given rather than copying it. A later change to
            // that list would show through Channels.
            Channels = new ReadOnlyCollection<ReadOnlyChannel>(channels);
            // Zero means no serial is known. Callers set a real serial through the object
            // initializer.
            SerialNumber = 0;
            // A null Version makes GetModule skip the version comparison for this layout.
            Version = null;
            // 0x400 is 1024. It is the same for every layout and is not settable.
            GroupPollIdentifier = 0x400;
            // Eight bytes, all zero, until set through the internal setter.
            ModuleData = new byte[8];
        }

        /// <summary>
        /// This function is used to change the {x} text in the list of adas channel names
        /// </summary>
        /// <param name="replacementText">The string we're replacing with</param>
        /// <returns>A list of edited channel names</returns>
        internal List<ReadOnlyChannel> GetModifiedChannelNames(string replacementText)
        {
            // Sized to the channel count, since the output always has exactly one entry per
            // channel, in the same order.
            var result = new List<ReadOnlyChannel>(Channels.Count);

            foreach (var channel in Channels)
            {
                // Only the name changes. Units, scale and offset are carried over unchanged. Every
                // occurrence of "{x}" is replaced, and the source layout is left untouched.
                result.Add(new ReadOnlyChannel(channel.Name.Replace("{x}", replacementText), channel.Units, channel.Scale, channel.Offset));
            }

            // A new list each call, so callers can build a module from it without affecting the
            // shared template.
            return result;
        }
    }

    /// <summary>
    /// One channel of a fixed layout: its name, units, scale and offset. Being a struct, it is
    /// copied by value.
    /// </summary>
    public struct ReadOnlyChannel
    {
        /// <summary>
        /// This is the name of the channel
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// This is the units the channel is present in
        /// </summary>
        public string Units { get; private set; }

        /// <summary>
        /// This is the scale for the channel
        /// </summary>
        public double Scale { get; private set; }

        /// <summary>
        /// This is the offset for the channel
        /// </summary>
        public double Offset { get; private set; }

        /// <summary>
        /// This constructs an object for the read only channel
        /// </summary>
        /// <param name="name">The name of the channel</param>
        /// <param name="units">The units the channel is in</param>
        /// <param name="scale">The scale of the chanel</param>
        /// <param name="offset">The offset the channel uses</param>
        public ReadOnlyChannel(string name, string units, double scale = 1, double offset = 0)
        {
            // Scale defaults to 1 and offset to 0 when not given, as for most layouts above. For
            // example, the steering sensor's Torque passes 0.01 and Angle passes 0.1.
            Name = name;
            Units = units;
            Scale = scale;
            Offset = offset;
        }
    }
}
