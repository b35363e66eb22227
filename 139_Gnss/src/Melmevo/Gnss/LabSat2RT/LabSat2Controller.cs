using System;
using System.Linq;

namespace Melmevo.Gnss.LabSat2RT;

/// <summary>
/// A class used to control the <see cref="ChannelBand"/>s being transmitted, <see cref="Quantization"/> mode, <see cref="LatencyMode"/> and <see cref="ReferenceClock"/> on a LabSat 2 RT.
/// </summary>
/// <remarks>
/// Create an instance of <see cref="LabSat2Controller"/> to configure the LabSat 2RT hardware appropriately.
/// Unsupported combinations of <see cref="ChannelBand"/>s are mapped to a supported equivalent.
/// </remarks>
public abstract class LabSat2Controller
{
    private readonly DeviceSession? _sdr;
    private readonly ChannelBand[] _frequencyBands;
    private readonly ChannelBand _channelBand1;
    private readonly ChannelBand _channelBand2;
    private readonly int _quantization;
    private readonly LatencyMode _latencyMode;
    private readonly OutputLevel _latencyCode;
    private readonly TimeSpan _currentLatency;
    private readonly ReferenceClock _referenceClock;

    private protected LabSat2Controller(ChannelBand[] frequencyBands, in int quantization, LatencyMode latencyMode, ReferenceClock referenceClock, in ulong serialDeviceNumber)
    {
        _frequencyBands = frequencyBands;
        _quantization = quantization;
        _latencyMode = latencyMode;
        _sdr = DeviceSession.Open(serialDeviceNumber);

        if (_sdr == null)
        {
            return;
        }
        var connectedFwVersion = new DeviceReader(_sdr).FirmwareVersion;
        var fwVersionThreshold = ResourceArrays.GetIntElement(54);
        (_latencyCode, _currentLatency) = latencyMode switch
        {
            LatencyMode.Low => (connectedFwVersion >= fwVersionThreshold ? OutputLevel.Normal : OutputLevel.Low, TimeSpan.FromMilliseconds(ResourceArrays.GetDoubleElement(10))),
            LatencyMode.UltraLow => (OutputLevel.Low, connectedFwVersion >= fwVersionThreshold ? TimeSpan.FromMilliseconds(ResourceArrays.GetDoubleElement(0)) : TimeSpan.FromMilliseconds(ResourceArrays.GetDoubleElement(10))),
            _ => (OutputLevel.Normal, connectedFwVersion >= fwVersionThreshold ? TimeSpan.FromMilliseconds(ResourceArrays.GetDoubleElement(10)) : TimeSpan.FromSeconds(ResourceArrays.GetDoubleElement(8)))
        };

        if (quantization == 1 && frequencyBands.Length <= 1)
        {
            _currentLatency = TimeSpan.FromTicks((long)(_currentLatency.Ticks * ResourceArrays.GetDoubleElement(8)));
        }

        if (referenceClock == ReferenceClock.External && (int)new DeviceStatus(_sdr).ReferenceClockAvailable != 1)
        {
            referenceClock = ReferenceClock.Internal;
        }
        _referenceClock = referenceClock;

        SetBands(frequencyBands, out _channelBand1, out _channelBand2);


        _sdr.Start();
        UpdateChannelDetailsAndStartPlaying();
    }

    /// <summary>
    /// When <see langword="true"/>, the LabSat2RT is connected and this class is usuable. Otherwise, no LabSat2RT was found.
    /// </summary>
    public bool IsConnected => _sdr != null;

    private protected DeviceSession? Device => _sdr;

    /// <summary>
    /// The Spectrum Shape being transmitted
    /// </summary>
    public ChannelBand[] FrequencyBands => _frequencyBands;

    /// <summary>
    /// The quantization level used to generate the Spectrum Shape file.
    /// </summary>
    public int Quantization => _quantization;

    /// <summary>
    /// The latency mode the LabSat 2RT is operating in.
    /// </summary>
    public LatencyMode LatencyMode => _latencyMode;

    /// <summary>
    /// The latency between a user movement and a new spectrum shape being uploaded to a LabSat, including the latency of the interface.
    /// </summary>
    public TimeSpan Latency => LatencyDelay + DeviceSession.LatencyOffset;

    /// <summary>
    /// The <see cref="Melmevo.Gnss.LabSat2RT.ReferenceClock"/> that the LabSat 2RT is using as its internal reference clock
    /// </summary>
    public ReferenceClock ReferenceClock => _referenceClock;

    private protected OutputLevel LatencyCode => _latencyCode;

    private protected TimeSpan LatencyDelay => _currentLatency;

    private void UpdateChannelDetailsAndStartPlaying()
    {
        if (_sdr is null)
        {
            return;
        }

        _sdr.Configure(_channelBand1 != ChannelBand.None, _channelBand2 != ChannelBand.None, LatencyCode);

        _sdr.ResetState();

        ConfigWriter configWriter = new ConfigWriter(_sdr)
        {
            DataFormat = GetSDRDataFormat(_channelBand1, _channelBand2, in _quantization),
            Band1 = _channelBand1,
            Band2 = _channelBand2,
            AlwaysPlaying = false,
            OneShotMode = false,
            ReferenceClock = ReferenceClock
        };
        configWriter.UpdateChannelDetails();
    }

    private static SampleRate GetSDRDataFormat(ChannelBand channelBand1, ChannelBand channelBand2, in int quantization) => (channelBand1, channelBand2) switch
    {
        (not ChannelBand.None, not ChannelBand.None) => SampleRate.DualChannel,
        (not ChannelBand.None, _) => quantization == 2 ? SampleRate.Channel1TwoBit : SampleRate.Channel1,
        _ => quantization == 2 ? SampleRate.Channel2TwoBit : SampleRate.Channel2
    };

    private static void SetBands(ChannelBand[] channelBands, out ChannelBand channelBand1, out ChannelBand channelBand2)
    {
        channelBand1 = ChannelBand.None;
        channelBand2 = ChannelBand.None;

        if (channelBands.Contains(ChannelBand.L1))
        {
            channelBand1 = ChannelBand.L1;
        }

        if (channelBands.Contains(ChannelBand.L2))
        {
            channelBand2 = ChannelBand.L2;
            if (channelBands.Contains(ChannelBand.E6))
            {
                channelBand1 = ChannelBand.E6;
            }
        }
        else if (channelBands.Contains(ChannelBand.E6))
        {
            channelBand2 = ChannelBand.E6;
        }
    }
}
