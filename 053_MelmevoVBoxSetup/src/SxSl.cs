/*
 * Reads and writes GPS settings on engines that answer $J commands, where a reply echoed behind
 * "$>" counts as an answer. Optimisation is stored as a JTAU speed value, and the offered DGPS
 * modes come from the $JAPP application list. The DGPS mode is read and written with $JDIFF, and
 * writes are confirmed by reading the value back. Every method except SaveSettings sets Gps.IsBusy
 * while it talks to the engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
	public static class SxSl
	{
		/// <summary>
		/// The last comma field of the reply decides: 0.07 or 0.20 give Low, and 0.00 gives High.
		/// Anything else leaves Medium, including the 0.15 written for Medium and a missing reply.
		/// </summary>
		public static GpsOptimisation GetOptimisation(MelmevoGpsModule vbox)
		{
			vbox.Gps.IsBusy = true;
			GpsOptimisation result = GpsOptimisation.Medium;
			string text = vbox.Gps.SendGPSMessage(vbox.Port, "$JTAU,SPEED", vbox.UnitType, vbox.FirmwareRevision, vbox.Gps.EngineType, false, GpsEngineNumber.Engine6).Trim();
			if (!string.IsNullOrEmpty(text) && text.Contains("$>JTAU,SPEED"))
			{
				string[] fields = text.Split(new char[]
				{
					','
				});
				string value = fields[fields.Length - 1];
				if (!(value == "0.07") && !(value == "0.20"))
				{
					if (value == "0.00")
					{
						result = GpsOptimisation.High;
					}
				}
				else
				{
					result = GpsOptimisation.Low;
				}
			}
			vbox.Gps.IsBusy = false;
			return result;
		}

		/// <summary>
		/// Quietens a streaming port around a single engine type and revision request, as the Javad
		/// version does.
		/// </summary>
		public static GpsEngineType GetRevision(MelmevoGpsModule vbox, out string gpsRevision, GpsEngineNumber gpsEngineNumber = GpsEngineNumber.Engine6)
		{
			vbox.Gps.IsBusy = true;
			GpsEngineType engineType = GpsEngineType.NonMated;
			gpsRevision = BaseModulesResources.Unavailable;
			bool isReceivingComms = vbox.Port.IsReceivingComms;
			if (isReceivingComms)
			{
				vbox.Port.SetQuiet_StandardProtocol(true, false, true);
			}
			ValueTuple<GpsEngineType, string> sxSlEngineTypeAndRevision = vbox.Port.GetSxSlEngineTypeAndRevision();
			engineType = sxSlEngineTypeAndRevision.Item1;
			gpsRevision = sxSlEngineTypeAndRevision.Item2;
			if (isReceivingComms)
			{
				vbox.Port.SetQuiet_StandardProtocol(false, false, true);
			}
			gpsRevision = BaseModulesResources.Revision + " : " + gpsRevision;
			vbox.Gps.IsBusy = false;
			return engineType;
		}

		/// <summary>
		/// Fields are matched whole against the comma-split reply. Any listed application adds one
		/// SBAS-type entry and Local: MFA, MFAATT or MFAATTGG give Sbas, while WAAS or ATTITUD1/2
		/// alone give Wide.
		/// </summary>
		internal static DgpsMode[] GetAvailableDgpsModes(MelmevoGpsModule vbox)
		{
			vbox.Gps.IsBusy = true;
			List<DgpsMode> list = new List<DgpsMode>
			{
				DgpsMode.None
			};
			string text = vbox.Gps.SendGPSMessage(vbox.Port, "$JAPP", vbox.UnitType, vbox.FirmwareRevision, vbox.Gps.EngineType, false, GpsEngineNumber.Engine6).Trim();
			if (text.Contains("$>JAPP"))
			{
				string[] value = text.Split(new char[]
				{
					','
				});
				if (value.Contains("WAAS") || value.Contains("ATTITUD1") || value.Contains("ATTITUD2") || value.Contains("MFAATTGG") || value.Contains("MFAATT") || value.Contains("MFA"))
				{
					list.Add((value.Contains("MFAATTGG") || value.Contains("MFAATT") || value.Contains("MFA")) ? DgpsMode.Sbas : DgpsMode.Wide);
					list.Add(DgpsMode.Local);
				}
			}
			vbox.Gps.IsBusy = false;
			return list.ToArray();
		}

		internal static DgpsMode GetDgpsMode(MelmevoGpsModule vbox)
		{
			vbox.Gps.IsBusy = true;
			DgpsMode result = DgpsMode.None;
			string text = vbox.Gps.SendGPSMessage(vbox.Port, "$JDIFF", vbox.UnitType, vbox.FirmwareRevision, vbox.Gps.EngineType, false, GpsEngineNumber.Engine6).Trim();
			if (!string.IsNullOrEmpty(text) && text.Contains("$>JDIFF"))
			{
				string[] value = text.Split(new char[]
				{
					','
				});
				// Fields are checked in this order, so a reply holding both OTHER PORT and SBAS
				// reads as Local; a reply with none of them, or no reply, gives None.
				if (value.Contains("OTHER PORT"))
				{
					result = DgpsMode.Local;
				}
				else if (value.Contains("SBAS"))
				{
					result = DgpsMode.Sbas;
				}
				else if (value.Contains("WAAS"))
				{
					result = DgpsMode.Wide;
				}
				else if (value.Contains("NONE"))
				{
					result = DgpsMode.None;
				}
			}
			vbox.Gps.IsBusy = false;
			return result;
		}

		internal static bool SaveSettings(MelmevoGpsModule vbox)
		{
			// Success needs only a "$>" anywhere in the trimmed reply.
			return vbox.Gps.SendGPSMessage(vbox.Port, "$JSAVE", vbox.UnitType, vbox.FirmwareRevision, vbox.Gps.EngineType, false, GpsEngineNumber.Engine6).Trim().Contains("$>");
		}

		internal static bool SetDgpsMode(MelmevoGpsModule vbox, DgpsMode requiredMode, DgpsMode currentMode)
		{
			bool succeeded = false;
			vbox.Gps.IsBusy = true;
			string text = string.Empty;
			// Sbas and Wide both send WAAS, Local sends OTHER and None sends NONE; any other mode
			// sends nothing and returns false.
			DgpsMode dgpsMode = requiredMode;
			if (dgpsMode != DgpsMode.None)
			{
				if (dgpsMode == DgpsMode.Sbas || dgpsMode == DgpsMode.Wide)
				{
					text = "WAAS";
				}
				else if (dgpsMode == DgpsMode.Local)
				{
					text = "OTHER";
				}
			}
			else
			{
				text = "NONE";
			}
			if (!string.IsNullOrEmpty(text))
			{
				vbox.Gps.SendGPSMessage(vbox.Port, "$JDIFF," + text, vbox.UnitType, vbox.FirmwareRevision, vbox.Gps.EngineType, false, GpsEngineNumber.Engine6).Trim();
				Thread.Sleep(50);
				// Success is judged by reading the mode back after a 50 ms pause. Asking for Wide
				// sends WAAS, and if the engine then reports SBAS, the read-back gives Sbas and
				// the result is false.
				succeeded = (SxSl.GetDgpsMode(vbox) == requiredMode);
			}
			vbox.Gps.IsBusy = false;
			return succeeded;
		}

		internal static bool SetOptimisation(MelmevoGpsModule vbox, GpsOptimisation requiredOptimisation)
		{
			bool succeeded = false;
			vbox.Gps.IsBusy = true;
			string tauValue;
			// Low writes 0.20, High writes 0.00, and every other value, Medium included, writes
			// 0.15.
			if (requiredOptimisation != GpsOptimisation.Low)
			{
				if (requiredOptimisation != GpsOptimisation.High)
				{
					tauValue = "0.15";
				}
				else
				{
					tauValue = "0.00";
				}
			}
			else
			{
				tauValue = "0.20";
			}
			string reply = vbox.Gps.SendGPSMessage(vbox.Port, "$JTAU,SPEED," + tauValue, vbox.UnitType, vbox.FirmwareRevision, vbox.Gps.EngineType, false, GpsEngineNumber.Engine6).Trim();
			if (!string.IsNullOrEmpty(reply) && reply.Contains("$>"))
			{
				reply = vbox.Gps.SendGPSMessage(vbox.Port, "$JTAU,SPEED", vbox.UnitType, vbox.FirmwareRevision, vbox.Gps.EngineType, false, GpsEngineNumber.Engine6).Trim();
				// After an acknowledged write the setting is read back, and the call succeeds when
				// that reply contains the written text, such as 0.15 for Medium.
				succeeded = reply.Contains(tauValue);
			}
			vbox.Gps.IsBusy = false;
			return succeeded;
		}
	}
}
