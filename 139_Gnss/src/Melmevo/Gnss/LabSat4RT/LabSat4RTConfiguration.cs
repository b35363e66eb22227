/*
 * Holds one set of LabSat4RT settings: a display title and progress settings, a reference clock,
 * overall bandwidth, sample rate and channel count, then per-channel frequency, bandwidth,
 * quantization, divider, attenuation and block size for channels A, B and C, and finally buffer
 * sizes, buffer thresholds and a data rate. Each value is written once through an init accessor in
 * an object initializer and can only be read afterwards. The compiler refuses to build an instance
 * unless every property marked required is given. Channel A values are mostly non-nullable and
 * required, while channel B and C values are nullable, so null means the value was not supplied.
 */
namespace Melmevo.Gnss.LabSat4RT
{
    /// <summary>
    /// Only carries data: every init accessor stores its value as given, and the class checks no
    /// range or relation between values, such as the order of the buffer thresholds or whether the
    /// B and C values match ChannelCount.
    /// </summary>
    public sealed class LabSat4RTConfiguration
    {

        private readonly string displayTitle;

        private readonly ulong progressSizeBytes;

        private readonly bool progressLoop;

        /// <summary>
        /// The default comes from ResourceArrays.GetIntElement(1), cast to the enum, and is kept
        /// only when the initializer leaves ReferenceClock out. An int cast to an enum is accepted
        /// even if it matches no named member.
        /// </summary>
        private readonly ReferenceClock referenceClock = (ReferenceClock)ResourceArrays.GetIntElement(1);

        private readonly int bandwidth;

        private readonly int sampleRate;

        private readonly int channelCount;

        private readonly uint frequencyA;

        /// <summary>
        /// Null here and in the other B and C fields means the setting was not supplied, which
        /// differs from an explicit zero.
        /// </summary>
        private readonly uint? frequencyB;

        private readonly uint? frequencyC;

        private readonly int bandwidthA;

        private readonly int? bandwidthB;

        private readonly int? bandwidthC;

        private readonly int quantizationA;

        private readonly int? quantizationB;

        private readonly int? quantizationC;

        /// <summary>
        /// Like referenceClock, this starts from ResourceArrays.GetIntElement(1) instead of a
        /// literal, so DividerA can be omitted and still hold that value.
        /// </summary>
        private readonly int dividerA = ResourceArrays.GetIntElement(1);

        private readonly int? dividerB;

        private readonly int? dividerC;

        /// <summary>
        /// Unlike the other channel A fields, attenuation is nullable, so channel A may carry no
        /// attenuation value at all.
        /// </summary>
        private readonly int? attenuationA;

        private readonly int? attenuationB;

        private readonly int? attenuationC;

        private readonly int blockSizeA;

        private readonly int? blockSizeB;

        private readonly int? blockSizeC;

        /// <summary>
        /// The four buffer figures that follow are separate fields. Only this one is required, and
        /// the rest stay 0 when omitted.
        /// </summary>
        private readonly int bufferSizeBlocks;

        private readonly int nominalBufferSizeBlocks;

        private readonly int highBufferThresholdBlocks;

        private readonly int lowBufferThresholdBlocks;

        private readonly int alarmBufferThresholdBlocks;

        private readonly int dataRate;

        /// <summary>
        /// Field initializers run before this empty body, and the object initializer's init setters
        /// run after it. So for new LabSat4RTConfiguration { ..., DividerA = 2 } the field first
        /// holds the ResourceArrays value and ends as 2.
        /// </summary>
        public LabSat4RTConfiguration() : base()
        {
        }

        /// <summary>
        /// Required, so the instance cannot be created without a title, though an empty string is
        /// accepted.
        /// </summary>
        public required string DisplayTitle
        {
            get
            {
                return this.displayTitle;
            }

            init
            {
                this.displayTitle = value;
            }
        }

        public required ulong ProgressSizeBytes
        {
            get
            {
                return this.progressSizeBytes;
            }

            init
            {
                this.progressSizeBytes = value;
            }
        }

        /// <summary>
        /// Optional. It stays false when the initializer omits it.
        /// </summary>
        public bool ProgressLoop
        {
            get
            {
                return this.progressLoop;
            }

            init
            {
                this.progressLoop = value;
            }
        }

        /// <summary>
        /// Not required, so omitting it keeps the value set by the field initializer rather than
        /// the enum's zero value.
        /// </summary>
        public ReferenceClock ReferenceClock
        {
            get
            {
                return this.referenceClock;
            }

            init
            {
                this.referenceClock = value;
            }
        }

        public required int Bandwidth
        {
            get
            {
                return this.bandwidth;
            }

            init
            {
                this.bandwidth = value;
            }
        }

        public required int SampleRate
        {
            get
            {
                return this.sampleRate;
            }

            init
            {
                this.sampleRate = value;
            }
        }

        public required int ChannelCount
        {
            get
            {
                return this.channelCount;
            }

            init
            {
                this.channelCount = value;
            }
        }

        /// <summary>
        /// Only the channel A frequency is required. FrequencyB and FrequencyC stay null unless
        /// given.
        /// </summary>
        public required uint FrequencyA
        {
            get
            {
                return this.frequencyA;
            }

            init
            {
                this.frequencyA = value;
            }
        }

        public uint? FrequencyB
        {
            get
            {
                return this.frequencyB;
            }

            init
            {
                this.frequencyB = value;
            }
        }

        public uint? FrequencyC
        {
            get
            {
                return this.frequencyC;
            }

            init
            {
                this.frequencyC = value;
            }
        }

        /// <summary>
        /// The same required-for-A, optional-for-B-and-C split holds for bandwidth, quantization
        /// and block size.
        /// </summary>
        public required int BandwidthA
        {
            get
            {
                return this.bandwidthA;
            }

            init
            {
                this.bandwidthA = value;
            }
        }

        public int? BandwidthB
        {
            get
            {
                return this.bandwidthB;
            }

            init
            {
                this.bandwidthB = value;
            }
        }

        public int? BandwidthC
        {
            get
            {
                return this.bandwidthC;
            }

            init
            {
                this.bandwidthC = value;
            }
        }

        public required int QuantizationA
        {
            get
            {
                return this.quantizationA;
            }

            init
            {
                this.quantizationA = value;
            }
        }

        public int? QuantizationB
        {
            get
            {
                return this.quantizationB;
            }

            init
            {
                this.quantizationB = value;
            }
        }

        public int? QuantizationC
        {
            get
            {
                return this.quantizationC;
            }

            init
            {
                this.quantizationC = value;
            }
        }

        /// <summary>
        /// This is the only channel A setting, besides AttenuationA, that is not required, because
        /// its field already has a default.
        /// </summary>
        public int DividerA
        {
            get
            {
                return this.dividerA;
            }

            init
            {
                this.dividerA = value;
            }
        }

        public int? DividerB
        {
            get
            {
                return this.dividerB;
            }

            init
            {
                this.dividerB = value;
            }
        }

        public int? DividerC
        {
            get
            {
                return this.dividerC;
            }

            init
            {
                this.dividerC = value;
            }
        }

        /// <summary>
        /// Returns null when no attenuation was given for channel A.
        /// </summary>
        public int? AttenuationA
        {
            get
            {
                return this.attenuationA;
            }

            init
            {
                this.attenuationA = value;
            }
        }

        public int? AttenuationB
        {
            get
            {
                return this.attenuationB;
            }

            init
            {
                this.attenuationB = value;
            }
        }

        public int? AttenuationC
        {
            get
            {
                return this.attenuationC;
            }

            init
            {
                this.attenuationC = value;
            }
        }

        /// <summary>
        /// Required for channel A. BlockSizeB and BlockSizeC stay null unless given.
        /// </summary>
        public required int BlockSizeA
        {
            get
            {
                return this.blockSizeA;
            }

            init
            {
                this.blockSizeA = value;
            }
        }

        public int? BlockSizeB
        {
            get
            {
                return this.blockSizeB;
            }

            init
            {
                this.blockSizeB = value;
            }
        }

        public int? BlockSizeC
        {
            get
            {
                return this.blockSizeC;
            }

            init
            {
                this.blockSizeC = value;
            }
        }

        /// <summary>
        /// The only required buffer value. The nominal size and the three thresholds read 0 when
        /// not set.
        /// </summary>
        public required int BufferSizeBlocks
        {
            get
            {
                return this.bufferSizeBlocks;
            }

            init
            {
                this.bufferSizeBlocks = value;
            }
        }

        /// <summary>
        /// Defaults to 0 and is not compared with BufferSizeBlocks here.
        /// </summary>
        public int NominalBufferSizeBlocks
        {
            get
            {
                return this.nominalBufferSizeBlocks;
            }

            init
            {
                this.nominalBufferSizeBlocks = value;
            }
        }

        /// <summary>
        /// The high, low and alarm thresholds are stored independently, so nothing here stops low
        /// from exceeding high.
        /// </summary>
        public int HighBufferThresholdBlocks
        {
            get
            {
                return this.highBufferThresholdBlocks;
            }

            init
            {
                this.highBufferThresholdBlocks = value;
            }
        }

        public int LowBufferThresholdBlocks
        {
            get
            {
                return this.lowBufferThresholdBlocks;
            }

            init
            {
                this.lowBufferThresholdBlocks = value;
            }
        }

        public int AlarmBufferThresholdBlocks
        {
            get
            {
                return this.alarmBufferThresholdBlocks;
            }

            init
            {
                this.alarmBufferThresholdBlocks = value;
            }
        }

        /// <summary>
        /// Stored as supplied and not calculated from SampleRate, ChannelCount or the quantization
        /// values. It reads 0 when omitted.
        /// </summary>
        public int DataRate
        {
            get
            {
                return this.dataRate;
            }

            init
            {
                this.dataRate = value;
            }
        }
    }
}
