/*
 * Holds one satellite channel's track data for a time range: per-sample delays, band-keyed signal
 * entries, a step size and a pooled buffer. The constructor stores each reference as given, and
 * only TimeRange can change later, through its internal setter.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss.SatGen;

internal sealed class SatelliteTrackData
{
    private Channel channel;
    private double[] delays;
    private Range<GnssTime, GnssTimeSpan> range;
    private int stepSize;
    private PooledBuffer<double> samples;

    public SatelliteTrackData(Channel channel, double[] delays, Dictionary<BandId, SatelliteEntry[]> segments, Range<GnssTime, GnssTimeSpan> timestamps, int stepSize, PooledBuffer<double> samples)
    {
        this.channel = channel;
        this.delays = delays;
        this.range = timestamps;
        this.stepSize = stepSize;
        this.samples = samples;

        // ReadOnlyDictionary wraps segments without copying, so later edits to that dictionary
        // show through SignalMap.
        this.SignalMap = new (segments);
    }

	public Channel Channel { [DebuggerStepThrough] get => this.channel; }
	
	/// <summary>
	/// Samples returns the delays array, and Index returns the step size.
	/// </summary>
	public double[] Samples { [DebuggerStepThrough] get => this.delays; }

	public System.Collections.ObjectModel.ReadOnlyDictionary<BandId, SatelliteEntry[]> SignalMap { [DebuggerStepThrough] get; }

	public Range<GnssTime, GnssTimeSpan> TimeRange { [DebuggerStepThrough] get => this.range; [DebuggerStepThrough] internal set => this.range = value; }

	public int Index { [DebuggerStepThrough] get => this.stepSize; }
	
	public PooledBuffer<double> Buffer { [DebuggerStepThrough] get => this.samples; }
}
