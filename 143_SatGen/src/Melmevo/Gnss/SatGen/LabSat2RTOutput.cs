using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss.LabSat2RT;

namespace Melmevo.Gnss.SatGen;

/// <summary>
/// Provides a playback interface that outputs a simulation directly to a LabSat 2 RT device.
/// </summary>
public sealed class LabSat2RTOutput : LabSat2Output, ILiveOutput
{
    #region Fields

    private LabSat2Replayer? _replayer;

    private bool _ready;

    private bool _alive;

    private readonly OutputLatencyMode _desiredLatencyMode;

    private readonly TimeSpan _latency;

    private readonly GnssTime? _trueTimeStart;

    private readonly ChannelBand[] _channelBands;

    private readonly int _maxQuantization;

    private readonly LatencyMode _latencyMode;

    private readonly ReferenceClock _referenceClock;

    private readonly ulong _usbSerialNumber;

    private readonly SingleCallGuard _disposedValue = new();

    #endregion

    #region Events

    private event EventHandler<(TimeSpan playbackTime, bool valid)>? BufferUnderrun;

    /// <inheritdoc />
    public event EventHandler? PlaybackStarted;

    /// <inheritdoc />
    public event EventHandler<int>? BufferLevelChanged;

    event EventHandler<(TimeSpan playbackTime, bool valid)> ILiveOutput.BufferUnderrun
    {
        add => BufferUnderrun += value;

        remove => BufferUnderrun -= value;
    }

    #endregion Events

    /// <summary>
    /// Initializes a new instance of the <see cref="LabSat2RTOutput"/> class.
    /// </summary>
    public LabSat2RTOutput(
        IEnumerable<SignalType> signalTypes,
        Quantization desiredQuantization,
        OutputLatencyMode desiredLatencyMode,
        GnssTime? trueTimeStart = null,
        ReferenceClock referenceClock = default,
        ulong usbSerialNumber = 0)
        : base(string.Empty, signalTypes, desiredQuantization)
    {
        _trueTimeStart = trueTimeStart;
        _referenceClock = referenceClock;
        _usbSerialNumber = usbSerialNumber;

        _channelBands = ChannelPlan.Channels.Select(c => ConvertChannelBand(c.FrequencyBands.First())).ToArray();

        LatencyMode latencyMode = ConvertLatencyMode(desiredLatencyMode);

        DateTime? dateTime = trueTimeStart?.UtcTime();

        _ = _replayer = new LabSat2Replayer(
            _channelBands,
            (int)ChannelPlan.MaxQuantization,
            latencyMode,
            dateTime,
            referenceClock,
            usbSerialNumber);

        if (!_replayer.IsConnected)
        {
            throw new LabSatException("No LabSat2RT could be connected to, or the operation was cancelled.");
        }

        _maxQuantization = _replayer.Quantization;
        _desiredLatencyMode = ConvertLatencyMode(_replayer.LatencyMode);
        _latencyMode = _replayer.LatencyMode;
        _latency = _replayer.Latency;

        _replayer.BufferUnderrun += HandleBufferUnderrun;
        _replayer.PlaybackStarted += HandlePlaybackStarted;
        _replayer.PlaybackStopped += HandlePlaybackStopped;

        _ready = true;
    }

    /// <inheritdoc />
    OutputLatencyMode ILiveOutput.DesiredLatencyMode => _desiredLatencyMode;

    /// <inheritdoc />
    TimeSpan ILiveOutput.Latency => _latency;

    /// <summary>
    /// Gets the time on the satellites at the start of the playback.
    /// </summary>
    /// <value>The true time at the start of the playback, in GPS Time. </value>
    public GnssTime? TrueTimeStart => _trueTimeStart;

    /// <inheritdoc />
    int ILiveOutput.BufferLength => 2;

    /// <summary>
    /// Gets whether the device is ready to handle new data.
    /// </summary>
    /// <value>Whether the device is ready to handle new data. <see langword="true"/> if the device is ready and available to handle data; otherwise, <see langword="false"/>. </value>
    public bool IsReady
    {
        get => _ready;

        private set
        {
            _ready = value;
            OnPropertyChanged(nameof(IsReady), false);
        }
    }

    /// <summary>
    /// Gets whether the device is currently playing back the simulation.
    /// </summary>
    /// <value>Whether the device is currently playing back the simulation. <see langword="true"/> if the device is currently playing back the simulation; otherwise, <see langword="false"/>. </value>
    public bool IsAlive
    {
        get => _alive;

        private set
        {
            _alive = value;
            OnPropertyChanged(nameof(IsAlive), false);
        }
    }

    /// <inheritdoc/>
    internal override bool HasPendingData(SatelliteSimulator simulator)
    {
        simulator.State = CompressionLevel.Channel0;
        ReadOnlyMemory<byte> channelZero = MergeSegments(simulator);

        GnssTimeSpan width = simulator.TimeRange.Width;
        int outputByteCount = (int)GetOutputByteCount(in width);

        ReadOnlyMemory<byte> data = channelZero.Slice(0, outputByteCount);

        bool write = WriteBytes(in data);

        simulator.State = CompressionLevel.Done;

        return write;
    }

    #region Native Wrapper methods

    /// <summary>
    /// Locates the USB IDs for all connected LabSat2RT devices.
    /// </summary>
    /// <returns>An array containing the USB IDs of all connected LabSat2RT devices on the computer.</returns>
    public static ulong[] GetUsbIds() => LabSat2Replayer.GetUsbIds();

    /// <summary>
    /// Gets the serial number of the LabSat 2 RT using the specified USB ID.
    /// </summary>
    /// <param name="usbId">The USB ID of the LabSat 2 RT to retrieve information from.</param>
    /// <returns>A string containing the serial number of the LabSat 2 RT.</returns>
    public static string GetSerialNumber(in ulong usbId) => LabSat2Replayer.GetSerialNumber(in usbId);

    /// <summary>
    /// Writes a set of bytes to the buffer.
    /// </summary>
    /// <param name="buffer">A buffer of <see cref="byte"/> to write to the device.</param>
    /// <returns><see langword="true"/> if the buffer was passed to the device;
    /// <see langword="false"/> if the device is disabled.</returns>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private protected override bool WriteBytes(in ReadOnlyMemory<byte> buffer)
    {
        if (_replayer is null)
        {
            return false;
        }

        _replayer.WriteBuffer(in buffer);

        return true;
    }

    #endregion

    #region Converters

    private static OutputLatencyMode ConvertLatencyMode(LatencyMode mode) => mode switch
    {
        LatencyMode.Latency0s => OutputLatencyMode.Latency0s,
        LatencyMode.Latency0_3s => OutputLatencyMode.Latency0_3s,
        _ => default,
    };

    private static LatencyMode ConvertLatencyMode(OutputLatencyMode mode) => mode switch
    {
        OutputLatencyMode.Latency0s => LatencyMode.Latency0s,
        OutputLatencyMode.Latency0_3s => LatencyMode.Latency0_3s,
        _ => default,
    };

    #endregion

    #region Event Handling

    private void HandleBufferUnderrun(object? sender, (TimeSpan PlaybackTime, bool Valid) e) => BufferUnderrun?.Invoke(this, e);

    internal void OnBufferLevelChanged(int e) => BufferLevelChanged?.Invoke(this, e);

    private void HandlePlaybackStarted(object? sender, EventArgs e)
    {
        IsAlive = true;

        _ = Task.Run(HandlePlaybackStarted);
    }

    private void HandlePlaybackStopped(object? sender, bool e)
    {
        IsAlive = false;
        if (!e)
        {
            ReportException(new IOException("Playback was stopped"));
        }
    }

    private void HandlePlaybackStarted() => PlaybackStarted?.Invoke(this, EventArgs.Empty);

    #endregion

    #region ILiveOutput Implementation

    /// <summary>
    /// Disables the playback.
    /// </summary>
    public void Disable()
    {
        if (_replayer is not null)
        {
            _replayer.BufferUnderrun -= HandleBufferUnderrun;
            _replayer.PlaybackStarted -= HandlePlaybackStarted;
            _replayer.PlaybackStopped -= HandlePlaybackStopped;

            var frequencyBands = _replayer.FrequencyBands;
            var quantization = _replayer.Quantization;
            var mode = _replayer.LatencyMode;
            var reference = _replayer.ReferenceClock;

            _replayer.Dispose();
            _replayer = null;
        }

        IsReady = false;
        IsAlive = false;
    }

    /// <summary>
    /// Enables the output.
    /// </summary>
    /// <remarks>
    /// <para>Reconnects to the device with the settings used at construction.</para>
    /// </remarks>
    public void Enable()
    {
        if (_replayer is not null)
        {
            return;
        }

        _replayer = new LabSat2Replayer(_channelBands, _maxQuantization, _latencyMode, null, _referenceClock, _usbSerialNumber);
        if (!_replayer.IsConnected)
        {
            ReportException(new LabSatException("No LabSat2RT could be connected to, or the operation was cancelled."));
            return;
        }

        _replayer.BufferUnderrun += HandleBufferUnderrun;
        _replayer.PlaybackStarted += HandlePlaybackStarted;
        _replayer.PlaybackStopped += HandlePlaybackStopped;
        IsReady = true;
    }

    /// <summary>
    /// Cancels the playback by stopping the device.
    /// </summary>
    public void Cancel() => _replayer?.Stop();

    #endregion ILiveOutput Implementation

    #region IDisposable Implementation

    /// <inheritdoc />
#pragma warning disable CA1033 // Interface methods should be callable by child types
    public bool IsDisposed => _disposedValue.AlreadyCalled;

    /// <inheritdoc />
#pragma warning restore CA1033 // Interface methods should be callable by child types
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (!_disposedValue.CheckAlreadyCalled() && disposing)
        {
            Disable();
        }
    }

    #endregion IDisposable Implementation
}
