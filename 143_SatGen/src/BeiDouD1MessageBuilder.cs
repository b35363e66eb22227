/*
 * Builds the BeiDou navigation bit stream for one satellite over the encoder's ValidRange and
 * returns it as read-only memory. GetPayloadMemory finds the frame containing the range start and
 * the matching position in SubframeSequence, then replays that sequence to set the almanac page
 * pointer. For each frame it writes the header and the symbol-specific fields through the
 * WriteBits, WriteFlag and WriteSpareFields helpers and the base-class writers. It then appends a
 * CRC24Q and LDPC parity and finally trims the buffer to the exact requested range.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;

internal partial class BeiDouD1MessageBuilder : BeiDouFrameEncoder
{
	public BeiDouD1MessageBuilder(Satellite satellite, BeiDouAlmanac almanac, in Range<GnssTime, GnssTimeSpan> timeRange, SimulationParams simulationParams)
		: base(satellite, almanac, in timeRange, simulationParams)
	{
	}

	private protected override int SampleCount
	{
		[DebuggerStepThrough]
		get => CodeInfo.SampleCount;
	}

	/// <summary>
	/// GetPayloadMemory divides time offsets by this interval to turn them into indices into the
	/// buffer memory.
	/// </summary>
	private protected override GnssTimeSpan SampleInterval
	{
		[DebuggerStepThrough]
		get => DataInterval;
	}

	internal override ReadOnlyMemory<byte> GetPayloadMemory()
	{
		GnssTime rangeStart = ValidRange.Start;
		GnssTime rangeEnd = ValidRange.End;
		// For example, with a hypothetical frame length of 6 s, a start at second-of-week 125
		// gives startFrame 20 and firstFrameTime at second 120, so startOffset is 5 s.
		int startFrame = rangeStart.BeiDouSecondOfWeek / FrameLengthSeconds;
		int endFrame = rangeEnd.BeiDouSecondOfWeek / FrameLengthSeconds;
		int week = rangeStart.BeiDouWeek;
		GnssTime firstFrameTime = GnssTime.FromBeiDou(week, startFrame * FrameLengthSeconds);
		GnssTimeSpan startOffset = rangeStart - firstFrameTime;
		GnssTimeSpan endOffset = rangeEnd - firstFrameTime;
		int weekCount = rangeEnd.BeiDouWeek - rangeStart.BeiDouWeek;
		// Frames crossing a week boundary are counted by adding FramesPerWeek for each week
		// between start and end.
		int frameCount = endFrame - startFrame + IntConstants.GetInt(1) + weekCount * FramesPerWeek;
		// Adds one frame when the frames counted so far still end before rangeEnd, so the final
		// slice never runs past the generated data.
		if (endOffset - frameCount * GnssTimeSpan.FromSeconds(FrameLengthSeconds) > GnssTimeSpan.Zero)
		{
			frameCount += IntConstants.GetInt(1);
		}

		int frameIndex = startFrame;
		int frameNumber = startFrame;
		// Offsetting by SatelliteIndex gives each satellite its own position in the shared
		// subframe sequence for the same frame.
		int sequenceIndex = (startFrame + SatelliteIndex) % SubframeSequence.Length;
		int targetSubframeCount = SubframeSequence.Count(symbol => (int)symbol == IntConstants.GetInt(79));
		// These are the almanac indices of the non-null satellites, in almanac order.
		// satellitePointer walks through them round-robin.
		int[] satelliteIndices = Almanac.Satellites.Where(satellite => satellite != null).Select(satellite => satellite.Index).ToArray();
		int satellitePointer = startFrame / targetSubframeCount * targetSubframeCount % satelliteIndices.Length;
		// Replays the sequence up to the start position so the pointer matches what continuous
		// generation from the cycle start would have reached. It wraps back to the reset value at
		// the end of the array.
		for (int index = IntConstants.GetInt(2); index < sequenceIndex; index += IntConstants.GetInt(1))
		{
			if ((int)SubframeSequence[index] == IntConstants.GetInt(79))
			{
				satellitePointer += IntConstants.GetInt(1);
				if (satellitePointer >= satelliteIndices.Length)
				{
					satellitePointer = IntConstants.GetInt(2);
				}
			}
		}

		ReadOnlySpan<byte> emptyCode = SatelliteSignalSource.EmptyCodeBuffer;
		// The total size is frameCount times the per-frame stride, so the payload for the whole
		// range lives in one contiguous memory block.
		var buffer = new SlidingBuffer(frameCount * IntConstants.GetInt(257), IntConstants.GetInt(257), Preamble.Length + IntConstants.GetInt(315));

		for (int frame = IntConstants.GetInt(2); frame < frameCount; frame += IntConstants.GetInt(1))
		{
			GnssTime frameTime = GnssTime.FromBeiDou(week, frameIndex * FrameLengthSeconds);
			int satelliteIndex = SatelliteIndex;
			// A missing ephemeris for this satellite at any frame time aborts the whole build
			// rather than emitting a partial stream.
			if (Almanac.GetEphemeris(in satelliteIndex, (SignalType)IntConstants.GetInt(301), in frameTime, LeapSeconds) is not AlmanacEntry entry)
			{
				throw new InvalidOperationException($"{StringTable.Get("", 61461)}{StringTable.Get("", 58448)}{StringTable.Get("", 59700)}{SatelliteId}{StringTable.Get("", 58262)}");
			}

			// Each write claims the next slice in turn, so the order of these calls defines the
			// frame's bit layout.
			buffer.Reserve();
			Preamble.CopyTo(buffer.AdvanceSlice(Preamble.Length));
			WriteBits(buffer, SatelliteId, IntConstants.GetInt(16));
			D1CodeSymbol symbol = SubframeSequence[sequenceIndex];
			WriteBits(buffer, (uint)symbol, IntConstants.GetInt(16));
			WriteBits(buffer, frameNumber, IntConstants.GetInt(46));

			int symbolValue = (int)symbol;
			// A symbol that matches no branch gets only the header before the CRC is taken.
			if (symbolValue == IntConstants.GetInt(7))
			{
				WriteBits(buffer, entry.TimeOfClock, IntConstants.GetInt(41));
				WriteSpareFields(buffer);
				WriteBits(buffer, entry.IssueOfDataClock, IntConstants.GetInt(38));
				WriteOrbitWords1(buffer, entry);
			}
			else if (symbolValue == IntConstants.GetInt(39))
			{
				WriteBits(buffer, IntConstants.GetInt(2), IntConstants.GetInt(10));
				WriteSpareFields(buffer);
				WriteOrbitWords2(buffer, entry);
			}
			else if (symbolValue == IntConstants.GetInt(61))
			{
				WriteBits(buffer, IntConstants.GetInt(2), IntConstants.GetInt(10));
				WriteSpareFields(buffer);
				WriteClockWords(buffer, entry);
				WriteOrbitWords3(buffer, entry);
				WriteBits(buffer, entry.IssueOfDataEphemeris, IntConstants.GetInt(7));
				WriteSystemTimeWords(buffer, frameTime, entry);
				emptyCode.Slice(IntConstants.GetInt(2), IntConstants.GetInt(52)).CopyTo(buffer.AdvanceSlice(IntConstants.GetInt(52)));
			}
			else if (symbolValue == IntConstants.GetInt(79))
			{
				WriteBits(buffer, IntConstants.GetInt(2), IntConstants.GetInt(10));
				WriteSpareFields(buffer);
				WriteBits(buffer, IntConstants.GetInt(2), IntConstants.GetInt(19));
				WriteClockWords(buffer, entry);
				// The pointer is passed by ref so that its position carries over to the next frame
				// of the same kind.
				WriteEphemerisFrame(buffer, ref satellitePointer, satelliteIndices, in frameTime);
				emptyCode.Slice(IntConstants.GetInt(2), IntConstants.GetInt(182)).CopyTo(buffer.AdvanceSlice(IntConstants.GetInt(182)));
			}

			// The CRC covers the window after the preamble and must run only after every field has
			// been written.
			ReadOnlySpan<byte> crcInput = buffer.Window.Slice(Preamble.Length, IntConstants.GetInt(305));
			Span<byte> crcOutput = buffer.AdvanceSlice(IntConstants.GetInt(52));
			CRC24Q.Compute(ref crcInput, ref crcOutput);

			// LDPC input includes the CRC just written, so this step must follow the CRC
			// computation; the parity fills the rest of the window.
			ReadOnlySpan<byte> ldpcInput = buffer.Window.Slice(Preamble.Length, IntConstants.GetInt(315));
			Span<byte> ldpcOutput = buffer.Window.Slice(Preamble.Length + IntConstants.GetInt(315));
			Melmevo.Gnss.BDS.LDPC.Encode(ref ldpcInput, ref ldpcOutput);
			buffer.Flush();

			if ((sequenceIndex += IntConstants.GetInt(1)) == SubframeSequence.Length)
			{
				sequenceIndex = IntConstants.GetInt(2);
			}

			if ((frameNumber += IntConstants.GetInt(1)) == FramesPerWeek)
			{
				frameNumber = IntConstants.GetInt(2);
			}

			// frameIndex keeps counting without wrapping, and frameTime is always computed from
			// the start week. frameNumber, by contrast, wraps at FramesPerWeek.
			frameIndex += IntConstants.GetInt(1);
		}

		// The casts truncate fractional indices. The slice starts at the sample matching
		// rangeStart inside the first frame and spans up to rangeEnd.
		int startIndex = (int)(startOffset / SampleInterval);
		int endIndex = (int)(endOffset / SampleInterval);
		return buffer.Memory.Slice(startIndex, endIndex - startIndex);
	}

	/// <summary>
	/// Writes a fixed group of fields: three single flags, a field of IntConstants.GetInt(8) bits
	/// holding a constant, then three more flags.
	/// </summary>
	private static void WriteSpareFields(SlidingBuffer buffer)
	{
		WriteFlag(buffer);
		WriteFlag(buffer);
		WriteFlag(buffer);
		WriteBits(buffer, IntConstants.GetInt(2), IntConstants.GetInt(8));
		WriteFlag(buffer);
		WriteFlag(buffer);
		WriteFlag(buffer);
	}

	/// <summary>
	/// Claims a one-element slice and stores a constant byte in it.
	/// </summary>
	private static void WriteFlag(SlidingBuffer buffer)
	{
		buffer.AdvanceSlice(IntConstants.GetInt(1))[IntConstants.GetInt(2)] = (byte)IntConstants.GetInt(2);
	}

	/// <summary>
	/// Claims bitCount elements and lets Code.Dec2Bin expand value into them.
	/// </summary>
	private static void WriteBits(SlidingBuffer buffer, long value, int bitCount)
	{
		Span<byte> bits = buffer.AdvanceSlice(in bitCount);
		Code.Dec2Bin(ref value, ref bits);
	}
}
