using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Utilities;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// This class represents the LabSat file format.
    /// </summary>
    public partial class LabSat2Output : FileOutput
    {
        private static readonly byte[] HEADER;

        private const int BYTES_PER_SAMPLE_SET = 16;

        private const int SAMPLES_PER_SECOND = 16368000;

        private static readonly string FORMAT_VERSION;

        /// <param name="filePath">
        /// The path of the file containing the signal store.
        /// </param>
        /// <param name="signalTypes">
        /// The types of signals to include in the file.
        /// </param>
        /// <param name="desiredQuantization">
        /// The desired quantization of the data samples.
        /// </param>
        public LabSat2Output(string filePath, IEnumerable<SignalType> signalTypes, Quantization desiredQuantization) : this(filePath, GetChannelPlan(signalTypes, desiredQuantization)) { }

        private protected LabSat2Output(string filePath, ChannelPlan channelPlan) : base(filePath, channelPlan) { }

		private protected virtual byte QuantizationOffset
		{
			[DebuggerStepThrough]
			get => (byte) ((int) ChannelPlan.MaxQuantization - 1);
		}

		private protected virtual byte[] Payload
		{
			[DebuggerStepThrough]
			get => HEADER;
		}

		private protected virtual byte SubframeLength
		{
			[DebuggerStepThrough]
			get => 2;
		}

		private protected virtual byte BytesPerSample
		{
			[DebuggerStepThrough]
			get => 0;
		}

		internal override bool HasPendingData(SatelliteSimulator simulator)
		{
			simulator.State = (CompressionLevel) IntConstants.GetInt(8);

			ReadOnlyMemory<byte> maybeMemory;
			if(OutputStream==null)
			{
				if(!OpenFile()){ simulator.State=(CompressionLevel) IntConstants.GetInt(19); return false;}
				maybeMemory=Payload;
				if(!WriteBytes(in maybeMemory)){ simulator.State=(CompressionLevel) IntConstants.GetInt(19); return false;}
			}

			maybeMemory=MergeSegments(simulator);
			GnssTimeSpan width=simulator.TimeRange.Width;
			int byteCount=(int)GetOutputByteCount(in width);
			ReadOnlyMemory<byte> slice=maybeMemory.Slice(0,byteCount);
			bool result=WriteBytes(in slice);
			simulator.State = (CompressionLevel) IntConstants.GetInt(19);

			return result;
		}

		internal override SampleWriterBase CreateSignal(in Memory<byte> buffer, Channel channel, in double offset)
		{
			return new SignalPacker(in buffer, channel, ChannelPlan, in offset);
		}

        /// <summary>
        /// Gets an initialized <see cref="ChannelPlan"/> object that matches the properties of the current file.
        /// </summary>
        /// <param name="signalTypes">
        /// The types of signals to include in the <see cref="ChannelPlan"/>.
        /// </param>
        /// <param name="desiredQuantization">
        /// We use this to find the maximum allowable quantization for the channel plan,
        /// </param>
        /// <returns>
        /// An initialized <see cref="ChannelPlan"/>.
        /// </returns>
        public static ChannelPlan GetChannelPlan(IEnumerable<SignalType> signalTypes, Quantization desiredQuantization)
        {
            var signalTypesGrouped = Signal.ResolveSignalsFromEnumerable(signalTypes);
            FrequencyBand[] frequencyBands = signalTypesGrouped.Select(signal => signal.FrequencyBand).Distinct().ToArray();

            int frequencyBandCount = frequencyBands.Length;
            var maxQuantization = ClampQuantization(desiredQuantization, in frequencyBandCount);
            var bands = GetOrderedBands(frequencyBands);
            var dualFrequencyBands = bands.Count(f => f.HasValue);

            if(dualFrequencyBands==0)
                dualFrequencyBands = 1;
            int numChannelsWeighted = dualFrequencyBands * (int)maxQuantization << 1;
            int channelWidth = IntConstants.GetInt(44) / numChannelsWeighted;
            int channelIndex = 0;

            var preDefinedChannels = bands.Select(frequencyBand =>
            {
                if (!frequencyBand.HasValue)
                {
                    channelIndex++;
                    return null;
                }

                Signal[] signalsWithSameMhz = signalTypesGrouped.Where(s => s.FrequencyBand == frequencyBand.Value).ToArray();

                var signalFrequency = (uint) frequencyBand.Value;
                var centreFrequency = ToDecimalFrequency(frequencyBand.Value);
                int index = channelIndex++;

                return new Channel(in index, signalsWithSameMhz, new BandWrapper<FrequencyBand>(frequencyBand.Value), in signalFrequency, in centreFrequency, IntConstants.GetInt(77), IntConstants.GetInt(77), maxQuantization, IntConstants.GetInt(44), in channelWidth);
            }).ToArray(bands.Length);

            if (!preDefinedChannels.Any(channel => channel != null))
            {
                var fallbackBand = (FrequencyBand) (uint) IntConstants.GetInt(35);
                var idealChannel = new FrequencyBand[1] {fallbackBand};
                var signalFrequency = (uint) IntConstants.GetInt(35);
                var centreFrequency = ToDecimalFrequency(fallbackBand);
                int index = 0;
                var channel = new Channel(in index, Array.Empty<Signal>(),
                    idealChannel, in signalFrequency, in centreFrequency, IntConstants.GetInt(77), IntConstants.GetInt(77),
                    maxQuantization, IntConstants.GetInt(44), in channelWidth);
                preDefinedChannels = new Channel[1] {channel};
            }

	    	int integerSampleRateInHz = IntConstants.GetInt(77) / channelWidth * 2;

			return new ChannelPlan(preDefinedChannels, in integerSampleRateInHz);
        }

        private protected static decimal ToDecimalFrequency(FrequencyBand frequencyBand)
        {
			if((int)frequencyBand==IntConstants.GetInt(64))
				return new decimal(IntConstants.GetInt(83), IntConstants.GetInt(84), IntConstants.GetInt(85), false, (byte) IntConstants.GetInt(41));
			else
	            return (decimal) (uint) frequencyBand;
        }

        private protected static Quantization ClampQuantization(Quantization a, in int d)
        {
	        if(d>1)
				return Quantization.OneBit;
	        if(a>=Quantization.TwoBits)
		         return Quantization.TwoBits;
			return Quantization.OneBit;
        }

		private static FrequencyBand?[] GetOrderedBands(FrequencyBand[] a)
		{
			var numFrequencies=a.Length;
			var r=new List<FrequencyBand?>();

			if (numFrequencies == 1)
			{
				var n=a[0];
				if ((int) n == IntConstants.GetInt(64))
				{
					r.Add(null);
				}

				r.Add(n);
			}
			else if (numFrequencies == 2)
			{
				if (a.Contains((FrequencyBand) (uint) IntConstants.GetInt(35)))
				{
					r.Add((FrequencyBand) (uint) IntConstants.GetInt(35));
				}

				if (a.Contains((FrequencyBand) (uint) IntConstants.GetInt(66)))
				{
					r.Add((FrequencyBand) (uint) IntConstants.GetInt(66));
				}

				if (a.Contains((FrequencyBand) (uint) IntConstants.GetInt(64)))
				{
					r.Add((FrequencyBand) (uint) IntConstants.GetInt(64));
				}
			}else
			{
				IRLLogger logger = RLLogger.GetLogger();
                logger.LogMessage($"bias) numbottommost {numFrequencies} i.e. +. doesn't make sense");
			}
			return r.ToArray();
		}

        private byte GetChannelFlags()
        {
            int channelCount = ChannelPlan.Channels.Count;
            if (ChannelPlan.MaxQuantization == Quantization.OneBit)
            {
                if (channelCount > 0 && ChannelPlan.Channels[0] != null)
                {
                    if (channelCount > 1 && ChannelPlan.Channels[1] != null)
                    {
                        return 0;
                    }

                    return 1;
                }

                return 2;
            }

            if (channelCount > 0 && ChannelPlan.Channels[0] != null)
            {
                return (byte) IntConstants.GetInt(15);
            }

            return (byte) IntConstants.GetInt(8);
        }

	    private protected static byte GetBandCode(FrequencyBand freq)
	    {
		    int value = (int) freq;
		    if (value == IntConstants.GetInt(66))
			    return 2;
		    if (value == IntConstants.GetInt(35))
			    return 0;
		    if (value == IntConstants.GetInt(64))
			    return 1;
		    throw new ArgumentException($"{freq} is not a valid input.");
	    }
    }
}
