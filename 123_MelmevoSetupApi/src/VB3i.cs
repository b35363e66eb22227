/*
 * Writes a loaded RCF configuration into a device settings image held in a byte array, placing
 * each value at a fixed offset. LoadSettings is the entry point: it runs one loader per section
 * flagged in SectionsLoaded, in a fixed order, and each loader writes into data directly or
 * through Helper. When the ADAS, VCI or slip-angle section was applied, it finally rebuilds the
 * shared table of internal CAN channel records and the log/serial bit masks from those sections.
 * The logging loader is the only step that talks to the device: it exchanges a GPS speed value
 * over comms and waits on the port.
 */
using Melmevo.FileRoutines;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.SetupApi
{
    internal static class VB3i
    {
        /// <summary>
        /// Sections are applied in this order, and later ones can overwrite earlier bytes. For
        /// example, the A/D loader sets bits 12–15 of the words at 66 and 74 after the logging
        /// loader has written those words whole. Logging runs only when its settings are marked
        /// Configured. The channel table rebuild comes last so that it sees every section's channel
        /// list.
        /// </summary>
        internal static void LoadSettings(RcfFile.RcfLoaded rcfLoaded, CommsRoutines comms, int serialNumber, ref byte[] data)
        {
            bool firmwareChange = false;

            if (rcfLoaded.SectionsLoaded.HasFlag(RcfFile.RcfSections.Logging) && rcfLoaded.LoggingSettings.Configured)
            {
                LoadLoggingSettings(rcfLoaded, comms, ref data);
            }

            if (rcfLoaded.SectionsLoaded.HasFlag(RcfFile.RcfSections.Can))
            {
                LoadCanSettings(rcfLoaded, ref data);
            }

            if (rcfLoaded.SectionsLoaded.HasFlag(RcfFile.RcfSections.Gps))
            {
                LoadGpsSettings(rcfLoaded, ref data);
            }

            if (rcfLoaded.SectionsLoaded.HasFlag(RcfFile.RcfSections.Adas))
            {
                LoadAdasSettings(rcfLoaded, ref data);
                firmwareChange = true;
            }

            if (rcfLoaded.SectionsLoaded.HasFlag(RcfFile.RcfSections.Ad))
            {
                LoadInternalADSettings(rcfLoaded, ref data);
            }

            if (rcfLoaded.SectionsLoaded.HasFlag(RcfFile.RcfSections.Vci))
            {
                LoadInternalVciSettings(rcfLoaded, ref data);
                firmwareChange = true;
            }

            if (rcfLoaded.SectionsLoaded.HasFlag(RcfFile.RcfSections.OutputConfigurations))
            {
                LoadOutputConfigureSettings(rcfLoaded, ref data);
            }

            if (rcfLoaded.SectionsLoaded.HasFlag(RcfFile.RcfSections.SlipAngle))
            {
                LoadInternalSlipAngle(rcfLoaded, ref data);
                firmwareChange = true;
            }

            if (firmwareChange)
            {
                SetInternalCanChannelLogSerial(rcfLoaded, serialNumber, ref data);
            }
        }

        /// <summary>
        /// Decides whether one channel takes the next slot in the current pass, and marks it in the
        /// masks. The rebuild calls this with serialRequired true on the first pass and false on
        /// the second. A logged channel sent over serial is taken only in the first pass, a logged
        /// channel not sent over serial only in the second, and a channel that is not logged never.
        /// Returns true when the slot was used, so the caller advances logCount.
        /// </summary>
        private static bool CheckInternalCanChannelLogSerial(
            bool isLogging,
            bool isSendOverSerial,
            bool serialRequired,
            int logCount,
            ref byte[] data)
        {
            bool valueChanged = false;
            if (isLogging)
            {
                if (serialRequired)
                {
                    if (isSendOverSerial)
                    {
                        // Slots 0–31 go to the word at 70 and later slots to the word at 187, with
                        // the same bitPosition. Because the shift count is masked to five bits,
                        // slot 33 sets bit 1 at 187.
                        Helper.SetInt32BitFlag(true, logCount, ref data, logCount < 32 ? 70 : 187);

                        if (logCount < 32)
                        {
                            // Only the first 32 serial slots also get a bit in the word at 78; a
                            // serial channel in slot 32 or later is marked only at 187.
                            Helper.SetInt32BitFlag(true, logCount, ref data, 78);
                        }

                        valueChanged = true;
                    }
                }
                else
                {
                    if (!isSendOverSerial)
                    {
                        Helper.SetInt32BitFlag(true, logCount, ref data, logCount < 32 ? 70 : 187);

                        valueChanged = true;
                    }
                }
            }

            return valueChanged;
        }

        /// <summary>
        /// Maps an ADAS Tx index to the offset of its 4-byte identifier. Indices outside 0–23 give
        /// -1, which makes Helper.SetInt32Data skip the write.
        /// </summary>
        private static int GetAdasCanTxAddress(int i)
        {
            switch (i)
            {
                case 0: return 199;
                case 1: return 203;
                case 2: return 207;
                case 3: return 211;
                case 4: return 251;
                case 5: return 107;
                case 6: return 513;
                case 7: return 517;
                case 8: return 522;
                case 9: return 535;
                case 10: return 539;
                case 11: return 543;
                case 12: return 546;
                case 13: return 551;
                case 14: return 556;
                case 15: return 560;
                case 16: return 564;
                case 17: return 568;
                case 18: return 572;
                case 19: return 576;
                case 20: return 580;
                case 21: return 584;
                case 22: return 601;
                case 23: return 605;
                default: return -1;
            }
        }

        private static void LoadAdasSettings(RcfFile.RcfLoaded rcfLoaded, ref byte[] data)
        {
            // Mode is stored as a 16-bit value, low byte at 219 and high byte at 220.
            data[219] = (byte)rcfLoaded.AdasSettings.Mode;
            data[220] = (byte)(rcfLoaded.AdasSettings.Mode >> 8);
            data[636] = rcfLoaded.AdasSettings.MultiTarget;

            Helper.SetFloat32Data(rcfLoaded.AdasSettings.SmoothingSpeedThreshold, ref data, 1217);
            Helper.SetFloat32Data(rcfLoaded.AdasSettings.SmoothingDistance, ref data, 1221);

            if (rcfLoaded.AdasSettings.CanTxId != null)
            {
                for (int i = 0; i < rcfLoaded.AdasSettings.CanTxId.Count; i++)
                {
                    // Bit 30 of each configured identifier is an enable flag. It goes to
                    // SetAdasEnabled and is masked out of the stored identifier, so 0x40000123 is
                    // saved as 0x123 with the flag set.
                    SetAdasEnabled((rcfLoaded.AdasSettings.CanTxId[i] & 1073741824) == 1073741824, i, ref data);
                    Helper.SetInt32Data(rcfLoaded.AdasSettings.CanTxId[i] & -1073741825, ref data, GetAdasCanTxAddress(i));
                }
            }

            if (rcfLoaded.AdasModuleSettings != null && rcfLoaded.AdasModuleSettings.Length > 0)
            {
                foreach (RcfInternalModuleSettings internalModule in rcfLoaded.AdasModuleSettings)
                {
                    int address = 0;
                    // Each recognised module serial number selects the base offset of its block of
                    // 30-byte channel records.
                    switch (internalModule.SerialNumber)
                    {
                        case 30000:
                            address = 713;
                            break;
                        case 30001:
                            address = 1280;
                            break;
                        case 30002:
                            address = 7080;
                            break;
                        case 30004:
                            address = 4665;
                            break;
                        case 30005:
                            address = 5145;
                            break;
                    }

                    for (int i = 0; i < internalModule.Channels.Length; i++)
                    {
                        // From channel 8, module 30001 switches to a second base, but the offset
                        // still adds i * 30. Channel 8 therefore lands at 4425 + 240 = 4665 and
                        // channel 9 at 4695.
                        if (internalModule.SerialNumber == 30001 && i == 8)
                        {
                            address = 4425;
                        }

                        // Each record holds scale, offset, a 10-byte name and 9-byte units, using
                        // 27 of its 30 bytes.
                        SetInternalVehicleSeparationChannel(internalModule.Channels[i].Name, internalModule.Channels[i].Units, internalModule.Channels[i].Scale, internalModule.Channels[i].Offset, ref data, address + i * 30);
                    }
                }
            }
        }

        private static void LoadCanSettings(RcfFile.RcfLoaded rcfLoaded, ref byte[] data)
        {
            data[105] = rcfLoaded.CanSettings.Btr0;
            data[106] = rcfLoaded.CanSettings.Btr1;
            // 177 is written whole here, before the SetCanTxData calls below set or clear its bits
            // 0–6. Doing those calls first would let ClosedCanBus replace their bits.
            data[177] = (byte)rcfLoaded.CanSettings.ClosedCanBus;
            data[216] = rcfLoaded.CanSettings.CanTermination;
            data[3545] = rcfLoaded.CanSettings.CanBusConfiguration;
            data[3200] = rcfLoaded.CanSettings.IsCanDelayEnabled ? byte.MaxValue : (byte)0;

            if (rcfLoaded.CanSettings.CanTxIdentifiers != null)
            {
                // Each call pairs a default identifier with the offset of its stored 4-byte
                // identifier and an in-use bit: 769–775 use bits 0–6 of 177, 776–777 bits 0–1 of
                // 1274, 787–788 bits 1–2 of 521 and 802–804 bits 0–2 of 588. A default with no
                // matching entry leaves its bytes as they were.
                SetCanTxData(rcfLoaded.CanSettings.CanTxIdentifiers, ref data, 769u, 89, 177, 0);
                SetCanTxData(rcfLoaded.CanSettings.CanTxIdentifiers, ref data, 770u, 93, 177, 1);
                SetCanTxData(rcfLoaded.CanSettings.CanTxIdentifiers, ref data, 771u, 97, 177, 2);
                SetCanTxData(rcfLoaded.CanSettings.CanTxIdentifiers, ref data, 772u, 101, 177, 3);
                SetCanTxData(rcfLoaded.CanSettings.CanTxIdentifiers, ref data, 773u, 158, 177, 4);
                SetCanTxData(rcfLoaded.CanSettings.CanTxIdentifiers, ref data, 774u, 195, 177, 5);
                SetCanTxData(rcfLoaded.CanSettings.CanTxIdentifiers, ref data, 775u, 1520, 177, 6);
                SetCanTxData(rcfLoaded.CanSettings.CanTxIdentifiers, ref data, 776u, 1524, 1274, 0);
                SetCanTxData(rcfLoaded.CanSettings.CanTxIdentifiers, ref data, 777u, 1528, 1274, 1);
                SetCanTxData(rcfLoaded.CanSettings.CanTxIdentifiers, ref data, 787u, 527, 521, 1);
                SetCanTxData(rcfLoaded.CanSettings.CanTxIdentifiers, ref data, 788u, 531, 521, 2);
                SetCanTxData(rcfLoaded.CanSettings.CanTxIdentifiers, ref data, 802u, 589, 588, 0);
                SetCanTxData(rcfLoaded.CanSettings.CanTxIdentifiers, ref data, 803u, 593, 588, 1);
                SetCanTxData(rcfLoaded.CanSettings.CanTxIdentifiers, ref data, 804u, 597, 588, 2);
            }

            // Pass-through is written only when exactly eight channels are present. Channel i gets
            // enable bit i at 451, its identifier at 455 + 4i and two channel indices at 487 + 2i,
            // so channel 3 uses 467 and 493–494.
            if (rcfLoaded.CanSettings.CanPassThrough != null && rcfLoaded.CanSettings.CanPassThrough.Count == 8)
            {
                for (int i = 0; i < 8; i++)
                {
                    SetCanPassThroughData(rcfLoaded.CanSettings.CanPassThrough[i], i, ref data, 451, 455 + 4 * i, 487 + 2 * i);
                }
            }
        }

        private static void LoadGpsSettings(RcfFile.RcfLoaded rcfLoaded, ref byte[] data)
        {
            data[448] = rcfLoaded.GpsSettings.KalmanFilter.PositionLevel;
            data[449] = rcfLoaded.GpsSettings.KalmanFilter.VelocityLevel;
            data[450] = rcfLoaded.GpsSettings.Optimisation;
            // ElevationMask is split into a little-endian 16-bit pair at 505–506; TimeOffset below
            // keeps only its low byte.
            data[505] = (byte)rcfLoaded.GpsSettings.ElevationMask;
            data[506] = (byte)(rcfLoaded.GpsSettings.ElevationMask >> 8);
            data[507] = rcfLoaded.GpsSettings.DgpsMode;
            data[217] = (byte)rcfLoaded.GpsSettings.TimeOffset;

            Helper.SetInt32Data(rcfLoaded.GpsSettings.BaudRate, ref data, 509);
            // Only bit 0 of 218 is the lever-arm enable; & -2 clears that bit while keeping the
            // other seven.
            data[218] = rcfLoaded.GpsSettings.ImuLeverArm.IsEnabled ? (byte)(data[218] | 1) : (byte)(data[218] & -2);
            Helper.SetFloat32Data(rcfLoaded.GpsSettings.ImuLeverArm.AheadBehind, ref data, 3201);
            Helper.SetFloat32Data(rcfLoaded.GpsSettings.ImuLeverArm.LeftRight, ref data, 3205);
            Helper.SetFloat32Data(rcfLoaded.GpsSettings.ImuLeverArm.AboveBelow, ref data, 3209);
            data[3213] = rcfLoaded.GpsSettings.RoofMountImu.IsEnabled ? byte.MaxValue : (byte)0;

            // The roof-mount offsets end at 4383, so they are written only when the image is at
            // least 4384 bytes. A shorter image still gets the enable byte at 3213 but no offsets.
            if (data.Length >= 4384)
            {
                Helper.SetFloat32Data(rcfLoaded.GpsSettings.RoofMountImu.AheadBehind, ref data, 4372);
                Helper.SetFloat32Data(rcfLoaded.GpsSettings.RoofMountImu.LeftRight, ref data, 4376);
                Helper.SetFloat32Data(rcfLoaded.GpsSettings.RoofMountImu.AboveBelow, ref data, 4380);
            }
        }

        private static void LoadInternalADSettings(RcfFile.RcfLoaded rcfLoaded, ref byte[] data)
        {
            // Four channels in 43-byte records from 3940: scale, offset, 10-byte name, 9-byte
            // units. Channel i's log and serial flags are bit i + 12 of the words at 66 and 74, so
            // channel 0 uses bit 12 and channel 3 uses bit 15.
            for (int i = 0; i < 4; i++)
            {
                Helper.SetFloat32Data(rcfLoaded.InternalAtoDSettings.AtoDChannels[i].Scale, ref data, 3940 + i * 43);
                Helper.SetFloat32Data(rcfLoaded.InternalAtoDSettings.AtoDChannels[i].Offset, ref data, 3944 + i * 43);
                Helper.SetStringData(rcfLoaded.InternalAtoDSettings.AtoDChannels[i].Name, 10, ref data, 3948 + i * 43);
                Helper.SetStringData(rcfLoaded.InternalAtoDSettings.AtoDChannels[i].Units, 9, ref data, 3958 + i * 43);
                Helper.SetInt32BitFlag(rcfLoaded.InternalAtoDSettings.AtoDChannels[i].IsBeingLogged, i + 12, ref data, 66);
                Helper.SetInt32BitFlag(rcfLoaded.InternalAtoDSettings.AtoDChannels[i].IsBeingSentOverSerial, i + 12, ref data, 74);
            }

            data[1244] = rcfLoaded.InternalAtoDSettings.IsHighSpeedLogging ? byte.MaxValue : (byte)0;
        }

        private static void LoadInternalSlipAngle(RcfFile.RcfLoaded rcfLoaded, ref byte[] data)
        {
            data[642] = rcfLoaded.SlipAngleSettings.IsEnabled ? byte.MaxValue : (byte)0;
        }

        private static void LoadInternalVciSettings(RcfFile.RcfLoaded rcfLoaded, ref byte[] data)
        {
            // Channels 0–7 go into 38-byte records from 3546 and channels 8–15 into records from
            // 3241. Channel 10 thus starts at 3241 + 2 * 38 = 3317, and any channel past 15 is not
            // written.
            for (int i = 0; i < rcfLoaded.InternalVci.Channels.Length; i++)
            {
                if (i < 8)
                {
                    SetInternalVciChannel(rcfLoaded.InternalVci.Channels[i], ref data, 3546 + i * 38);
                }
                else if (i < 16)
                {
                    SetInternalVciChannel(rcfLoaded.InternalVci.Channels[i], ref data, 3241 + (i - 8) * 38);
                }
            }
        }

        /// <summary>
        /// Writes the logging masks and serial speed. It then makes sure the device holds the GPS
        /// speed value derived from LogSpeed, changing it over comms only when it differs.
        /// </summary>
        private static void LoadLoggingSettings(RcfFile.RcfLoaded rcfLoaded, CommsRoutines comms, ref byte[] data)
        {
            Helper.SetInt32Data(rcfLoaded.LoggingSettings.Logging1, ref data, 66);
            Helper.SetInt32Data(rcfLoaded.LoggingSettings.Telemetry1, ref data, 74);

            data[176] = rcfLoaded.LoggingSettings.StopLogDelay;
            // 240 starts at 1 and gets one extra bit for SerialSpeed 3, 2 or 0; any other speed
            // leaves just bit 0.
            data[240] = 1;
            switch (rcfLoaded.LoggingSettings.SerialSpeed)
            {
                case 3:
                    data[240] |= 2;
                    break;
                case 2:
                    data[240] |= 4;
                    break;
                case 0:
                    data[240] |= 8;
                    break;
            }

            // Four-byte value sent to the device. LogSpeed 1, 4, 5, 6 and 8 replace some of its
            // bytes; any other LogSpeed sends the initial bytes.
            byte[] realGpsSpeed = new byte[4] { 0x30, 0x2E, 0x30, 0x31 };
            switch (rcfLoaded.LoggingSettings.LogSpeed)
            {
                case 1:
                    realGpsSpeed[3] = 0x32;
                    break;
                case 4:
                    realGpsSpeed[3] = 0x35;
                    break;
                case 5:
                    realGpsSpeed[2] = 0x31;
                    realGpsSpeed[3] = 0x30;
                    break;
                case 6:
                    realGpsSpeed[2] = 0x32;
                    realGpsSpeed[3] = 0x30;
                    break;
                case 8:
                    realGpsSpeed[0] = 0x31;
                    realGpsSpeed[3] = 0x30;
                    break;
            }

            bool sameGpsSpeed = false;
            byte[] buffer = new byte[4];
            // If the read fails, sameGpsSpeed stays false and the value is sent anyway. A read
            // that matches in all four bytes skips the whole update.
            if (comms.GetGpsSpeed(out buffer))
            {
                sameGpsSpeed = true;
                for (int i = 0; i < 4; i++)
                {
                    if (realGpsSpeed[i] != buffer[i])
                    {
                        sameGpsSpeed = false;
                        break;
                    }
                }
            }

            // data records the new value at 246–249 and clears 251 only after SetGpsSpeed reports
            // success. A failed set leaves data unchanged and skips the waiting sequence.
            if (!sameGpsSpeed && comms.SetGpsSpeed(realGpsSpeed))
            {
                for (int i = 0; i < 4; i++)
                {
                    data[246 + i] = realGpsSpeed[i];
                    data[251] = 0;
                }

                // This sequence blocks the calling thread for about a second plus up to 30 s. It
                // pauses, calls MakeNoise and Flush, polls every millisecond until
                // Port.BytesToRead is non-zero or 30 000 ms pass, pauses again and calls
                // MakeQuiet.
                System.Threading.Thread.Sleep(500);

                comms.MakeNoise();

                long startTicks = System.DateTime.Now.Ticks;
                comms.Flush();
                while (comms.Port.BytesToRead == 0)
                {
                    System.Threading.Thread.Sleep(1);

                    // The timeout ends the wait silently; the method does not report whether any
                    // bytes arrived.
                    if (TimeSpan.FromTicks(System.DateTime.Now.Ticks - startTicks) > System.TimeSpan.FromMilliseconds(30000))
                    {
                        break;
                    }
                }

                System.Threading.Thread.Sleep(500);

                comms.MakeQuiet();
            }
        }

        private static void LoadOutputConfigureSettings(RcfFile.RcfLoaded rcfLoaded, ref byte[] data)
        {
            // Nothing here is written unless at least one frequency constant is non-zero. With
            // both at zero, the analogue, level and advanced-condition settings are skipped as
            // well.
            if (rcfLoaded.OutputConfigureSettings.FrequencySettings.Constant1 != 0 || rcfLoaded.OutputConfigureSettings.FrequencySettings.Constant2 != 0)
            {
                Helper.SetInt32Data((int)rcfLoaded.OutputConfigureSettings.FrequencySettings.Constant1, ref data, 132);
                Helper.SetInt32Data((int)rcfLoaded.OutputConfigureSettings.FrequencySettings.Constant2, ref data, 136);
                Helper.SetInt16Data((short)rcfLoaded.OutputConfigureSettings.FrequencySettings.MinimumSpeed, ref data, 140);
                Helper.SetInt16Data((short)rcfLoaded.OutputConfigureSettings.FrequencySettings.MaximumSpeed, ref data, 142);

                for (int i = 0; i < 2; i++)
                {
                    // Maps the configured range onto 0–5 with scale = 5 / (Scale - Offset) and
                    // offset = -Offset * scale. With Scale 60 and Offset 10 the stored pair is 0.1
                    // and -1, taking 10 to 0 and 60 to 5. Equal Scale and Offset give an infinite
                    // float scale rather than an exception.
                    float scale = 5f / (rcfLoaded.OutputConfigureSettings.AnalogueSettings[i].Scale - rcfLoaded.OutputConfigureSettings.AnalogueSettings[i].Offset);
                    float offset = -rcfLoaded.OutputConfigureSettings.AnalogueSettings[i].Offset * scale;
                    // Analogue output records are 13 bytes apart: scale at +0, offset at +4,
                    // channel byte at +12.
                    Helper.SetFloat32Data(scale, ref data, 3898 + i * 13);
                    Helper.SetFloat32Data(offset, ref data, 3902 + i * 13);
                    data[3910 + i * 13] = (byte)rcfLoaded.OutputConfigureSettings.AnalogueSettings[i].ChannelNumber;
                }

                if (rcfLoaded.OutputConfigureLevelSettings.Configured)
                {
                    data[691] = (byte)rcfLoaded.OutputConfigureLevelSettings.ChannelNumber;
                    // Condition sits above bit 0 of 692. Bit 0 is set whenever the channel byte is
                    // not 0xFF, so a channel whose low byte is 255 is stored with bit 0 clear.
                    data[692] = (byte)(rcfLoaded.OutputConfigureLevelSettings.Condition << 1);
                    if (data[691] != byte.MaxValue)
                    {
                        data[692] |= 1;
                    }

                    Helper.SetDouble64Data(rcfLoaded.OutputConfigureLevelSettings.TriggerValue, ref data, 693);
                    Helper.SetDouble64Data(rcfLoaded.OutputConfigureLevelSettings.Hyseresis, ref data, 701);

                    // Eight advanced conditions from LoggingSettings, in 6-byte records from 3850:
                    // channel byte, float value, condition byte. They are written only when the
                    // level settings are Configured.
                    for (int i = 0; i < 8; i++)
                    {
                        data[3850 + i * 6] = (byte)rcfLoaded.LoggingSettings.AdvancedConditions[i].Channel;
                        Helper.SetFloat32Data(rcfLoaded.LoggingSettings.AdvancedConditions[i].Value, ref data, 3851 + i * 6);
                        data[3855 + i * 6] = rcfLoaded.LoggingSettings.AdvancedConditions[i].Condition;
                    }
                }
            }
        }

        /// <summary>
        /// Maps an ADAS index to a flag byte and bit: 0–7 use bits 0–7 of 215, 8 uses bit 0 of 521,
        /// 9–13 use bits 3–7 of 521, 14–21 use bits 0–7 of 555, and 22–23 use bits 2–3 of 588. Bits
        /// 1–2 of 521 are left for the in-use flags of CAN Tx defaults 787 and 788.
        /// </summary>
        private static void SetAdasEnabled(bool isEnabled, int i, ref byte[] data)
        {
            int address = -1;
            byte nextBit = 0;
            switch (i)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                    address = 215;
                    nextBit = Convert.ToByte(i);
                    break;
                case 8:
                    address = 521;
                    nextBit = 0;
                    break;
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                    address = 521;
                    nextBit = Convert.ToByte(i - 6);
                    break;
                case 14:
                case 15:
                case 16:
                case 17:
                case 18:
                case 19:
                case 20:
                case 21:
                    address = 555;
                    nextBit = Convert.ToByte(i - 14);
                    break;
                case 22:
                case 23:
                    address = 588;
                    nextBit = Convert.ToByte(i - 20);
                    break;
            }

            data[address] = isEnabled ? (byte)(data[address] | (1 << nextBit)) : (byte)(data[address] & ~(1 << nextBit));
        }

        /// <summary>
        /// Fills one 26-byte slot of the internal CAN channel table at 1536 + 26 * index: 10-byte
        /// name, 9-byte units, 4-byte serial number, channel byte, then a zero and a 4. The 1664
        /// bytes cleared before the rebuild hold 64 such slots.
        /// </summary>
        private static void SetCanModuleConfiguration(ref byte[] data, int index, string name, string units, int serialNumber, int channel)
        {
            Helper.SetStringData(name, 10, ref data, 1536 + 26 * index);
            Helper.SetStringData(units, 9, ref data, 1546 + 26 * index);
            Helper.SetInt32Data(serialNumber, ref data, 1555 + 26 * index);
            data[1559 + 26 * index] = (byte)channel;
            data[1560 + 26 * index] = byte.MinValue;
            data[1561 + 26 * index] = 4;
        }

        private static void SetCanPassThroughData(CanPassThroughChannel canPassThroughChannel, int i, ref byte[] data, int enableAddress, int idAddress, int channelsAddress)
        {
            data[enableAddress] = canPassThroughChannel.TxIdentifier.IsInUse ? (byte)(data[enableAddress] | (1 << i)) : (byte)(data[enableAddress] & ~(1 << i));
            uint identifier = canPassThroughChannel.TxIdentifier.Identifier;
            if (canPassThroughChannel.TxIdentifier.IsExtended)
            {
                // Bit 31 marks an extended identifier; the four bytes below are stored low byte
                // first.
                identifier |= 2147483648u;
            }

            // The parameter i is reused as the byte counter here, so the enable bit above has to
            // be set before this loop overwrites i.
            for (i = 0; i < 4; i++)
            {
                data[idAddress + i] = (byte)identifier;
                identifier >>= 8;
            }

            data[channelsAddress] = Convert.ToByte(canPassThroughChannel.Channel0Index);
            data[channelsAddress + 1] = Convert.ToByte(canPassThroughChannel.Channel1Index);
        }

        private static void SetCanTxData(List<CanTxIdentifier> canTxIdentifiers, ref byte[] data, uint defaultId, int idAddress, int inUseAddress, int inUseBitPosition)
        {
            // Applies every entry whose DefaultIdentifier equals defaultId. With duplicates, the
            // last entry's identifier and in-use bit remain; with none, nothing changes.
            foreach (CanTxIdentifier txIdentifier in from tx in canTxIdentifiers
                                                where tx.DefaultIdentifier == defaultId
                                                select tx)
            {
                uint identifier = txIdentifier.Identifier;
                if (txIdentifier.IsExtended)
                {
                    identifier |= 2147483648u;
                }

                for (int i = 0; i < 4; i++)
                {
                    data[idAddress + i] = (byte)identifier;
                    identifier >>= 8;
                }

                data[inUseAddress] = txIdentifier.IsInUse ? (byte)(data[inUseAddress] | (1 << inUseBitPosition)) : (byte)(data[inUseAddress] & ~(1 << inUseBitPosition));
            }
        }

        /// <summary>
        /// Rebuilds the internal channel table from scratch. It clears the masks at 70, 78 and 187
        /// and the 1664-byte table at 1536–3199, then walks VCI channels, ADAS module channels and
        /// slip-angle channels twice.
        /// </summary>
        private static void SetInternalCanChannelLogSerial(RcfFile.RcfLoaded rcfLoaded, int serialNumber, ref byte[] data)
        {
            Helper.SetInt32Data(0, ref data, 70);
            Helper.SetInt32Data(0, ref data, 78);
            Helper.SetInt32Data(0, ref data, 187);

            for (int i = 0; i < 1664; i++)
            {
                data[1536 + i] = 0;
            }

            // logCount carries across both passes and all sources. Channels sent over serial
            // therefore fill the lowest slots, and the other logged channels follow in the same
            // source order.
            int logCount = 0;
            for (int j = 0; j < 2; j++)
            {
                if (rcfLoaded.SectionsLoaded.HasFlag(RcfFile.RcfSections.Vci))
                {
                    for (int i = 0; i < rcfLoaded.InternalVci.Channels.Length; i++)
                    {
                        // A VCI channel counts as logged when its Status is non-zero. The slot
                        // records the channel's index within its own list, not the slot number.
                        if (CheckInternalCanChannelLogSerial(rcfLoaded.InternalVci.Channels[i].Status != 0, rcfLoaded.InternalVci.Channels[i].IsSendOverSerial, j == 0, logCount, ref data))
                        {
                            SetCanModuleConfiguration(ref data, logCount, rcfLoaded.InternalVci.Channels[i].Name, rcfLoaded.InternalVci.Channels[i].Units, serialNumber, i);
                            logCount++;
                        }
                    }
                }

                if (rcfLoaded.SectionsLoaded.HasFlag(RcfFile.RcfSections.Adas))
                {
                    if (rcfLoaded.AdasModuleSettings != null && rcfLoaded.AdasModuleSettings.Length > 0)
                    {
                        foreach (RcfInternalModuleSettings internalModule in rcfLoaded.AdasModuleSettings)
                        {
                            for (int i = 0; i < internalModule.Channels.Length; i++)
                            {
                                if (CheckInternalCanChannelLogSerial(internalModule.Channels[i].IsBeingLogged, internalModule.Channels[i].IsBeingSentOverSerial, j == 0, logCount, ref data))
                                {
                                    SetCanModuleConfiguration(ref data, logCount, internalModule.Channels[i].Name, internalModule.Channels[i].Units, internalModule.SerialNumber, i);
                                    logCount++;
                                }
                            }
                        }
                    }
                }

                if (rcfLoaded.SectionsLoaded.HasFlag(RcfFile.RcfSections.SlipAngle))
                {
                    if (rcfLoaded.SlipAngleSettings.SlipModule.ChannelCount > 0)
                    {
                        for (int i = 0; i < rcfLoaded.SlipAngleSettings.SlipModule.ChannelCount; i++)
                        {
                            // Slip channel i is treated as logged, or as sent over serial, when
                            // bit i of LogStatus or SerialStatus is set.
                            if (CheckInternalCanChannelLogSerial((rcfLoaded.SlipAngleSettings.SlipModule.LogStatus & (1 << i)) == 1 << i, (rcfLoaded.SlipAngleSettings.SlipModule.SerialStatus & (1 << i)) == 1 << i, j == 0, logCount, ref data))
                            {
                                // Slip channel names and units are read back from data at 6608 +
                                // 30i and 6618 + 30i. That range lies outside the cleared table,
                                // so they come from whatever the image already holds there.
                                SetCanModuleConfiguration(ref data, logCount, Helper.GetStringData(10, data, 6608 + i * 30), Helper.GetStringData(9, data, 6618 + i * 30), rcfLoaded.SlipAngleSettings.SlipModule.SerialNumber, i);
                                logCount++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lays out one 38-byte VCI channel record. ExtraInfo[1] and [0] form the high and low
        /// halves of a 32-bit value written with the byte-swap option, ExtraInfo[2] fills +4–5, and
        /// ExtraInfo[3] is packed into +6–7.
        /// </summary>
        private static void SetInternalVciChannel(RcfInternalVciChannel channel, ref byte[] data, int address)
        {
            Helper.SetInt32Data(channel.ExtraInfo[1] << 16 | channel.ExtraInfo[0], ref data, address, true);
            Helper.SetInt16Data((short)channel.ExtraInfo[2], ref data, address + 4);
            data[address + 6] = (byte)channel.ExtraInfo[3];
            // Byte +7 keeps bits 8–11 of ExtraInfo[3] and moves its bit 15 to bit 7; bits 12–14
            // are dropped. For 0x8A05, +6 is 0x05 and +7 is 0x8A.
            byte extraByte = (byte)((channel.ExtraInfo[3] >> 8) & 15);
            if ((channel.ExtraInfo[3] & 32768) == 32768)
            {
                extraByte |= 128;
            }

            data[address + 7] = extraByte;
            Helper.SetFloat32Data(channel.Scale, ref data, address + 8);
            Helper.SetFloat32Data(channel.Offset, ref data, address + 12);
            Helper.SetStringData(channel.Name, 10, ref data, address + 16);
            Helper.SetStringData(channel.Units, 9, ref data, address + 26);
            // Status is stored as 16 bits with the byte-swap option at +36–37, the last two bytes
            // of the record.
            Helper.SetInt16Data((short)channel.Status, ref data, address + 36, true);
        }

        /// <summary>
        /// Writes a 27-byte channel record: float scale, float offset, 10-byte name, 9-byte units.
        /// </summary>
        private static void SetInternalVehicleSeparationChannel(
            string name,
            string units,
            float scale,
            float offset,
            ref byte[] data,
            int address)
        {
            Helper.SetFloat32Data(scale, ref data, address);
            Helper.SetFloat32Data(offset, ref data, address + 4);
            Helper.SetStringData(name, 10, ref data, address + 8);
            Helper.SetStringData(units, 9, ref data, address + 8 + 10);
        }
    }
}
