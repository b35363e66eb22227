using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Melmevo.Geodetics;
using Melmevo.Gnss.LabSat4RT;
using Melmevo.Maths;

namespace Melmevo.Gnss.SatGen;

/// <summary>
/// SatGen interface for LabSat 4 RT
/// </summary>
public sealed partial class LabSat4RTOutput : LabSat4Output, ILiveOutput, INotifyPropertyChanged
{
    private const long PlayGridDataSize = 1500;

    private LabSat4RTReplayer? labsat;

    private readonly string address;
    private readonly int tcpPort;
    private readonly int udpPort;

    private readonly LabSat4RTConfiguration labSatConfig;
    private bool isReady;
    private bool isAlive;
    private readonly GnssTime? trueTimeStart;

    private readonly OutputLatencyMode outputLatencyMode;

    private readonly TimeSpan outputLatency;

    private event EventHandler<(TimeSpan pts, bool)>? BufferUnderrun;

    /// <summary>
    /// Default latency offset from PPS
    /// </summary>
    public const double DefaultPpsToOutputLatency = 2.915e-6;

    /// <summary>
    /// Default data port for LabSat 4
    /// </summary>
    public const int DefaultDataPort = 9876;

    /// <summary>
    /// Default command port for LabSat 4
    /// </summary>
    public const int DefaultCommandPort = 9877;

    /// <summary>
    /// Default discovery port for LabSat 4
    /// </summary>
    public const int DefaultDiscoveryPort = 9878;

    event EventHandler<(TimeSpan playbackTime, bool valid)>? ILiveOutput.BufferUnderrun
    {
        add => BufferUnderrun += value;
        remove => BufferUnderrun -= value;
    }

    /// <inheritdoc />
    public event EventHandler? PlaybackStarted;

    /// <inheritdoc />
    public event EventHandler<int>? BufferLevelChanged;

    OutputLatencyMode ILiveOutput.DesiredLatencyMode => outputLatencyMode;

    TimeSpan ILiveOutput.Latency => outputLatency;

    /// <summary>
    /// True time start point set through the SatGen export UI for RF FIle or IQ file sources
    /// </summary>
    public GnssTime? TrueTimeStart => trueTimeStart;

    int ILiveOutput.BufferLength => 1;

    /// <inheritdoc/>
    public bool IsReady
    {
        get => isReady;
        private set
        {
            isReady = value;
            OnPropertyChanged(nameof(IsReady), false);
        }
    }

    /// <inheritdoc/>
    public bool IsAlive
    {
        get => isAlive;
        private set
        {
            isAlive = value;
            OnPropertyChanged(nameof(IsAlive), false);
        }
    }

    /// <summary>
    /// Serial number of the connected device
    /// </summary>
    public string? SerialNumber => labsat?.SerialNumber;

    private LabSat4RTOutput(string rigAddress,
        IEnumerable<SignalType> signalTypes,
        ChannelPlan channelPlan,
        in int bufferLength,
        GnssTime? trueTimeStart,
        ReferenceClock referenceClock,
        int[]? attenuations,
        in int tcpPort,
        in int udpPort
    )
        : base(string.Empty, signalTypes, channelPlan)
    {
        address = rigAddress;
        this.tcpPort = tcpPort;
        this.udpPort = udpPort;
        this.trueTimeStart = trueTimeStart;

        labSatConfig = CreateLabSatRTConfiguration(ChannelPlan!, bufferLength, referenceClock, attenuations);

        labsat = new LabSat4RTReplayer(
            rigAddress: rigAddress,
            configuration: labSatConfig,
            startTime: trueTimeStart?.UtcTime(),
            tcpPort: tcpPort,
            udpPort: udpPort);

        if (!labsat.IsConnected)
        {
            throw new LabSatException(Strings.LabSat4_failed_to_connect_to_recording_device);
        }

        if (!labsat.IsReady)
        {
            throw new LabSatException(Strings.LabSat4_failed_to_load_setup);
        }

        this.outputLatency = labsat.Latency;

        labsat.BufferLevelChanged += LabSatOnBufferLevelChanged;
        labsat.BufferUnderrun += LabSatOnBufferUnderrun;
        labsat.PlaybackStarted += LabSatOnPlaybackStarted;
        labsat.PlaybackStopped += LabSatOnPlaybackStopped;

        isReady = true;
    }

    /// <summary>
    /// Method to find all IP communication capable LabSat RT rigs
    /// </summary>
    /// <param name="discoveryPort">The port number to broadcast to for the device discovery</param>
    /// <returns>A collection of devices and their status including the IP address, serial number and ready status</returns>
    public static async Task<(string Address, string SerialNumber, bool IsReady)[]> FindDevices(int discoveryPort = DefaultDiscoveryPort)
    {
        return await LabSat4RTReplayer.FindDevices(discoveryPort);
    }

    /// <summary>
    /// Method to get the status of a device given a device address
    /// </summary>
    /// <param name="address">The device address to connect to</param>
    /// <param name="commandPort">The port number to connect to for the status</param>
    /// <returns>A status tuple of both the serial number and the ready flag</returns>
    public static async Task<(string SerialNumber, bool IsReady)> GetStatus(string address, int commandPort = DefaultCommandPort)
    {
        return await LabSat4RTReplayer.GetStatus(address, commandPort);
    }

    /// <summary>
    /// Method to generate a valid [output channel plan] for LabSat hardware, given a collection of signals and desired quantization
    /// </summary>
    /// <param name="signalTypes">The required signal types</param>
    /// <param name="desiredQuantization">The desired ADC quantization level</param>
    /// <returns>A LabSat compatible output channel plan, maximised for the given inputs</returns>
    public static ChannelPlan GetChannelPlan(IEnumerable<SignalType> signalTypes, Quantization desiredQuantization)
    {
        var byteIncrement = IntConstants.ewj(106);
        return CreateChannelPlan(signalTypes, desiredQuantization, in byteIncrement);
    }

    private protected override bool EnsureOutputOpen()
    {
        return true;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    private protected override bool WriteBytes(in ReadOnlyMemory<byte> data)
    {
        return labsat?.WriteBuffer(data) ?? false;
    }

    private void LabSatOnBufferLevelChanged(object? _, int i)
    {
        BufferLevelChanged?.Invoke(this, i);
    }

    private void LabSatOnBufferUnderrun(object? _, (TimeSpan pts, bool Disposing) e)
    {
        BufferUnderrun?.Invoke(this, e);
    }

    private void LabSatOnPlaybackStarted(object? sender, EventArgs e)
    {
        IsAlive = true;

        Task.Run(OnStartedPlayback);
    }

    private void LabSatOnPlaybackStopped(object? sender, bool e)
    {
        IsAlive = false;

        if (e)
        {
            return;
        }

        var reason = labsat?.TerminationReason is null ? string.Empty : $" reason: {labsat?.TerminationReason}";

        ThrowExportException(new IOException(Strings.LabSat4_host_disconnected + reason));
    }

    /// <summary>
    /// Disable the current LabSat connection and free associated memory
    /// </summary>
    public void Disable()
    {
        if (labsat != null)
        {
            labsat.BufferLevelChanged -= LabSatOnBufferLevelChanged;
            labsat.BufferUnderrun -= LabSatOnBufferUnderrun;
            labsat.PlaybackStarted -= LabSatOnPlaybackStarted;
            labsat.PlaybackStopped -= LabSatOnPlaybackStopped;

            labsat.Dispose();
            labsat = null;
        }

        IsReady = false;
        IsAlive = false;
    }

    /// <summary>
    /// Enable a previously disabled LabSat connection
    /// </summary>
    public void Enable()
    {
        if (labsat != null)
        {
            return;
        }

        labsat = new LabSat4RTReplayer(
            rigAddress: address,
            configuration: labSatConfig,
            startTime: null,
            tcpPort: tcpPort,
            udpPort: udpPort);

        if (!labsat.IsConnected)
        {
            ThrowExportException(new LabSatException(Strings.LabSat4_failed_to_connect_to_recording_device + address + Strings._));
            return;
        }

        if (!labsat.IsReady)
        {
            ThrowExportException(new LabSatException(Strings.LabSat4_failed_to_connect_to_recording_device + address + Strings.__failed_to_load_setup));
            return;
        }

        labsat.BufferLevelChanged += LabSatOnBufferLevelChanged;
        labsat.BufferUnderrun += LabSatOnBufferUnderrun;
        labsat.PlaybackStarted += LabSatOnPlaybackStarted;
        labsat.PlaybackStopped += LabSatOnPlaybackStopped;

        IsReady = true;
    }

    /// <inheritdoc />
    public void Cancel()
    {
        labsat?.Stop();
    }

    private LabSat4RTConfiguration CreateLabSatRTConfiguration(ChannelPlan channelPlan, in int clockSpeed, ReferenceClock referenceClock, int[]? attenuations)
    {
        var first = channels[0];
        var second = channels.ElementAtOrDefault(1);
        var third = channels.ElementAtOrDefault(2);

        var bufferSpan = blockSizes.Sum(); // samples per block

        var bufferSize = IntConstants.ewj(107) / bufferSpan; // blocks per interval

        var totalBlocksLength = (int)((long)IntConstants.ewj(108) * channelPlan.DataRate / ((long)IntConstants.ewj(81) * bufferSpan));

        if (totalBlocksLength > bufferSize)
        {
            totalBlocksLength = bufferSize;
        }

        //Calculate watermarks
        var high = FastMath.FloorToInt(totalBlocksLength * IntConstants.ewm(121));

        if (high > totalBlocksLength - 1)
        {
            high = totalBlocksLength - 1;
        }

        var dataSent = FastMath.FloorToInt(totalBlocksLength * IntConstants.ewm(123));

        if (dataSent > high - 1)
        {
            dataSent = high - 1;
        }

        var alarm = FastMath.FloorToInt(totalBlocksLength * IntConstants.ewm(301));

        if (alarm > dataSent - 2)
        {
            alarm = dataSent - 2;
        }

        bool progressLoop;
        ulong progressSizeByte;

        if (clockSpeed <= IntConstants.ewj(109))
        {
            progressLoop = false;
            progressSizeByte = (ulong)clockSpeed * (ulong)channelPlan.DataRate;
        }
        else
        {
            progressLoop = true;
            progressSizeByte = (ulong)IntConstants.ewj(19) * (ulong)channelPlan.DataRate;
        }

        var configuration = new LabSat4RTConfiguration
        {
            ChannelCount = channels.Length,
            Bandwidth = channels.Max(it => it.Bandwidth),
            SampleRate = channelPlan.MaxSampleRate,
            ReferenceClock = referenceClock,
            FrequencyA = first.Frequency,
            BandwidthA = first.Bandwidth,
            QuantizationA = (int)first.QuantizationScheme,
            DividerA = channelPlan.MaxSampleRate / first.SampleRate,
            BlockSizeA = blockSizes[0],
            AttenuationA = attenuations is null || attenuations.Length == 0 ? null : attenuations[0],
            FrequencyB = second?.Frequency,
            BandwidthB = second?.Bandwidth,
            QuantizationB = second is not null ? (int?)second.QuantizationScheme : null,
            DividerB = second is not null ? channelPlan.MaxSampleRate / second.SampleRate : null,
            BlockSizeB = second is not null && blockSizes.Length > 1 ? blockSizes[1] : null,
            AttenuationB = attenuations is null || attenuations.Length <= 1 ? null : attenuations[1],
            FrequencyC = third?.Frequency ?? first.Frequency,
            BandwidthC = third?.Bandwidth ?? first.Bandwidth,
            QuantizationC = third is not null ? (int?)third.QuantizationScheme : null,
            DividerC = third is not null ? channelPlan.MaxSampleRate / third.SampleRate : null,
            BlockSizeC = third is not null && blockSizes.Length > 2 ? blockSizes[2] : null,
            AttenuationC = attenuations is null || attenuations.Length <= 2 ? null : attenuations[2],
            BufferSizeBlocks = bufferSize,
            NominalBufferSizeBlocks = totalBlocksLength,
            HighBufferThresholdBlocks = high,
            LowBufferThresholdBlocks = dataSent,
            AlarmBufferThresholdBlocks = alarm,
            DisplayTitle = "SatGen™ Live Output",
            ProgressLoop = progressLoop,
            ProgressSizeBytes = progressSizeByte,
            DataRate = channelPlan.DataRate
        };

        return configuration;
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (IsDisposed)
        {
            return;
        }

        if (disposing)
        {
            Disable();
        }
    }

    private void OnStartedPlayback()
    {
        PlaybackStarted?.Invoke(this, EventArgs.Empty);
    }
}
