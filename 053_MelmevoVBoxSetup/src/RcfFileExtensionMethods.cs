/*
 * Turns setup data into space-separated text by appending to a StringBuilder. Each public method
 * writes an item count, then the items, and returns the same builder so calls can be chained.
 * Private helpers each write one target, geodetic position or lane for the list methods.
 * GetChannelStatusBits packs a channel's logging, serial, CAN and usability flags into the status
 * byte written for each API channel.
 */
using Melmevo.Utilities;
using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using System.Text;
using Melmevo.Comms.Serial;
using ChannelStatusBits = Melmevo.Comms.Serial.ComPort.ApiProtocol.ChannelStatusBits;

namespace Melmevo.VBox.Setup
{
	internal static class RcfFileExtensionMethods
	{
		internal static StringBuilder AppendAdasPoints(this StringBuilder @this, IList<AdasPoint> points)
		{
			// The count goes first and is followed by one X Y Z triple per point, so two points
			// give " 2 x1 y1 z1 x2 y2 z2".
			@this.Append($" {points.Count}");
			points.ForEach(p => @this.Append($" {p.X} {p.Y} {p.Z}"));
			return @this;
		}

		internal static StringBuilder AppendVboxTargets(this StringBuilder @this, IList<VBoxTarget> targets)
		{
			@this.Append($" {targets.Count} ");
			targets.ForEach(tg => AppendVboxTarget(@this, tg));
			return @this;
		}

		internal static StringBuilder AppendVBoxGeodeticWithHeading(this StringBuilder @this, IList<VBoxGeodeticWithHeading> targets)
		{
			@this.Append($" {targets.Count} ");
			targets.ForEach(tg => AppendVBoxGeodeticWithHeading(@this, tg));
			return @this;
		}

		internal static StringBuilder AppendLines(this StringBuilder @this, IList<(string Name, LaneDefinition Line)> lines)
		{
			// Unlike the other list writers, the count has no leading space, because each lane
			// supplies its own leading space.
			@this.Append($"{lines.Count}");
			lines.ForEach(line => AppendLine(@this, line));
			return @this;
		}

		private static StringBuilder AppendVboxTarget(this StringBuilder @this, VBoxTarget target)
		{
			// Writes the vehicle points and then the line reference points, each with its own
			// count, so a reader can split the two lists.
			return
				AppendAdasPoints(
					AppendAdasPoints(@this,
					target.VehiclePoints), target.LineReferencePoints);
		}

		private static StringBuilder AppendVBoxGeodeticWithHeading(this StringBuilder @this, VBoxGeodeticWithHeading target)
		{
			// When no heading is set, -1 is written in its place so the field count stays the
			// same.
			return @this.Append($" {target.LatitudeRadians} {target.LongitudeRadians} {target.AltitudeMetres}" +
								$"{(target.HeadingSet ? $" {target.HeadingReference.Value}" : " -1")}");
		}

		private static StringBuilder AppendLine(this StringBuilder @this, (string Name, LaneDefinition Line) line)
		{
			// This is false when Curvature is null, since the null count never equals an int, and
			// also when the counts differ; the flag is written as True or False inside the
			// bracketed header.
			var locationCourvatureSet = (line.Line.Curvature?.Count) == (line.Line.Data.Count);
			@this.Append($" {line.Name}|{line.Line.Reference.Latitude} " +
				$"{line.Line.Reference.Longitude} {line.Line.Reference.Altitude} " +
				$"({line.Line.Data.Count} {locationCourvatureSet}) ");

			// With curvature, each bracketed point holds four values, for example "(n e d c)";
			// without it, each holds three.
			if (locationCourvatureSet)
			{
				for(int i = 0; i < line.Line.Data.Count; i++)
				{
					@this.Append($"({line.Line.Data[i].North} {line.Line.Data[i].East} {line.Line.Data[i].Down} {line.Line.Curvature[i]})");
				}
			}
			else
			{
				line.Line.Data.ForEach(d => @this.Append($"({d.North} {d.East} {d.Down})"));
			}

			return @this;
		}

		internal static StringBuilder AppendApiModule(this StringBuilder @this, IVBoxApiModule module)
		{
			// A separating space is added only when the builder already has text. The VbbId is
			// written as its byte value, and the channel count precedes the channels.
			return @this.Append($"{(@this.Length == 0 ? "" : " ")}{(byte)module.VbbId} {module.UnitType} {module.SerialNumber} {module.Channels.Count}").AppendApiModuleChannels(module.Channels);
		}

		internal static StringBuilder AppendApiModuleChannels(this StringBuilder @this, IList<VBoxApiChannelBase> channels)
		{
			// Name and units are wrapped in parentheses so they can contain spaces. The extra
			// information bytes are written as decimal numbers separated by spaces.
			channels.ForEach(c => @this.Append($"{(@this.Length == 0 ? "" : " ")}({c.Name}) ({c.Units}) {c.Scale} {c.Offset} {GetChannelStatusBits(c)} " +
				$"{string.Join(" ", (IEnumerable<byte>)c.ExtraInformation)}"));
			return @this;
		}

		internal static byte GetChannelStatusBits(VBoxApiChannelBase channel)
		{
			// Starts from None and ORs in one flag per true property; an unusable channel adds
			// NotInUse rather than clearing the other flags.
			var writer = ChannelStatusBits.None;

			if (channel.IsBeingLogged)
				writer |= ChannelStatusBits.LogRequired;
			if (channel.IsBeingSentOverSerial)
				writer |= ChannelStatusBits.SendComPort2Required;
			if (channel.IsBeingSentOverCan)
				writer |= ChannelStatusBits.SendCanRequired;
            if (!channel.IsUsable)
				writer |= ChannelStatusBits.NotInUse;

			return (byte)writer;
		}
	}
}
