/*
 * Reads and changes DGPS settings on Javad GPS engines by sending text commands through
 * Gps.SendGPSMessage; a reply that starts with "RE" counts as an answer. CheckOptions reads one
 * option record and returns a nonzero value when the option is usable. IsDgpsModeSupported and
 * IsRtkSupported wrap it, and GetAvailableDgpsModes combines many such checks with unit type, sub
 * type, firmware version and engine type. For unit types 60 and 107 the mode comes from the stored
 * settings and SetDgpsMode sends nothing, while other units are read and written over the port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Properties;
using Melmevo.WPF.Utilities;

namespace Melmevo.VBox.Setup
{
	public static class Javad
	{
		/// <summary>
		/// Sends one option query and returns 0 when the option is unavailable. The text between
		/// the first '{' and the first '}' must split into exactly four comma fields. A nonzero
		/// second field is returned directly. Otherwise the third field is returned only when it is
		/// nonzero and the fourth holds a day, month and year date, two digits each with the year
		/// counted from 2000, that is not earlier than now.
		/// </summary>
		public static uint CheckOptions(MelmevoGpsModule vbox, string option)
		{
			uint availableDate = 0U;
			vbox.Gps.IsBusy = true;
			string text = Javad.ExtractGpsResponse(vbox.Gps.SendGPSMessage(vbox.Port, "print,/par/opts/" + option, vbox.UnitType, vbox.FirmwareRevision, vbox.Gps.EngineType, false, GpsEngineNumber.Engine6)).Trim();
			if (text.StartsWith("RE"))
			{
				text = text.Remove(0, text.IndexOf('{') + 1);
				text = text.Remove(text.IndexOf('}'));
				string[] array = text.Split(new char[]
				{
					','
				});
				uint date;
				if (array.Length == 4 && uint.TryParse(array[1], out date))
				{
					if (date > 0U)
					{
						availableDate = date;
					}
					else if (uint.TryParse(array[2], out date))
					{
						// A five-digit date gets a leading zero so that day, month and year sit at
						// fixed two-digit positions.
						if (array[3].Length == 5)
						{
							array[3] = '0' + array[3];
						}
						int year;
						int month;
						int day;
						if (date > 0U && array[3].Length == 6 && int.TryParse(array[3].Substring(0, 2), out day) && int.TryParse(array[3].Substring(2, 2), out month) && int.TryParse(array[3].Substring(4, 2), out year) && new DateTime(year + 2000, month, day).CompareTo(DateTime.Now) != -1)
						{
							availableDate = date;
						}
					}
				}
			}
			vbox.Gps.IsBusy = false;
			return availableDate;
		}

		/// <summary>
		/// Drops anything before the first "RE" so that callers can test StartsWith("RE"); a reply
		/// without "RE", or already starting with it, is returned unchanged.
		/// </summary>
		public static string ExtractGpsResponse(string value)
		{
			int markerIndex = value.IndexOf("RE");
			if (markerIndex > 0)
			{
				value = value.Remove(0, markerIndex);
			}
			return value;
		}


		/// <summary>
		/// While the port is receiving streamed data, the standard protocol is quietened for the
		/// query and restored afterwards. The revision text is returned behind the localised
		/// revision label.
		/// </summary>
		public static GpsEngineType GetRevision(MelmevoGpsModule vbox, out string gpsRevision, bool useExtended = false)
		{
			vbox.Gps.IsBusy = true;
			GpsEngineType engineType = GpsEngineType.NonMated;
			gpsRevision = BaseModulesResources.Unavailable;
			bool isReceivingComms = vbox.Port.IsReceivingComms;
			if (isReceivingComms)
			{
				vbox.Port.SetQuiet_StandardProtocol(true, false, true);
			}
			ValueTuple<GpsEngineType, string> jevadEngineTypeAndRevision = vbox.Port.GetJavadEngineTypeAndRevision(vbox.UnitType, vbox.FirmwareRevision, useExtended);
			engineType = jevadEngineTypeAndRevision.Item1;
			gpsRevision = jevadEngineTypeAndRevision.Item2;
			if (isReceivingComms)
			{
				vbox.Port.SetQuiet_StandardProtocol(false, false, true);
			}
			gpsRevision = BaseModulesResources.Revision + " : " + gpsRevision;
			vbox.Gps.IsBusy = false;
			return engineType;
		}

		/// <summary>
		/// None is always offered first, and each option check below is a separate exchange with
		/// the engine. The CMR family needs a nonzero RTK value, which is also passed out as
		/// maximumRtkUpdateRateHz, and the CMRI option. CMRInput is left out for the five engines
		/// tested here.
		/// </summary>
		internal static DgpsMode[] GetAvailableDgpsModes(MelmevoGpsModule vbox, out uint maximumRtkUpdateRateHz)
		{
			List<DgpsMode> list = new List<DgpsMode>
			{
				DgpsMode.None
			};
			// flag is set for unit type 60 or 107 with sub type 83 or 115, and flag2 for unit type
			// 107; either one lifts the firmware version requirements below.
			bool flag = ((int)vbox.UnitType == 60 || (int)vbox.UnitType == 107) && (vbox.SubType == 83 || vbox.SubType == 115);
			bool flag2 = (int)vbox.UnitType == 107;
			maximumRtkUpdateRateHz = Javad.IsRtkSupported(vbox);
			if (maximumRtkUpdateRateHz > 0U && Javad.IsDgpsModeSupported(vbox, "CMRI"))
			{
				if (vbox.Gps.EngineType != GpsEngineType.JavadGrApollo && vbox.Gps.EngineType != GpsEngineType.JavadGrAperio && vbox.Gps.EngineType != GpsEngineType.JavadTriumph2 && vbox.Gps.EngineType != GpsEngineType.JavadGrIota && vbox.Gps.EngineType != GpsEngineType.JavadGrDelta)
				{
					list.Add(DgpsMode.CMRInput);
				}
				list.Add(DgpsMode.CMR);
				if (vbox.UnitType == 60 || vbox.UnitType == 107)
				{
					// RTCM3 needs firmware at least DgpsRtcmV3Supported, and Topnet also needs
					// TopnetSupported, unless flag or flag2 is set; the non-short-circuit |
					// evaluates every operand.
					if ((vbox.Version.CompareTo(BaseModule.DgpsRtcmV3Supported) != -1) | flag2 | flag)
					{
						list.Add(DgpsMode.RTCM3);
						if ((vbox.Version.CompareTo(BaseModule.TopnetSupported) != -1) | flag2 | flag)
						{
							list.Add(DgpsMode.Topnet);
						}
					}
					if (vbox.Gps.EngineType == GpsEngineType.JavadGrApollo || vbox.Gps.EngineType == GpsEngineType.JavadGrAperio || vbox.Gps.EngineType == GpsEngineType.JavadTriumph2 || vbox.Gps.EngineType == GpsEngineType.JavadGrEpsilon || vbox.Gps.EngineType == GpsEngineType.JavadGrIota || vbox.Gps.EngineType == GpsEngineType.JavadGrDelta)
					{
						// CMRPlus and CMROutput are offered in three cases: sub type 50 or 99 when
						// the unit is type 107 or its firmware reaches DgpsMovingBaseSupported,
						// sub type 115, or whenever flag is set. With flag set, the CMRO option
						// must also be present.
						if ((((vbox.SubType == 50 || vbox.SubType == 99) && (flag2 || vbox.Version.CompareTo(BaseModule.DgpsMovingBaseSupported) != -1)) || vbox.SubType == 115) | flag)
						{
							if (!flag || Javad.IsDgpsModeSupported(vbox, "CMRO"))
							{
								list.Add(DgpsMode.CMRPlus);
								list.Add(DgpsMode.CMROutput);
							}
						}
					}
				}
			}
			if (Javad.IsDgpsModeSupported(vbox, "RTMI"))
			{
				list.Add(DgpsMode.RTCM);
			}
			// Either SBAS option adds one entry. The four engines listed get Sbas on unit types 60
			// and 107 and Wide elsewhere, and every other engine gets Sbas.
			if (Javad.IsDgpsModeSupported(vbox, "WAAS") || Javad.IsDgpsModeSupported(vbox, "SBA1"))
			{
				if (vbox.Gps.EngineType == GpsEngineType.JavadG3T || vbox.Gps.EngineType == GpsEngineType.JavadG3 || vbox.Gps.EngineType == GpsEngineType.JavadG3LS || vbox.Gps.EngineType == GpsEngineType.JavadTriumph2)
				{
					list.Add((((int)vbox.UnitType == 60 || (int)vbox.UnitType == 107) ? DgpsMode.Sbas : DgpsMode.Wide));
				}
				else
				{
					list.Add(DgpsMode.Sbas);
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Remaps a stored mode only for unit types 60 and 107 whose sub type is not 115, 83, 97,
		/// 98 or 99. There, Wide becomes CMRPlus, Local becomes CMROutput and TopnetLegacy becomes
		/// Topnet, the six listed modes pass through, and anything else becomes None.
		/// </summary>
		private static DgpsMode GetDgpsMode(short unitType, byte subType, DgpsMode mode)
		{
			DgpsMode result = mode;
			if ((int)unitType == 60 || (int)unitType == 107)
			{
				if (subType != 115 && subType != 83 && subType != 97 && subType != 98 && subType != 99)
				{
					switch (mode)
					{
					case DgpsMode.None:
					case DgpsMode.Sbas:
					case DgpsMode.RTCM:
					case DgpsMode.CMRInput:
					case DgpsMode.CMR:
					case DgpsMode.RTCM3:
						break;
					case DgpsMode.Wide:
						result = DgpsMode.CMRPlus;
						break;
					case DgpsMode.Local:
						result = DgpsMode.CMROutput;
						break;
					case DgpsMode.TopnetLegacy:
						result = DgpsMode.Topnet;
						break;
					default:
						result = DgpsMode.None;
						break;
					}
				}
			}
			return result;
		}

		internal static DgpsMode GetDgpsMode(MelmevoGpsModule vbox, DgpsMode[] availableModes = null)
		{
			DgpsMode dgpsMode = DgpsMode.None;
			if ((int)vbox.UnitType == 60 || (int)vbox.UnitType == 107)
			{
				dgpsMode = Javad.GetDgpsMode(vbox.UnitType, vbox.SubType, vbox.Gps.Dgps.Mode);
				// A null availableModes accepts the mapped mode; otherwise a mode missing from the
				// list falls back to None.
				dgpsMode = ((availableModes == null || availableModes.Contains(dgpsMode)) ? dgpsMode : DgpsMode.None);
			}
			else
			{
				vbox.Gps.IsBusy = true;
				// Serial port c is queried for the G3T, G3 and Triumph2 engines and port b for the
				// others; the input mode is the reply text after the last '%'.
				string portLetter = ((int)vbox.UnitType == 60 || (int)vbox.UnitType == 107) ? "b" : ((vbox.Gps.EngineType == GpsEngineType.JavadG3T || vbox.Gps.EngineType == GpsEngineType.JavadG3 || vbox.Gps.EngineType == GpsEngineType.JavadTriumph2) ? "c" : "b");
				string text = Javad.ExtractGpsResponse(vbox.Gps.SendGPSMessage(vbox.Port, "print,/par/dev/ser/" + portLetter + "/imode", vbox.UnitType, vbox.FirmwareRevision, vbox.Gps.EngineType, false, GpsEngineNumber.Engine6));
				if (text.StartsWith("RE"))
				{
					text = text.Remove(0, text.LastIndexOf('%') + 1).Trim();
					if (!(text == "cmd"))
					{
						if (!(text == "rtcm"))
						{
							if (!(text == "cmr"))
							{
								if (!(text == "none"))
								{
									MessageBox.Show("Unknown Dgps mode - " + text.Remove(0, text.LastIndexOf('%') + 1).Trim());
								}
								else
								{
									dgpsMode = DgpsMode.None;
								}
							}
							else
							{
								dgpsMode = DgpsMode.CMR;
							}
						}
						else
						{
							dgpsMode = DgpsMode.RTCM;
						}
					}
					else
					{
						// With input mode cmd, the position mode is read next. Unless it is sp,
						// the SBAS lock setting is read, with the WAAS query used when that reply
						// lacks "RE".
						text = Javad.ExtractGpsResponse(vbox.Gps.SendGPSMessage(vbox.Port, "print,/par/pos/mode/cur", vbox.UnitType, vbox.FirmwareRevision, vbox.Gps.EngineType, false, GpsEngineNumber.Engine6));
						if (text.StartsWith("RE") && !string.Equals(text.Remove(0, text.LastIndexOf('%') + 1).Trim(), "sp"))
						{
							text = Javad.ExtractGpsResponse(vbox.Gps.SendGPSMessage(vbox.Port, "print,lock/sbas/sat/", vbox.UnitType, vbox.FirmwareRevision, vbox.Gps.EngineType, false, GpsEngineNumber.Engine6));
							if (!text.StartsWith("RE"))
							{
								text = Javad.ExtractGpsResponse(vbox.Gps.SendGPSMessage(vbox.Port, "print,lock/waas/sat/", vbox.UnitType, vbox.FirmwareRevision, vbox.Gps.EngineType, false, GpsEngineNumber.Engine6));
							}
							if (text.StartsWith("RE"))
							{
								// A 'y' in the value after the last '%' gives Sbas when the reply
								// contains "sbas" and Wide otherwise; any other value gives None.
								dgpsMode = (text.Remove(0, text.LastIndexOf('%') + 1).Trim().Contains('y') ? (text.Contains("sbas") ? DgpsMode.Sbas : DgpsMode.Wide) : DgpsMode.None);
							}
						}
					}
				}
				vbox.Gps.IsBusy = false;
			}
			return dgpsMode;
		}

		/// <summary>
		/// For unit types 60 and 107 nothing is sent and the result is true; CMRPlus without the
		/// POSM option only posts a sliding information message. Other units get input-mode and
		/// lock commands on the port chosen as in GetDgpsMode, and the last required reply decides
		/// success. Modes other than None, Wide and RTCM send nothing and return false.
		/// </summary>
		internal static bool SetDgpsMode(MelmevoGpsModule vbox, DgpsMode requiredMode, DgpsMode currentMode)
		{
			bool succeeded = false;
			if ((int)vbox.UnitType == 60 || (int)vbox.UnitType == 107)
			{
				succeeded = true;
				if (requiredMode == DgpsMode.CMRPlus && !Javad.IsDgpsModeSupported(vbox, "POSM"))
				{
					Messenger.Default.Send<InformationMessage>(new InformationMessage(BaseModulesResources.VboxNotOptimisedForMovingBase, BaseModulesResources.Information), "SlidingInformationMessage");
				}
			}
			else
			{
				string str = ((int)vbox.UnitType == 60 || (int)vbox.UnitType == 107) ? "b" : ((vbox.Gps.EngineType == GpsEngineType.JavadG3T || vbox.Gps.EngineType == GpsEngineType.JavadG3 || vbox.Gps.EngineType == GpsEngineType.JavadTriumph2) ? "c" : "b");
				vbox.Gps.IsBusy = true;
				switch (requiredMode)
				{
				case DgpsMode.None:
					vbox.Gps.SendGPSMessage(vbox.Port, "set,/par/dev/ser/" + str + "/imode,cmd", vbox.UnitType, vbox.FirmwareRevision, vbox.Gps.EngineType, false, GpsEngineNumber.Engine6);
					System.Threading.Thread.Sleep(250);
					str = ((vbox.Gps.EngineType == GpsEngineType.JavadTriumphLS || vbox.Gps.EngineType == GpsEngineType.JavadTriumphG3) ? "sbas" : "waas");
					str = vbox.Gps.SendGPSMessage(vbox.Port, "set,lock/" + str + "/sat,off", vbox.UnitType, vbox.FirmwareRevision, vbox.Gps.EngineType, false, GpsEngineNumber.Engine6);
					succeeded = str.StartsWith("RE");
					break;
				case DgpsMode.Wide:
					vbox.Gps.SendGPSMessage(vbox.Port, "set,/par/dev/ser/" + str + "/imode,cmd", vbox.UnitType, vbox.FirmwareRevision, vbox.Gps.EngineType, false, GpsEngineNumber.Engine6);
					str = ((vbox.Gps.EngineType == GpsEngineType.JavadG3T || vbox.Gps.EngineType == GpsEngineType.JavadG3 || vbox.Gps.EngineType == GpsEngineType.JavadTriumph2) ? "waas" : "sbas");
					succeeded = vbox.Gps.SendGPSMessage(vbox.Port, "set,lock/" + str + "/sat,on", vbox.UnitType, vbox.FirmwareRevision, vbox.Gps.EngineType, false, GpsEngineNumber.Engine6).StartsWith("RE");
					// TriumphLS and TriumphG3 engines also get their position mode set to wd, and
					// that reply then decides the result.
					if (succeeded && (vbox.Gps.EngineType == GpsEngineType.JavadTriumphLS || vbox.Gps.EngineType == GpsEngineType.JavadTriumphG3))
					{
						succeeded = vbox.Gps.SendGPSMessage(vbox.Port, "set,/par/pos/mode,cur,wd", vbox.UnitType, vbox.FirmwareRevision, vbox.Gps.EngineType, false, GpsEngineNumber.Engine6).StartsWith("RE");
					}
					break;
				case DgpsMode.RTCM:
					// The input mode is cleared to none before being set to rtcm; the position
					// mode is set to cd only when both replies begin with "RE".
					if (vbox.Gps.SendGPSMessage(vbox.Port, "set,/par/dev/ser/" + str + "/imode,none", vbox.UnitType, vbox.FirmwareRevision, vbox.Gps.EngineType, false, GpsEngineNumber.Engine6).StartsWith("RE") && vbox.Gps.SendGPSMessage(vbox.Port, "set,/par/dev/ser/" + str + "/imode,rtcm", vbox.UnitType, vbox.FirmwareRevision, vbox.Gps.EngineType, false, GpsEngineNumber.Engine6).StartsWith("RE"))
					{
						succeeded = vbox.Gps.SendGPSMessage(vbox.Port, "set,/par/pos/mode/cur,cd", vbox.UnitType, vbox.FirmwareRevision, vbox.Gps.EngineType, false, GpsEngineNumber.Engine6).StartsWith("RE");
					}
					break;
				}
				vbox.Gps.IsBusy = false;
			}
			return succeeded;
		}

		private static bool IsDgpsModeSupported(MelmevoGpsModule vbox, string mode)
		{
			return Javad.CheckOptions(vbox, mode) != 0U;
		}

		/// <summary>
		/// Returns the PDIF option value. When PDIF gives 0 it falls back to VDIF for the six
		/// engines listed, and GetAvailableDgpsModes passes the result out as
		/// maximumRtkUpdateRateHz.
		/// </summary>
		private static uint IsRtkSupported(MelmevoGpsModule vbox)
		{
			uint num = Javad.CheckOptions(vbox, "PDIF");
			if (num == 0U && (vbox.Gps.EngineType == GpsEngineType.JavadGrEpsilon || vbox.Gps.EngineType == GpsEngineType.JavadGrIota || vbox.Gps.EngineType == GpsEngineType.JavadGrDelta || vbox.Gps.EngineType == GpsEngineType.JavadTriumph2 || vbox.Gps.EngineType == GpsEngineType.JavadGrApollo | vbox.Gps.EngineType == GpsEngineType.JavadGrAperio))
			{
				num = Javad.CheckOptions(vbox, "VDIF");
			}
			return num;
		}
	}
}
