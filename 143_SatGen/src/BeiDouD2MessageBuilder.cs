/*
 * Builds the BeiDou navigation bit stream for one satellite over ValidRange and returns it as
 * read-only memory. GetPayloadMemory uses the same frame counting and trimming as the other
 * builder but tracks two almanac cursors. ephemerisPointer advances through WriteEphemerisFrame,
 * and healthPointer advances through five WriteHealthFrame calls per matching subframe. Both
 * cursors are first replayed from the cycle start so that generation can begin at any frame. Each
 * frame is written field by field, protected with CRC24Q and LDPC, and flushed before the sequence
 * position and frame number advance.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;

internal partial class BeiDouD2MessageBuilder : BeiDouFrameEncoder
{
	public BeiDouD2MessageBuilder(Satellite satellite, BeiDouAlmanac almanac, in Range<GnssTime, GnssTimeSpan> timeRange, SimulationParams simulationParams)
		: base(satellite, almanac, in timeRange, simulationParams)
	{
	}

	private protected override int SampleCount
	{
		[DebuggerStepThrough]
		get => CodeInfo.SampleCount;
	}

	/// <summary>
	/// Offsets are divided by this interval to find buffer indices for the returned slice.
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
		int startFrame = rangeStart.BeiDouSecondOfWeek / FrameLengthSeconds;
		int endFrame = rangeEnd.BeiDouSecondOfWeek / FrameLengthSeconds;
		int week = rangeStart.BeiDouWeek;
		GnssTime firstFrameTime = GnssTime.FromBeiDou(week, startFrame * FrameLengthSeconds);
		GnssTimeSpan startOffset = rangeStart - firstFrameTime;
		GnssTimeSpan endOffset = rangeEnd - firstFrameTime;
		int weekCount = rangeEnd.BeiDouWeek - rangeStart.BeiDouWeek;
		// The frame count is the number of frames from startFrame to endFrame, plus FramesPerWeek
		// for each crossed week boundary. The check below adds one more frame if rangeEnd still
		// falls beyond that span.
		int frameCount = endFrame - startFrame + IntConstants.GetInt(1) + weekCount * FramesPerWeek;
		if (endOffset - frameCount * GnssTimeSpan.FromSeconds(FrameLengthSeconds) > GnssTimeSpan.Zero)
		{
			frameCount += IntConstants.GetInt(1);
		}

		int frameIndex = startFrame;
		int frameNumber = startFrame;
		// Staggering by SatelliteIndex means satellites sharing SubframeSequence are at different
		// subframes during the same frame.
		int sequenceIndex = (startFrame + SatelliteIndex) % SubframeSequence.Length;
		int targetSubframeCount = SubframeSequence.Count(symbol => (int)symbol == IntConstants.GetInt(79));
		int[] satelliteIndices = Almanac.Satellites.Where(satellite => satellite != null).Select(satellite => satellite.Index).ToArray();
		// The division runs only when targetSubframeCount exceeds the guard value; otherwise cycle
		// takes that fixed value.
		int cycle = targetSubframeCount > IntConstants.GetInt(2) ? startFrame / targetSubframeCount : IntConstants.GetInt(2);

		// The cursor starts where the cycle begins, reduced modulo the number of almanac
		// satellites, and is then stepped once for each matching subframe before sequenceIndex.
		int ephemerisPointer = cycle * targetSubframeCount % satelliteIndices.Length;
		for (int index = IntConstants.GetInt(2); index < sequenceIndex; index += IntConstants.GetInt(1))
		{
			if ((int)SubframeSequence[index] == IntConstants.GetInt(79))
			{
				ephemerisPointer += IntConstants.GetInt(1);
				if (ephemerisPointer >= satelliteIndices.Length)
				{
					ephemerisPointer = IntConstants.GetInt(2);
				}
			}
		}

		// The health cursor moves IntConstants.GetInt(19) steps per matching subframe, so its
		// start is scaled by the same factor. The replay loop steps it one satellite at a time and
		// wraps at the end of satelliteIndices.
		int healthPointer = cycle * targetSubframeCount * IntConstants.GetInt(19) % satelliteIndices.Length;
		for (int index = IntConstants.GetInt(2); index < sequenceIndex; index += IntConstants.GetInt(1))
		{
			if ((int)SubframeSequence[index] == IntConstants.GetInt(79))
			{
				for (int step = IntConstants.GetInt(2); step < IntConstants.GetInt(19); step += IntConstants.GetInt(1))
				{
					healthPointer += IntConstants.GetInt(1);
					if (healthPointer >= satelliteIndices.Length)
					{
						healthPointer = IntConstants.GetInt(2);
					}
				}
			}
		}

		ReadOnlySpan<byte> emptyCode = SatelliteSignalSource.EmptyCodeBuffer;
		// All frames share one block sized frameCount times the per-frame stride.
		var buffer = new SlidingBuffer(frameCount * IntConstants.GetInt(81), IntConstants.GetInt(81), IntConstants.GetInt(316));

		for (int frame = IntConstants.GetInt(2); frame < frameCount; frame += IntConstants.GetInt(1))
		{
			GnssTime frameTime = GnssTime.FromBeiDou(week, frameIndex * FrameLengthSeconds);
			int satelliteIndex = SatelliteIndex;
			// The build fails as a whole if this satellite has no ephemeris at any frame time.
			if (Almanac.GetEphemeris(in satelliteIndex, (SignalType)IntConstants.GetInt(149), in frameTime, LeapSeconds) is not AlmanacEntry entry)
			{
				throw new InvalidOperationException($"{StringTable.Get("", 62457)}{StringTable.Get("", 59841)}{StringTable.Get("", 58977)}{SatelliteId}{StringTable.Get("", 58638)}");
			}

			// Fields are appended in call order, so moving a call shifts every later bit in the
			// frame.
			buffer.Reserve();
			Preamble.CopyTo(buffer.AdvanceSlice(Preamble.Length));
			WriteBits(buffer, SatelliteId, IntConstants.GetInt(16));
			// Pads the header with leading elements of EmptyCodeBuffer.
			emptyCode.Slice(IntConstants.GetInt(2), IntConstants.GetInt(16)).CopyTo(buffer.AdvanceSlice(IntConstants.GetInt(16)));
			D2CodeSymbol symbol = SubframeSequence[sequenceIndex];
			WriteBits(buffer, (uint)symbol, IntConstants.GetInt(16));
			WriteBits(buffer, frameNumber, IntConstants.GetInt(48));

			int symbolValue = (int)symbol;
			// A symbol outside these branches receives only the header before the CRC.
			if (symbolValue == IntConstants.GetInt(7))
			{
				emptyCode.Slice(IntConstants.GetInt(2), IntConstants.GetInt(8)).CopyTo(buffer.AdvanceSlice(IntConstants.GetInt(8)));
				WriteOrbitWords1(buffer, entry);
				WriteOrbitWords2(buffer, entry);
				WriteFlag(buffer);
				WriteFlag(buffer);
				WriteFlag(buffer);
				WriteBits(buffer, IntConstants.GetInt(2), IntConstants.GetInt(8));
			}
			else if (symbolValue == IntConstants.GetInt(58))
			{
				WriteBits(buffer, entry.TimeOfClock, IntConstants.GetInt(41));
				emptyCode.Slice(IntConstants.GetInt(2), IntConstants.GetInt(8)).CopyTo(buffer.AdvanceSlice(IntConstants.GetInt(8)));
				WriteOrbitWords3(buffer, entry);
				// Encodes the product of two constants as a signed double-precision field of
				// IntConstants.GetInt(40) bits.
				double scaledValue = IntConstants.GetDouble(3) * IntConstants.GetDouble(400);
				WriteBits(buffer, scaledValue, IntConstants.GetInt(40));
				WriteAlmanacWords(buffer);
				WriteSystemTimeWords(buffer, frameTime, entry);
				WriteWeekWords(buffer, entry);
				WriteClockWords(buffer, entry);
				WriteBits(buffer, IntConstants.GetInt(2), IntConstants.GetInt(19));
				WriteBits(buffer, IntConstants.GetInt(2), IntConstants.GetInt(10));
			}
			else if (symbolValue == IntConstants.GetInt(79))
			{
				WriteHeaderWords(buffer, frameTime);
				// The ephemeris page returns its entry, and that entry's clock time and scaled
				// ClockRate are written directly after it.
				AlmanacEntry pageEntry = WriteEphemerisFrame(buffer, ref ephemerisPointer, satelliteIndices, in frameTime);
				WriteBits(buffer, pageEntry.TimeOfClock, IntConstants.GetInt(41));
				WriteBits(buffer, pageEntry.ClockRate * IntConstants.GetDouble(370), IntConstants.GetInt(38));
				// Each call consumes satellites from the shared ref cursor, so the five calls
				// cover consecutive satellites and the position carries over into later frames.
				WriteHealthFrame(buffer, ref healthPointer, satelliteIndices, in frameTime);
				WriteHealthFrame(buffer, ref healthPointer, satelliteIndices, in frameTime);
				WriteHealthFrame(buffer, ref healthPointer, satelliteIndices, in frameTime);
				WriteHealthFrame(buffer, ref healthPointer, satelliteIndices, in frameTime);
				WriteHealthFrame(buffer, ref healthPointer, satelliteIndices, in frameTime);
				WriteFlag(buffer);
			}

			// The CRC is taken over the filled fields after the header offset, so it must run
			// after all field writes.
			ReadOnlySpan<byte> crcInput = buffer.Window.Slice(IntConstants.GetInt(14), IntConstants.GetInt(289));
			Span<byte> crcOutput = buffer.AdvanceSlice(IntConstants.GetInt(52));
			CRC24Q.Compute(ref crcInput, ref crcOutput);

			// The LDPC input spans the data and the CRC just appended, and the parity fills the
			// rest of the window.
			ReadOnlySpan<byte> ldpcInput = buffer.Window.Slice(IntConstants.GetInt(14), IntConstants.GetInt(317));
			Span<byte> ldpcOutput = buffer.Window.Slice(IntConstants.GetInt(316));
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

			// frameIndex is never wrapped, so frameTime stays relative to the starting week even
			// after frameNumber wraps at FramesPerWeek.
			frameIndex += IntConstants.GetInt(1);
		}

		// Integer truncation of both offsets selects the samples from rangeStart up to rangeEnd
		// within the generated frames.
		int startIndex = (int)(startOffset / SampleInterval);
		int endIndex = (int)(endOffset / SampleInterval);
		return buffer.Memory.Slice(startIndex, endIndex - startIndex);
	}

	private static void WriteFlag(SlidingBuffer buffer)
	{
		// Stores a constant byte into a newly claimed one-element slice.
		buffer.AdvanceSlice(IntConstants.GetInt(1))[IntConstants.GetInt(2)] = (byte)IntConstants.GetInt(2);
	}

	private static void WriteBits(SlidingBuffer buffer, long value, int bitCount)
	{
		Span<byte> bits = buffer.AdvanceSlice(in bitCount);
		Code.Dec2Bin(ref value, ref bits);
	}

	/// <summary>
	/// A double overload lets scaled physical values be binarised by Code.Dec2Bin without casting
	/// to long first.
	/// </summary>
	private static void WriteBits(SlidingBuffer buffer, double value, int bitCount)
	{
		Span<byte> bits = buffer.AdvanceSlice(in bitCount);
		Code.Dec2Bin(ref value, ref bits);
	}
}
