/*
 * Writes simulated sample data to a file as fixed-size per-channel blocks, interleaved
 * round-robin, and writes a companion text file describing the layout when the output is first
 * opened. The constructor sizes one block per channel from the channel sample rates and
 * quantization. HasPendingData is then called once per frame and passes each channel's samples to
 * WriteChannelBlocks. Partial blocks left at the end of a frame stay in pendingBlocks,
 * pendingByteCounts and resumeChannel until the next frame or Flush writes them, so those three
 * must change together. Static helpers group signals by channel, measure their frequency spans and
 * pick a quantization that fits a chip budget.
 */
namespace Melmevo.Gnss.SatGen;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Maths;
using Melmevo.Utilities;

using static System.Math;


public partial class LabSat4Output : FileOutput
{


	private readonly SignalType[] simulatedSignalTypes;
	private const int MaxBlockSize = 16777216;
	private const int BlockAlignment = 4096;
	private const int MinBlockSize = 12288;
	private const int HighFrequencyStep = 1500000;
	private const int LowFrequencyStep = 500000;
	private const int SampleRateStep = 500000;
	/// <summary>
	/// Reciprocal of HighFrequencyStep: 1 / 1,500,000.
	/// </summary>
	private const double HighFrequencyStepInverse = 6.666666666666667e-7;
	/// <summary>
	/// Reciprocal of LowFrequencyStep: 1 / 500,000.
	/// </summary>
	private const double LowFrequencyStepInverse = 2e-6;
	private const int MaxDataRate = 314572800;
	private const ulong FrequencyResolution = 125;

	/// <summary>
	/// SelectQuantization scans these from the last entry back to the first.
	/// </summary>
	private static readonly Quantization[] QuantizationLevels;
	private static readonly Melmevo.DataTypes.Range<int> SampleRateRange;
	private static readonly Melmevo.DataTypes.Range<int> BandwidthRange;
	private static readonly int[] SampleRateDivisors;
	private static readonly string InfoText;
	/// <summary>
	/// Non-null plan channels in plan order; every per-channel array below is indexed the same way.
	/// </summary>
	private protected readonly Channel[] channels;
	private protected readonly int[] blockSizes;
	/// <summary>
	/// Count of carried bytes per channel; zero means nothing is carried over.
	/// </summary>
	private readonly int[] pendingByteCounts;
	/// <summary>
	/// One buffer per channel, one block long, holding bytes carried from one frame to the next.
	/// </summary>
	private readonly Memory<byte>[] pendingBlocks;
	/// <summary>
	/// Channel where the next frame starts writing, or -1 when no partial block is waiting.
	/// </summary>
	private int resumeChannel = -1;


	private protected LabSat4Output(string filePath, IEnumerable<SignalType> signalTypes, ChannelPlan channelPlan) : base(
		filePath, channelPlan)
	{
		simulatedSignalTypes = signalTypes.ToArray();
		// Null slots are dropped, so indices here can differ from slot positions in the plan.
		channels = channelPlan.Channels.Where(static c => c != null).Select(static c => c).ToArray();

		int chipCount = channels.Length;

		blockSizes = new int[chipCount];
		pendingByteCounts = new int[chipCount];
		pendingBlocks = new Memory<byte>[chipCount];


		// We process each channel as it's own radio, we need to determine the size of blocks we need for each channel then
		// process the radios starting from the channel with the smallest block number 
		// then the remaining blocks are padded in order for the block size ratio between the channels to match the ratio
		// of the samples per second
		var channelSPS = new int[chipCount];
		// An empty plan throws here, because channels[0] is read before any check.
		var firstChannel = channels[0];
		int lowestPerSecond = IntConstants.ewj(74);
		for (int i = 0; i < channels.Length; i++)
		{
			var channel = channels[i];

			// Integer ratio of the plan's top rate to this channel's rate, times the quantization
			// value; e.g. 8 MHz top rate, 4 MHz channel, quantization 2 gives 8/4*2 = 4.
			var samplesPerChannelRadio = channelPlan.MaxSampleRate / channel.SampleRate * (int)channel.QuantizationScheme;
			channelSPS[i] = samplesPerChannelRadio;

			if (samplesPerChannelRadio < lowestPerSecond)
			{
				lowestPerSecond = samplesPerChannelRadio;
				firstChannel = channel;
			}
		}

		int[] sampleRateMultipliers;

		int channelCount = channels.Length;
		var smallestMultiplier = channelSPS.Min();
		// If every ratio is a multiple of the smallest, each is divided by it, so [2, 4, 6]
		// becomes [1, 2, 3]; a smallest ratio of 1 or any non-multiple leaves them as they are.
		if (smallestMultiplier != 1 && channelSPS.All(i => i % smallestMultiplier == 0))
		{
			sampleRateMultipliers = new int[channelCount];
			for (int i = 0; i < channelCount; i++)
			{
				sampleRateMultipliers[i] = channelSPS[i] / smallestMultiplier;
			}
		}
		else
		{
			sampleRateMultipliers = channelSPS;
		}

		// This LCM divides every later block size exactly.
		int lcm = sampleRateMultipliers[0];
		for (int i = 1; i < channelCount; i++)
		{
			lcm = FastMath.LowestCommonMultiple(lcm, sampleRateMultipliers[i]);
		}

		int minimumDividable = lcm * IntConstants.ewj(111);

		// The first channel's bytes per second (rate times quantization, shifted right by 2) is
		// scaled by a constant fraction and capped by a constant. It is then rounded down to a
		// multiple of minimumDividable, so every division by a multiplier below is exact.
		int minimumBlockSize =
			Min((int)((long)(firstChannel.SampleRate * (int)firstChannel.QuantizationScheme >> 2) * IntConstants.ewj(112) / IntConstants.ewj(81))
				, IntConstants.ewj(113)) / minimumDividable * minimumDividable;

		for (int i = 0; i < channelCount; i++)
		{
			// Block size falls as the multiplier rises: multipliers [1, 2] with a base of 8192
			// give blocks of 8192 and 4096 bytes.
			int samplesToAddForEachSampleBlock = minimumBlockSize / sampleRateMultipliers[i];
			blockSizes[i] = samplesToAddForEachSampleBlock;

			pendingBlocks[i] = new byte[samplesToAddForEachSampleBlock];
		}
	}


	/// <summary>
	/// Writes one frame and returns false when any channel held less than one block. The frame's
	/// state is set before writing and replaced afterwards; an exception leaves the first value in
	/// place.
	/// </summary>
	internal override bool HasPendingData(SatelliteSimulator frame)
	{
		frame.State = (CompressionLevel)IntConstants.ewj(8);
		// Opens the output and writes the info file on the first frame; the result is not checked
		// here.
		EnsureOutputOpen();

		var memory = GetSegmentViews(frame);

		bool consumedData = WriteChannelBlocks(memory);
		frame.State = (CompressionLevel)IntConstants.ewj(19);
		return consumedData;
	}


	/// <summary>
	/// Interleaves channel blocks and carries partial blocks over to the next frame. Example with
	/// block sizes 4 and 2 and frame lengths 10 and 5: channel 0 writes bytes 0-3, channel 1 writes
	/// 0-1, channel 0 writes 4-7, channel 1 writes 2-3. Channel 0 then has 2 bytes left; it stores
	/// them and becomes resumeChannel. Channel 1 stores its last byte, and the loop stops when it
	/// returns to channel 0.
	/// </summary>
	private bool WriteChannelBlocks(ReadOnlyMemory<byte>[] memory)
	{
		for (int i = 0; i < memory.Length; i++)
		{
			// The whole frame is rejected before anything is written.
			if(memory[i].Length < blockSizes[i])
			{
				RLLogger.GetLogger().LogMessage($"RAD Out: At {i}, the number of samples provided: {memory[i].Length}, is less than the block size {blockSizes[i]}");
				return false;
			}
		}

		// One channel needs no interleaving, so its whole segment is written at once.
		if(memory.Length == 1)
		{
			return WriteBytes(memory[0]);
		}
		
		var positions = new int[memory.Length];
		// Writing starts where the previous frame ran short; the marker is then cleared so the
		// loop can detect the next shortfall.
		int start = resumeChannel >= 0 ? resumeChannel : 0;
		// The last channel that was unable to be fully written to file before the subsequent frame was received.  Where
		// it stopped writing will be the first point in the next frame to begin writing. 
		resumeChannel = -1;
		{
			// The loop runs until a channel runs short and sets resumeChannel. It then goes once
			// more round the other channels to store their leftovers and ends when it reaches that
			// channel again.
			for (int i = start; i != resumeChannel; i = (i + 1) % memory.Length)
			{
				var channelMemory = memory[i];
				int channelBlockSize = blockSizes[i];
				// Once a channel has run out of full blocks in this frame, the remaining data of the other channels is
				// stored to be written on the next frame.
				if (resumeChannel >= 0)
				{
					ReadOnlyMemory<byte> memory2 = channelMemory.Slice(positions[i], channelMemory.Length - positions[i]);
					memory2.CopyTo(pendingBlocks[i]);
					pendingByteCounts[i] = channelMemory.Length - positions[i];
					continue;
				}
				// If a channel was unable to fully write the first block element on a previous frame, then the remainder of that
				// block is written.  After that the channel is processed as normal
				if(pendingByteCounts[i] > 0)
				{
					
					// Finishes the block begun last frame: the stored bytes first, then the
					// missing part from this frame. In the example, channel 0 writes its 2 stored
					// bytes, then 2 new bytes, and positions[0] becomes 2.
					if(!WriteBytes(pendingBlocks[i].Slice(0, pendingByteCounts[i])))
						return false;
					int remainder = channelBlockSize - pendingByteCounts[i];
					// Reset after writing the remainder of the block
					pendingByteCounts[i] = 0;
					// Write the rest of the remainder;
					if (remainder > 0)
					{
						if(!WriteBytes(channelMemory.Slice(0, remainder)))
							return false;
						// Only one block is written on this turn, which keeps the output at one
						// block per channel per round.
						positions[i] =  remainder;
					}
				}
				// Writing full blocks until there's less than the block size of data remaining
				else if (positions[i] + channelBlockSize <= channelMemory.Length)
				{
					// A failed write returns false at once; blocks already written stay in the
					// stream.
					if(!WriteBytes(channelMemory.Slice(positions[i], channelBlockSize)))
						return false;
					positions[i] += channelBlockSize;
				}
				else
				{
					// Store what remains and the amount of data stored.  This will be the first block
					// element written on the next frame
					memory[i].Slice(positions[i]).CopyTo(pendingBlocks[i]);
					pendingByteCounts[i] = channelMemory.Length - positions[i];
					// This channel is where the next frame begins writing.
					resumeChannel = i;
				}
			}
		}
		return true;
	}


	/// <summary>
	/// Opens the output on first use and writes the info file only after a successful open.
	/// </summary>
	private protected virtual bool EnsureOutputOpen()
	{
		if(OutputStream == null)
		{
			if(!OpenFile())
				return false;

			WriteInfoFile();
		}

		return true;
	}






	/// <summary>
	/// Writes every carried block starting at resumeChannel, in the same round-robin order the next
	/// frame would use. Each write covers a full block, so bytes past pendingByteCounts come from
	/// whatever the buffer holds. Write results are ignored.
	/// </summary>
	private void FlushPendingBlocks()
	{
		if(resumeChannel < 0)
			return;
		
		for (int i = 0; i < pendingBlocks.Length; i++)
		{
			var j = (resumeChannel + i) % pendingBlocks.Length;
			WriteBytes(pendingBlocks[j].Slice(0, blockSizes[j]));
			pendingByteCounts[j] = 0;
		}
		
		resumeChannel = -1;
	}

	internal override void Flush()
	{
		// Carried blocks reach the stream before the base flush runs.
		FlushPendingBlocks();
		base.Flush();
	}


	/// <summary>
	/// The text file sits beside the output, with the same directory and base name plus a suffix.
	/// </summary>
	private void WriteInfoFile()
	{
		string? fileName = Path.GetFileNameWithoutExtension(FilePath);
		string? directory = Path.GetDirectoryName(FilePath);

		// Without a directory or base name, no info file is written and output carries on.
		if(fileName == null || directory == null)return;
		// Create the file containing additional information about the signals simulated and output format.
		// NOTE: This is not referenced during the SatGen process and is only for information.
		using TextWriter textWriter = new StreamWriter(Path.Combine(directory, fileName) + StringTable.exa("", 59454));

		int chipCount = channels.Length;

		var sampleRate = ChannelPlan.MaxSampleRate;


		textWriter.WriteLine(StringTable.exa("", 59765));
		textWriter.WriteLine();
		textWriter.WriteLine(StringTable.exa("", 57741));
		textWriter.WriteLine(StringTable.exa("", 62763));

		textWriter.WriteLine(StringTable.exa("", 58858) + chipCount);
		textWriter.WriteLine(StringTable.exa("", 61597) + sampleRate);
		textWriter.WriteLine(StringTable.exa("", 62728) + channels.Max(static c => c?.Bandwidth ?? 0));

		for (int i = 0; i < chipCount; i++)
		{
			var frontend = channels[i];

			textWriter.WriteLine(
				StringTable.exa("", 63237) + frontend.Name + StringTable.exa("", 63540) + (int)frontend.QuantizationScheme);
		}

		// Integer ratio of the top sample rate to each channel's own rate.
		for (int i = 0; i < chipCount; i++)
		{
			var frontend = channels[i];
			textWriter.WriteLine(
				StringTable.exa("", 58259) + frontend.Name + StringTable.exa("", 63540) + sampleRate / frontend.SampleRate);
		}

		for (int i = 0; i < chipCount; i++)
		{
			var frontend = channels[i];

			textWriter.WriteLine();
			textWriter.WriteLine(StringTable.exa("", 61401) + frontend.Name + StringTable.exa("", 62054));

			textWriter.WriteLine(
				StringTable.exa("", 60633) + frontend.Name + StringTable.exa("", 63540) + frontend.Frequency);
			textWriter.WriteLine(
				StringTable.exa("", 63459) + frontend.Name + StringTable.exa("", 63540) + frontend.Bandwidth);
			textWriter.WriteLine(
				StringTable.exa("", 59250) + frontend.Name + StringTable.exa("", 63540) + blockSizes[i]);
		}

		textWriter.WriteLine();
		textWriter.WriteLine(StringTable.exa("", 58951));
		textWriter.WriteLine(StringTable.exa("", 58465) + InfoText);

		// One line: a prefix followed by the space-separated code name of each matching user
		// signal type.
		var signalCommand = new StringBuilder();
		signalCommand.Append(StringTable.exa("", 57443));

		foreach (var signalType in Signal.GetMatchingUserSignalTypes(simulatedSignalTypes))
		{
			signalCommand.Append(' ');
			signalCommand.Append(signalType.ToCodeName());
		}

		textWriter.WriteLine(signalCommand.ToString());
	}

	/// <summary>
	/// Rate times quantization is summed over all channels and then shifted right by 2. Example:
	/// one channel at 4,000,000 with quantization 2 gives 2,000,000 bytes per second, so 1.5 s
	/// gives 3,000,000. Decimal Math.Round sends midpoints to the even value.
	/// </summary>
	public override long GetOutputByteCount(in GnssTimeSpan timeSpan)
	{
		long bytesPerSecond = channels.Sum(static c => (long)c.SampleRate * (int)c.QuantizationScheme) >> 2;
		return (long)Round((decimal)timeSpan.SecondsDecimal * bytesPerSecond);
	}

	internal override long GetOutputByteCount(in GnssTimeSpan timeSpan, Channel channel)
	{
		// The product is taken in long, so large rates do not overflow int.
		long bytesPerSecond = (long)channel.SampleRate * (long)(int)channel.QuantizationScheme >> 2;
		return (long)Round((decimal)timeSpan.SecondsDecimal * bytesPerSecond);
	}


	internal override SampleWriterBase CreateSignal(in Memory<byte> internalMemory, Channel channel,in double amp)
	{
		return new QuantizingBitPacker(in internalMemory, channel.QuantizationScheme, in amp);
	}

	public static ChannelPlan GetChannelPlan(IEnumerable<SignalType> signalTypes, Quantization desiredQuantization)
	{
		int channelLimit = IntConstants.ewj(110);
		return CreateChannelPlan(signalTypes, desiredQuantization, in channelLimit);
	}


	/// <summary>
	/// Picks one of two limits, depending on whether the quantization equals a table value, and
	/// divides it by twice the quantization; e.g. 16 with quantization 2 gives 16 / 4 = 4.
	/// </summary>
	private static (int maxSignalLimit, int chipSetLimit) GetChipLimits(Quantization quantization)
	{
		int maxSignalLimit = (int)quantization == IntConstants.ewj(40) ? IntConstants.ewj(115) : IntConstants.ewj(3);

		int chipSetLimit = maxSignalLimit / ((int)quantization << 1);
		return (maxSignalLimit, chipSetLimit);
	}



	
	/// <summary>
	/// Collects signals in band order and then signal order. A band listed twice adds its signals
	/// twice, and an empty band list gives an empty array.
	/// </summary>
	private static Signal[][] GroupSignalsByChannel(List<List<FrequencyBand>> channelBands, Signal[] signals)
	{
		var signalArrays = new Signal[channelBands.Count][];
		for (int i = 0; i < channelBands.Count; i++)
		{
			var list = new List<Signal>();
			foreach (var b in channelBands[i])
			{
				var array = signals;
				for (int j = 0; j < array.Length; j++)
				{
					var signal = array[j];
					if (signal.FrequencyBand == b)
					{
						list.Add(signal);
					}
				}
			}

			signalArrays[i] = list.ToArray();
		}
		return signalArrays;
	}

	/// <summary>
	/// Each signal spans half its ChipCount either side of FrequencyBandCode, widened by its
	/// extreme code taps; both extremes start at zero, so taps can only widen the span. Example:
	/// centre 1000, ChipCount 10, taps [-3, 7] give 992 to 1012. Empty input returns the inverted
	/// range uint.MaxValue to 0.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static Range<uint> GetFrequencyRange(Signal[] channelSignals)
	{
		uint minimumFrequency = uint.MaxValue;
		uint maximumFrequency = 0;

		foreach (var signal in channelSignals)
		{
			uint frequency = signal.FrequencyBandCode;
			int halfBandwidth = signal.ChipCount >> 1;
			// Determine the amount of bandwidth required for the signal
			int deltaMin = 0;
			int deltaMax = 0;
			var ranges = signal.CodeTaps;
			if (ranges != null)
			{
				foreach (var delta in ranges)
				{
					if (delta < deltaMin)
						deltaMin = delta;

					if (delta > deltaMax)
						deltaMax = delta;
				}
			}

			uint minSignalFrequency = FastMath.SafeAdd(frequency, deltaMin - halfBandwidth);
			uint maxSignalFrequency = FastMath.SafeAdd(frequency, deltaMax + halfBandwidth);

			if (minSignalFrequency < minimumFrequency)
				minimumFrequency = minSignalFrequency;

			if (maxSignalFrequency > maximumFrequency)
				maximumFrequency = maxSignalFrequency;
		}

		return new Range<uint>(minimumFrequency, maximumFrequency);
	}

	/// <summary>
	/// Same as GetFrequencyRange, except that each signal's width is its CodeLength.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static Range<uint> GetCodeFrequencyRange(IEnumerable<Signal> channelSignals)
	{
		uint minimumFrequency = uint.MaxValue;
		uint maximumFrequency = 0;

		foreach (var signal in channelSignals)
		{
			uint frequency = signal.FrequencyBandCode;
			int halfBandwidth = signal.CodeLength >> 1;
			// Determine the amount of bandwidth required for the signal
			int deltaMin = 0;
			int deltaMax = 0;

			var ranges = signal.CodeTaps;
			if (ranges != null)
			{
				foreach (var delta in ranges)
				{
					if (delta < deltaMin)
						deltaMin = delta;

					if (delta > deltaMax)
						deltaMax = delta;
				}
			}

			uint minSignalFrequency = FastMath.SafeAdd(frequency, deltaMin - halfBandwidth);
			uint maxSignalFrequency = FastMath.SafeAdd(frequency, deltaMax + halfBandwidth);

			if (minSignalFrequency < minimumFrequency)
				minimumFrequency = minSignalFrequency;

			if (maxSignalFrequency > maximumFrequency)
				maximumFrequency = maxSignalFrequency;
		}

		return new Range<uint>(minimumFrequency, maximumFrequency);
	}

	/// <summary>
	/// Snaps the request to one of five table values by threshold tests, checking the larger
	/// thresholds first.
	/// </summary>
	private static Quantization LimitQuantization(Quantization desiredQuantization)
	{
		Quantization maxQ;
		if ((int)desiredQuantization >= IntConstants.ewj(8))
		{
			if ((int)desiredQuantization >= IntConstants.ewj(40))
				maxQ = (Quantization)IntConstants.ewj(40);
			else if ((int)desiredQuantization >= IntConstants.ewj(38))
				maxQ = (Quantization)IntConstants.ewj(38);
			else
				maxQ = (Quantization)IntConstants.ewj(8);
		}
		else if ((int)desiredQuantization >= 2)
			maxQ = (Quantization)IntConstants.ewj(10);
		else
			maxQ = (Quantization)IntConstants.ewj(1);
		return maxQ;
	}

	/// <summary>
	/// Walking from the end, returns the first level that is no larger than the limited request and
	/// whose expenditure is within lim; otherwise a fixed table value.
	/// </summary>
	private static Quantization SelectQuantization(Quantization maxQ, int[] cF, in int lim)
	{
		Quantization limitedQ = LimitQuantization(maxQ);
		Quantization mCsQ = (Quantization)IntConstants.ewj(1);
		foreach (var quantization in QuantizationLevels.Reverse())
		{
			if ((int)quantization > (int)limitedQ || GetChipExpenditure(quantization, cF) > lim)
				continue;

			mCsQ = quantization;
			break;
		}
		return mCsQ;
	}

	/// <summary>
	/// Each count times twice the quantization is shifted right by 3, truncating per entry;
	/// quantization 2 with counts [5, 3] gives 2 + 1 = 3.
	/// </summary>
	private static int GetChipExpenditure(Quantization quantization, int[] counts)
	{
		int chipExpenditure = 0;
		int multiplier = (int)quantization * 2;
		for (int ijk = 0; ijk < counts.Length; ijk++)
		{
			chipExpenditure += counts[ijk] * multiplier >> 3;
		}
		return chipExpenditure;
	}

	/// <summary>
	/// Doubles the value until it exceeds the uint range, tracking the factor. It then splits the
	/// result into whole millions and a remainder, rounds half the remainder, adds it times
	/// 0.000002 and divides by the factor. Example: 3,000,000,000 becomes 6,000,000,000, an exact
	/// multiple of a million, so the result is 3,000,000,000.
	/// </summary>
	private static decimal RoundFrequency(in uint s)
	{
		int denominator = 1;
		ulong numerator = s;
		while (numerator <= uint.MaxValue)
		{
			numerator <<= 1;
			denominator <<= 1;
		}

		ulong includedPart = numerator / 1000000 * 1000000;
		ulong excludedRounded = ((numerator - includedPart) * 500000 + 500000) / 1000000;
		decimal fractionalFrequencyMHz =
			(decimal)includedPart + (decimal)excludedRounded * 0.000002m;
		return fractionalFrequencyMHz / denominator;
	}
}
