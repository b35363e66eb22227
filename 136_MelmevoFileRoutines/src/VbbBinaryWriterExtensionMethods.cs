/*
 * Writes the VBB binary format through chained BinaryWriter extension methods, each of which
 * returns the same writer so calls can be strung together. Callers first append a header with two
 * Int64 timestamps, then dictionary records, channel and channel-group definitions, raw binary
 * blocks and sample records. Blocks and samples are read from a source VbbFile through a
 * memory-mapped accessor. Sample copying calls vbb.Reset() and then advances each channel group's
 * cursor with MoveNext, so the cursors are shared state and the order of reads decides which
 * sample each record gets. When the byte-swapped flag is set, every multi-byte value is
 * byte-swapped, and string lengths switch from LEB128 to VLQ.
 */
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.FileRoutines.MelmevoDataFile;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Threading;

namespace Melmevo.FileRoutines
{
	public static class VbbBinaryWriterExtensionMethods
	{
		/// <summary>
		/// Packs a DateTime into 64 bits: the low 62 bits hold Ticks and the top two bits hold
		/// Kind. For example, a Utc value gets 1 &lt;&lt; 62 ORed in, and a Local value gets 2
		/// &lt;&lt; 62.
		/// </summary>
		private static long DateTimeToInt64(DateTime value)
		{
			long value64Bit = value.Ticks & 0x3FFFFFFFFFFFFFFF;
			value64Bit |= Convert.ToInt64(value.Kind) << 62;
			return value64Bit;
		}

		public static BinaryWriter AppendVbbHeader(this BinaryWriter @this, DateTime creationDate, bool isByteSwapped)
		{
			// "VBB" signature
			byte[] header = new byte[] { 86, 66, 66, 2, 0, 0, 0, 0 };
			// The last header byte is the byte-order flag; it is 1 when the values that follow are
			// byte-swapped.
			header[7] = isByteSwapped ? (byte)1 : (byte)0;
			@this.Write(header);

			// The first timestamp is the caller's creation date; the second is the local time at
			// the moment of writing, so rewriting a file changes only the second.
			@this
				.AppendVbbValue(isByteSwapped, VbbFile.DataType.Int64, DateTimeToInt64(creationDate))                             //creation time
				.AppendVbbValue(isByteSwapped, VbbFile.DataType.Int64, DateTimeToInt64(DateTime.Now));                            //time written
			return @this;
		}

		internal static BinaryWriter AppendVbbDictionaries(this BinaryWriter @this, bool isByteSwapped, List<VbbFile.DictionaryItemDefinition> dictionaries)
		{
			// Dictionaries are written in list order. A null list throws.
			dictionaries.ForEach(d => @this.AppendVbbDictionary(d, isByteSwapped));
			return @this;
		}

		/// <summary>
		/// Record layout: a Dictionary record-id byte, the group id, the key string, a value-type
		/// byte, then the value encoded according to that type.
		/// </summary>
		public static BinaryWriter AppendVbbDictionary(this BinaryWriter @this, VbbFile.DictionaryItemDefinition dictionary, bool isByteSwapped) =>
		   @this
			   .Append((byte)VbbFile.RecordId.Dictionary)
			   .Append(dictionary.GroupId)
			   .AppendVbbString(isByteSwapped, dictionary.Key)
			   .Append((byte)dictionary.ValueType)
			   .AppendVbbValue(isByteSwapped, dictionary.ValueType, dictionary.Value);

		internal static BinaryWriter AppendVbbBinaryDataBlocks(this BinaryWriter @this, VbbFile vbb)
		{
			// The accessor spans from the start of the file up to the start of the data, and each
			// block is read from it at its own Address.
			using (MemoryMappedViewAccessor accessor = vbb.GetAccessorFromStartOfFiletoStartOfData())
			{
				vbb.Reset();

				//write out all the blocks
				vbb.BinaryDataBlocks.ForEach(b => @this.AppendVbbBinaryDataBlock(accessor, b));
			}
			return @this;
		}

		private static BinaryWriter AppendVbbBinaryDataBlock(this BinaryWriter @this, MemoryMappedViewAccessor accessor, VbbFile.BinaryDataBlock binaryBlock)
		{
			// Copies RecordLength bytes from Address verbatim, with no byte swapping, because the
			// block is already in the file's byte order.
			byte[] blockBytes = new byte[binaryBlock.RecordLength];
			accessor.ReadArray(binaryBlock.Address, blockBytes, 0, binaryBlock.RecordLength);
			for (int i = 0; i < blockBytes.Length; i++)
			{
				@this.Append(blockBytes[i]);
			}

			return @this;
		}

		internal static BinaryWriter AppendVbbChannelGroups(this BinaryWriter @this,
			bool isByteSwapped,
			List<VbbFile.ChannelGroupDefinition> channelGroups,
			bool saveAdditionalChannels,
			List<VbbFile.RecordId> idsToSave
			)
		{
			// A null idsToSave keeps every group. Otherwise, only groups whose Id, cast to
			// RecordId, appears in the list are kept. For each kept group, its channel records and
			// optional additional channels are written before the group definition that lists
			// their identifiers, and the group name record comes last.
			channelGroups
				.Where(cg => idsToSave?.Contains((VbbFile.RecordId)cg.Id) ?? true)
				.ForEach(cg =>
					@this
						.AppendVbbChannels(isByteSwapped, cg.Channels.ToList())
						.AppendVbbAdditionalChannels(isByteSwapped, saveAdditionalChannels, cg.AdditionalChannels, cg.Id)	
						.AppendVbbChannelGroupDefinition(isByteSwapped, cg, saveAdditionalChannels)
						.AppendVbbGroupDefinition(isByteSwapped, cg));
			return @this;
		}

		/// <summary>
		/// Append the Channel Group Definitions (and any Channels defined)
		/// used to convert the data into a file
		/// </summary>
		public static BinaryWriter AppendVbbChannelGroups(this BinaryWriter @this, List<VbbFile.ChannelGroupDefinition> channelGroups, bool isByteSwapped) =>
			  @this.AppendVbbChannelGroups(isByteSwapped, channelGroups, false, null);


		/// <summary>
		/// Assumes the Vbb.Open() (or equivalent) has originally been called
		/// and the Vbb object represents a VBB file, NOT a VBC
		/// </summary>
		internal static BinaryWriter AppendVbbSampleGroups(this System.IO.BinaryWriter @this, VbbFile vbb,
			bool saveAdditionalChannels,
			List<VbbFile.RecordId> idsToSave,
			List<(double? startDecimalSecondOfDay, double? endDecimalSecondOfDay)> rangesToSkip,
			Action<double> percentComplete) => AppendVbbSampleGroups(@this, vbb, saveAdditionalChannels, idsToSave, rangesToSkip, percentComplete, null);

		internal static BinaryWriter AppendVbbSampleGroups(this System.IO.BinaryWriter @this, VbbFile vbb, 
			bool saveAdditionalChannels, 
			List<VbbFile.RecordId> idsToSave, 
			List<(double? startDecimalSecondOfDay, double? endDecimalSecondOfDay)> rangesToSkip, 
			Action<double> percentComplete,
			CancellationToken? cancellationToken = null)
		{
			using (MemoryMappedViewAccessor accessor = vbb.GetAccessor())
			{
				vbb.Reset();

				// The loop writes one sample pass per entry in RecordsInOrder.
				int records = vbb.RecordsInOrder.Count;
				// Progress fires roughly once per 1% of records. With 500 records, points is 5, so
				// the first callback comes at r=6 (1.2%) and the next threshold is 10. With 50
				// records, points is 0.5, so a callback fires on almost every record.
				double points = records / 100.0, nextPointPosition = points;
				for (int r = 0; r < records; r++)
				{
					// Cancelling returns at once with a partial output and without the final 100%
					// callback.
					if (cancellationToken != null && cancellationToken.Value.IsCancellationRequested)
						return @this;

					@this.AppendVbbSampleGroup(accessor, vbb, vbb.RecordsInOrder[r], saveAdditionalChannels, idsToSave, rangesToSkip);

					if (r > nextPointPosition)
					{
						percentComplete?.Invoke(((double)r*100) / records);
						nextPointPosition += points;
					}
				}
			}
			// Reached only when every record was written, including the zero-record case, where
			// the loop is skipped.
			percentComplete?.Invoke(100);
			return @this;
		}

		/// <summary>
		/// For each record, first writes a GNSS sample whose position and motion values are taken
		/// from the pre-Kalman-filter group at the same time. It then writes that record's ordinary
		/// samples, with no additional channels and no skip ranges. Unlike AppendVbbSampleGroups,
		/// it never reports 100% at the end.
		/// </summary>
		internal static BinaryWriter AppendVbbGnssAndPreKalmanFilterSwappedSampleGroups(this System.IO.BinaryWriter @this, VbbFile vbb,
			List<VbbFile.RecordId> idsToSave,
			Action<double> percentComplete,
			CancellationToken? cancellationToken = null)
		{
			using (MemoryMappedViewAccessor accessor = vbb.GetAccessor())
			{
				vbb.Reset();

				int records = vbb.RecordsInOrder.Count;
				double points = records / 100.0, nextPointPosition = points;

				// Group positions are looked up once. First() throws InvalidOperationException if
				// the file has no GNSS group or no pre-Kalman-filter group.
				int gnssGroup = vbb.ChannelGroups.IndexOf(vbb.ChannelGroups.First(cg => cg.Id == (byte)VbbFile.RecordId.Gnss));
				int preKFGroup = vbb.ChannelGroups.IndexOf(vbb.ChannelGroups.First(cg => cg.Id == (byte)VbbFile.RecordId.PreKalmanFilterValues));

				for (int r = 0; r < records; r++)
				{
					if (cancellationToken != null && cancellationToken.Value.IsCancellationRequested)
						return @this;

					@this
						.AppendVbbSwappedGnssAndPreKalmanFilterSamples(accessor, vbb, vbb.RecordsInOrder[r], gnssGroup, preKFGroup)
						.AppendVbbSampleGroup(accessor, vbb, vbb.RecordsInOrder[r], false, idsToSave, null);

					if (r > nextPointPosition)
					{
						percentComplete?.Invoke(((double)r * 100) / records);
						nextPointPosition += points;
					}
				}
			}
			return @this;
		}

		//The timestamps in the two records will be slightly different (e.g. PreKfTime is < 1mS away from GNSS)
		// stream through both stream groups
		// The one with the lowest time, increment until higher or equal to the other
		// Copy All the relevant values for the two
		private static byte[] GNSSChannelIndex = new byte[]
		{
			GnssChannelKey.Latitude,
			GnssChannelKey.Longitude,
			GnssChannelKey.Speed,
			GnssChannelKey.Heading,
			GnssChannelKey.Height,
			GnssChannelKey.VerticalVelocity
		};

		/// <summary>
		/// Positions of channels within the GNSS group's value array. Entry c of GNSSChannelIndex
		/// pairs with entry c of PreKFChannelIndex.
		/// </summary>
		private class GnssChannelKey
		{
			internal const byte Latitude = 2;
			internal const byte Longitude = 3;
			internal const byte Speed = 4;
			internal const byte Heading = 5;
			internal const byte Height = 6;
			internal const byte VerticalVelocity = 7;
		}

		/// <summary>
		/// Listed in the same quantity order as GNSSChannelIndex, so the GNSS Height slot receives
		/// the pre-filter Altitude value.
		/// </summary>
		private static byte[] PreKFChannelIndex = new byte[]
		{
			PreKalmanFilterChannelKey.Latitude,
			PreKalmanFilterChannelKey.Longitude,
			PreKalmanFilterChannelKey.Speed,
			PreKalmanFilterChannelKey.Heading,
			PreKalmanFilterChannelKey.Altitude,
			PreKalmanFilterChannelKey.VerticalVelocity
		};

		/// <summary>
		/// Positions within a pre-Kalman-filter sample. Their order differs from the GNSS order,
		/// for example Altitude is at 2 while the GNSS Height is at 6.
		/// </summary>
		private class PreKalmanFilterChannelKey
		{
			internal const byte Latitude = 0;
			internal const byte Longitude = 1;
			internal const byte Altitude = 2;
			internal const byte Speed = 3;
			internal const byte Heading = 4;
			internal const byte VerticalVelocity = 5;
		}

		/// <summary>
		/// Advances g1 until its time is at or past g2's time. If g1 runs out of samples first, its
		/// time can stay lower.
		/// </summary>
		internal static void MoveUntilTimeReached(VbbFile.ChannelGroupDefinition g1, VbbFile.ChannelGroupDefinition g2) {
			while (g1.Current.secondKey < g2.Current.secondKey && g1.CanMove())
			{
                g1.MoveNext();
			}
        }

        private static BinaryWriter AppendVbbSwappedGnssAndPreKalmanFilterSamples(this BinaryWriter @this, MemoryMappedViewAccessor accessor, VbbFile vbb, List<byte> record,
			int gnssGroup, int preKFGroup)
		{
            // Both cursors advance by one on every call. If the two times still differ after
            // aligning, nothing is written, but the advanced positions remain.
            if (vbb.ChannelGroups[gnssGroup].MoveNext() && vbb.ChannelGroups[preKFGroup].MoveNext())
			{
				(VbbFile.DataType dataType, object value)[] data = new (VbbFile.DataType dataType, object value)[vbb.ChannelGroups[gnssGroup].Channels.Length];
				object[] preKFSample = new object[vbb.ChannelGroups[preKFGroup].Channels.Length];

				// Only the group that is behind is moved forward, so at most one stream skips
				// samples per call.
				if (vbb.ChannelGroups[gnssGroup].Current.secondKey < vbb.ChannelGroups[preKFGroup].Current.secondKey)
				{
					MoveUntilTimeReached(vbb.ChannelGroups[gnssGroup], vbb.ChannelGroups[preKFGroup]);
				}
				else if (vbb.ChannelGroups[preKFGroup].Current.secondKey < vbb.ChannelGroups[gnssGroup].Current.secondKey)
				{
					MoveUntilTimeReached(vbb.ChannelGroups[preKFGroup], vbb.ChannelGroups[gnssGroup]);
				}

				// A GNSS sample is written only on an exact time match.
				if (vbb.ChannelGroups[gnssGroup].Current.secondKey == vbb.ChannelGroups[preKFGroup].Current.secondKey)
				{
					// The data array is indexed by GNSS channel position, and index 7 is written
					// below, so the GNSS group needs at least eight channels or an
					// IndexOutOfRangeException follows.
					for (int c = 0; c < data.Length; c++)
					{
						data[c] = (vbb.ChannelGroups[gnssGroup].Channels[c].Channel.DataType, vbb.ChannelGroups[gnssGroup].GetChannelValue(vbb, vbb.ChannelGroups[gnssGroup].Channels[c].Channel, vbb.ChannelGroups[gnssGroup].Current, accessor));
					}

					for (int s = 0; s < preKFSample.Length; s++)
					{
						preKFSample[s] = vbb.ChannelGroups[preKFGroup].GetChannelValue(vbb, vbb.ChannelGroups[preKFGroup].Channels[s].Channel, vbb.ChannelGroups[preKFGroup].Current, accessor);
					}

					// piece the two together, converting as needed
					for (int c = 0; c < GNSSChannelIndex.Length; c++)
					{
						if (GNSSChannelIndex[c] == GnssChannelKey.Latitude || GNSSChannelIndex[c]== GnssChannelKey.Longitude)
						{
							// Multiplying by 60*180/π (about 3437.75) turns radians into minutes
							// of arc. For example, 0.01 becomes about 34.38.
							data[GNSSChannelIndex[c]].value = Convert.ToDouble(preKFSample[PreKFChannelIndex[c]]) * (60 * 180 / Math.PI);
						}
						else
						{
							// Other values are stored as raw objects. AppendVbbValue later
							// converts each one to the GNSS channel's DataType.
							data[GNSSChannelIndex[c]].value = preKFSample[PreKFChannelIndex[c]];
						}
					}
					@this
						.Append((byte)VbbFile.RecordId.Sample)
						.Append(vbb.IsByteSwapped ? vbb.ChannelGroups[gnssGroup].Current.secondKey.ByteSwap() : vbb.ChannelGroups[gnssGroup].Current.secondKey)
						.Append((byte)VbbFile.RecordId.Gnss)
						.AppendVbbChannelValues(vbb.IsByteSwapped, data);
				}
			}
			return @this;
		}

		private static BinaryWriter AppendVbbChannelValues(this BinaryWriter @this, bool isByteSwapped, (VbbFile.DataType dataType, object value)[] channels)
		{
			channels
				.ToList()
				.ForEach(c => @this.AppendVbbValue(isByteSwapped, c.dataType, c.value));
			return @this;
		}

		
		/// <summary>
		/// A record is a list of group ids. Each kept id advances that group's cursor by one
		/// sample. If no group has the id, Find returns null and the MoveNext call fails.
		/// </summary>
		private static BinaryWriter AppendVbbSampleGroup(this BinaryWriter @this, MemoryMappedViewAccessor accessor, VbbFile vbb,
			List<byte> record, bool saveAdditionalChannels,
			List<VbbFile.RecordId> idsToSave,
			List<(double? startDecimalSecondOfDay, double? endDecimalSecondOfDay)> rangesToSkip)
		{
			record
				.Where(groupId => idsToSave?.Contains((VbbFile.RecordId)groupId) ?? true)
				.ForEach(groupId => @this.AppendVbbSampleGroup(accessor, vbb, vbb.ChannelGroups.Find(cg => cg.Id == groupId), saveAdditionalChannels,rangesToSkip)
					);
			return @this;
		}

		/// <summary>
		/// Appends a manual sample group
		/// Values are not converted to Byte, Int16, ... Send in the correct data type (e.g. Byte, Double, ...)
		/// </summary>
		public static BinaryWriter AppendVbbSampleGroup(this BinaryWriter @this, VbbFile.ChannelGroupDefinition channelGroup, uint sampleTimeMilliSeconds, double[] channelValues, bool isByteSwapped)
		{
			// The sample time is written as a 32-bit unsigned value, swapped if requested.
			@this
				.Append((byte)VbbFile.RecordId.Sample)
				.Append(isByteSwapped ? sampleTimeMilliSeconds.ByteSwap() : sampleTimeMilliSeconds)
				.Append(channelGroup.Id)
				.AppendVbbChannelGroupValues(channelGroup, channelValues, isByteSwapped);

			return @this;
		}

		private static BinaryWriter AppendVbbChannelGroupValues(this BinaryWriter @this, VbbFile.ChannelGroupDefinition channelGroup, double[] channelValues, bool isByteSwapped)
		{
			// The counter pairs values with channels by position. channelValues needs at least as
			// many entries as there are channels, and extra entries are ignored. Convert rounds a
			// double to the nearest integer for integer types and throws OverflowException when it
			// is out of range.
			int i = 0;
			channelGroup
				.Channels
				.ForEach(c => @this.AppendVbbValue(isByteSwapped, c.Channel.DataType, channelValues[i++]));

			return @this;
		}

		private static BinaryWriter AppendVbbSampleGroup(this BinaryWriter @this, MemoryMappedViewAccessor accessor, VbbFile vbb, VbbFile.ChannelGroupDefinition channelGroup,
			bool saveAdditionalChannels,List<(double? startDecimalSecondOfDay, double? endDecimalSecondOfDay)> rangesToSkip)
		{
			// MoveNext runs first, so a sample in a skipped time range is still consumed. If
			// MoveNext fails, the range check is not evaluated.
			if (channelGroup.MoveNext() &&
				IsTimeToBeSaved())
			{
				@this
					.Append((byte)VbbFile.RecordId.Sample)
					.Append(vbb.IsByteSwapped ? channelGroup.Current.secondKey.ByteSwap() : channelGroup.Current.secondKey)
					.Append(channelGroup.Id)
					.AppendVbbChannelGroupValues(vbb.IsByteSwapped, accessor, vbb, channelGroup)
					.AppendVbbAdditionalChannelGroupValues(vbb, saveAdditionalChannels, channelGroup);
			}
			return @this;

			bool IsTimeToBeSaved()
			{
				if (rangesToSkip == null)
					return true;

				bool save = true;
				// Elapsed seconds are computed as secondKey/10000 plus day count × 86400. For
				// example, a key of 360000000 on day count 1 gives 36000 + 86400 = 122400.
				double decimalSeconds = channelGroup.Current.secondKey / 10000d + channelGroup.GetDayCount(channelGroup.Current.Item1) * 86400d;
				// Ranges are applied in order, and each matching range overwrites save, so a later
				// range can re-enable a time an earlier one skipped. With (100,200) alone, 150 is
				// skipped and 250 is kept. With (100,200) then (50,120), 150 is kept. A null start
				// skips everything before the end, a null end skips everything after the start,
				// and a range with both null is ignored.
				foreach ((double? startDecimalSecondOfDay, double? endDecimalSecondOfDay) range in rangesToSkip)
				{
					if (range.startDecimalSecondOfDay.HasValue)
					{
						if (decimalSeconds > range.startDecimalSecondOfDay.Value)
						{
							save = range.endDecimalSecondOfDay.HasValue ? decimalSeconds >= range.endDecimalSecondOfDay.Value : false;
						}
					}
					else if (range.endDecimalSecondOfDay.HasValue)
					{
						save = decimalSeconds >= range.endDecimalSecondOfDay.Value;
					}
				}
				return save;
			}
		}

		private static BinaryWriter AppendVbbChannelGroupValues(this BinaryWriter @this, bool isByteSwapped, MemoryMappedViewAccessor accessor, VbbFile vbb, VbbFile.ChannelGroupDefinition channelGroup)
		{
			// Each value is read at the group's current cursor position and encoded as its
			// channel's DataType.
			channelGroup
				.Channels
				.ToList()
				.ForEach(c => @this.AppendVbbValue(isByteSwapped, c.Channel.DataType, channelGroup.GetChannelValue(vbb, c.Channel, channelGroup.Current, accessor)));
			return @this;
		}

		private static BinaryWriter AppendVbbAdditionalChannelGroupValues(this BinaryWriter @this, VbbFile vbb, bool saveAdditionalChannels, VbbFile.ChannelGroupDefinition channelGroup)
		{
			// This uses the same condition as AppendVbbAdditionalChannels, so additional values
			// are appended only when the definitions list them too.
			if (saveAdditionalChannels && channelGroup.AdditionalChannels?.Count > 0)
			{
				channelGroup
					.AdditionalChannels
					.ForEach(ac => @this.Append(vbb.IsByteSwapped ? channelGroup.GetAdditionalChannelValue(ac.Channel).ByteSwap() : channelGroup.GetAdditionalChannelValue(ac.Channel)));
			}
			return @this;
		}

		private static BinaryWriter AppendVbbChannels(this BinaryWriter @this, bool isByteSwapped, List<VbbFile.ChannelInformationDefinition> channelInformation, int channelIdOffset = 0)
		{
			// Channel record layout: id, group id, key, name and units strings, a DataType byte,
			// scale, offset, then the metadata string. The id plus offset is truncated to 16 bits.
			channelInformation
				.ForEach(c => @this
					.Append((byte)VbbFile.RecordId.ChannelInformation)
					.Append(isByteSwapped ? ((ushort)(c.Channel.Id + channelIdOffset)).ByteSwap() : (ushort)(c.Channel.Id + channelIdOffset))
					.Append(c.Channel.GroupId)
					.AppendVbbString(isByteSwapped, c.Channel.Key)
					.AppendVbbString(isByteSwapped, c.Channel.Name)
					.AppendVbbString(isByteSwapped, c.Channel.Units)
					.Append((byte)c.Channel.DataType)
					.Append(isByteSwapped ? c.Channel.Scale.ByteSwap() : c.Channel.Scale)
					.Append(isByteSwapped ? c.Channel.Offset.ByteSwap() : c.Channel.Offset)
					.AppendVbbString(isByteSwapped, c.Channel.MetaData));
			return @this;
		}

		private static BinaryWriter AppendVbbAdditionalChannels(this BinaryWriter @this, bool isByteSwapped, bool saveAdditionalChannels, List<VbbFile.ChannelInformationDefinition> additionalChannels, byte groupId)
		{
			if (saveAdditionalChannels && additionalChannels?.Count > 0)
			{
				// The offset maps additional channels into a separate id range. For groupId 3 the
				// offset is 768 − 32768 + 128 = −31872, so channel 5 becomes (ushort)−31867 =
				// 0x8385. For ids below 128, the high byte is 0x80+groupId and the low byte is
				// 0x80+channel id.
				@this.AppendVbbChannels(isByteSwapped, additionalChannels, (groupId << 8) - 0x8000 + 128);
			}
			return @this;
		}

		private static BinaryWriter AppendVbbChannelGroupDefinition(this BinaryWriter @this, bool isByteSwapped, VbbFile.ChannelGroupDefinition channelGroup, bool saveAdditionalChannels) =>
			@this
				.Append((byte)VbbFile.RecordId.ChannelGroup)
				.Append(channelGroup.Id)
				.Append(isByteSwapped ? Convert.ToUInt16(channelGroup.Channels.Length + (saveAdditionalChannels ? channelGroup.AdditionalChannels?.Count ?? 0 : 0)).ByteSwap() : Convert.ToUInt16(channelGroup.Channels.Length + (saveAdditionalChannels ? channelGroup.AdditionalChannels?.Count ?? 0 : 0)))
				.AppendVbbChannelIdentifiers(isByteSwapped, channelGroup.Channels.ToList())
				.AppendVbbAdditionalChannelIdentifiers(isByteSwapped, saveAdditionalChannels, channelGroup.AdditionalChannels, channelGroup.Id);

		private static BinaryWriter AppendVbbGroupDefinition(this BinaryWriter @this, bool isByteSwapped, VbbFile.ChannelGroupDefinition channelGroup)
		{
			// A GroupInformation record is written only for a non-blank name.
			if (!String.IsNullOrWhiteSpace(channelGroup.Name))
			{
				@this
					.Append((byte)VbbFile.RecordId.GroupInformation)
					.Append(channelGroup.Id)
					.AppendVbbString(isByteSwapped, channelGroup.Name);
			}
			return @this;
		}

		private static BinaryWriter AppendVbbChannelIdentifiers(this BinaryWriter @this, bool isByteSwapped, List<VbbFile.ChannelInformationDefinition> channelInformation, int channelIdOffset = 0)
		{
			channelInformation
				.ForEach(c => @this.Append(isByteSwapped ? ((ushort)(c.Channel.Id + channelIdOffset)).ByteSwap() : (ushort)(c.Channel.Id + channelIdOffset)));
			return @this;
		}

		private static BinaryWriter AppendVbbAdditionalChannelIdentifiers(this BinaryWriter @this, bool isByteSwapped, bool saveAdditionalChannels, List<VbbFile.ChannelInformationDefinition> additionalChannels, byte groupId)
		{
			if (saveAdditionalChannels && additionalChannels?.Count > 0)
			{
				// Uses the same offset as AppendVbbAdditionalChannels, so the identifiers listed
				// match the ids written in the channel records.
				@this.AppendVbbChannelIdentifiers(isByteSwapped, additionalChannels, (groupId << 8) - 0x8000 + 128);
			}
			return @this;
		}

		// (string) - the length of the string in bytes, to 7 bit, followed by the values and NOT terminated
		private static BinaryWriter AppendVbbString(this BinaryWriter @this, bool isByteSwapped, string value)
		{
			if (value == null)
				throw new ArgumentNullException("value", "WriteVbbString, value cannot be null");

			// The length prefix counts UTF-8 bytes, not characters; for example, "é" has length 2.
			List<byte> bytes = System.Text.Encoding.UTF8.GetBytes(value).ToList();
			@this.AppendVbbSevenBitEncodedValue(isByteSwapped, bytes.Count);
			bytes.ForEach(b => @this.Append(b));
			return @this;
		}

		/// <summary>
		/// The encoding of string lengths follows the byte order: VLQ when swapped, LEB128
		/// otherwise.
		/// </summary>
		private static BinaryWriter AppendVbbSevenBitEncodedValue(this BinaryWriter @this, bool isByteSwapped, int value) => isByteSwapped ? @this.AppendVbbVLQ(value) : @this.AppendVbbLEB128(value);

		/// <summary>
		/// Writes the least significant 7-bit group first. For example, 300 becomes 0xAC 0x02: its
		/// low 7 bits are 44, and the high bit is set because 2 remains after the shift.
		/// </summary>
		private static BinaryWriter AppendVbbLEB128(this BinaryWriter @this, int value)
		{
			do
			{
				// Get the first 7 bits
				byte val = (byte)(value & 0x7f);
				// shift them on by 7 bit (as we've got the first seven)
				value >>= 7;

				// if we've shifted all 7 bits off, we're done else
				// | 0x80 says that the next section isn't the end
				if (value != 0)
				{
					val |= 0x80;
				}

				// output it
				@this.Append(val);
			} while (value != 0);

			return @this;
		}

		/// <summary>
		/// Writes the most significant 7-bit group first, with the high bit set on every byte
		/// except the last. For example, 300 becomes 0x82 0x2C.
		/// </summary>
		private static BinaryWriter AppendVbbVLQ(this BinaryWriter @this, int value)
		{
			List<byte> output = new List<byte>(4);
			int position = 0;
			byte val = 0;
			while (true)
			{
				// Get the first 7 bits
				val = (byte)(value & 0x7f);

				// if it's not the first byte, last 7 bits, bit 7 of the byte
				// set to 1
				if (position > 0)
					val |= 0x80;

				position++;
				output.Add(val);

				// The test uses the value before shifting, so any value below 128 produces exactly
				// one byte.
				if (value < 128) // we're done!
				{
					break;
				}

				// shift down 7 bits and go around again
				value >>= 7;
			}

			// using the Base128 structure as an example, this will write the pieces out the right way around.
			for (int p = output.Count - 1; p >= 0; p--)
			{
				@this.Append(output[p]);
			}

			return @this;
		}

		/// <summary>
		/// The boxed value is converted with Convert to the requested type, so numeric values of a
		/// different type are accepted. The DateTime case uses a direct cast and throws
		/// InvalidCastException for any other type.
		/// </summary>
		private static BinaryWriter AppendVbbValue(this BinaryWriter @this, bool isByteSwapped, VbbFile.DataType dataType, object value)
		{
			switch (dataType)
			{
				case VbbFile.DataType.Byte:
					@this.Append(Convert.ToByte(value));
					break;
				case VbbFile.DataType.UInt16:
					@this.Append(isByteSwapped ? Convert.ToUInt16(value).ByteSwap() : Convert.ToUInt16(value));
					break;
				case VbbFile.DataType.Int16:
					@this.Append(isByteSwapped ? Convert.ToInt16(value).ByteSwap() : Convert.ToInt16(value));
					break;
				case VbbFile.DataType.UInt32:
					@this.Append(isByteSwapped ? Convert.ToUInt32(value).ByteSwap() : Convert.ToUInt32(value));
					break;
				case VbbFile.DataType.Int32:
					@this.Append(isByteSwapped ? Convert.ToInt32(value).ByteSwap() : Convert.ToInt32(value));
					break;
				case VbbFile.DataType.UInt64:
					@this.Append(isByteSwapped ? Convert.ToUInt64(value).ByteSwap() : Convert.ToUInt64(value));
					break;
				case VbbFile.DataType.Int64:
					@this.Append(isByteSwapped ? Convert.ToInt64(value).ByteSwap() : Convert.ToInt64(value));
					break;
				case VbbFile.DataType.Single:
					@this.Append(isByteSwapped ? Convert.ToSingle(value).ByteSwap() : Convert.ToSingle(value));
					break;
				case VbbFile.DataType.Double:
					@this.Append(isByteSwapped ? Convert.ToDouble(value).ByteSwap() : Convert.ToDouble(value));
					break;
				case VbbFile.DataType.String:
					@this.AppendVbbString(isByteSwapped, Convert.ToString(value));
					break;
					// date is written as Int64
				case VbbFile.DataType.DateTime:
					@this.Append(isByteSwapped ? DateTimeToInt64((DateTime)value).ByteSwap() : DateTimeToInt64((DateTime)value));
					break;
				default:
					throw new ArgumentException(String.Format($"AppendVbbValue, unhandled DataType {dataType}"), "dataType");
			}
			return @this;
		}
	}
}
