namespace Melmevo.SatGen.Core;

/// <summary>
/// Encapsulates a satellite timeline change event.
/// </summary>
public class SatGenScriptTimelineEvent
{
	//--------------------------------------------------
	// Data Member(s).
	//--------------------------------------------------
	private double? elapsedTime;
	private readonly int? waypointID;
	private readonly uint? sampleIndex;
	private readonly SatelliteTimelineChange satelliteTimelineChange;
	
	//--------------------------------------------------
	// Constructor(s).
	//--------------------------------------------------
	internal SatGenScriptTimelineEvent(double elapsedTime, SatelliteTimelineChange satelliteTimelineChange)
	{
		// Goes through the setter because ElapsedTime alone may be filled in later inside the
		// assembly, for example once a waypoint or sample trigger resolves to a time.
		this.ElapsedTime = elapsedTime;
		this.satelliteTimelineChange = satelliteTimelineChange;
	}
	
	internal SatGenScriptTimelineEvent(int waypointID, SatelliteTimelineChange satelliteTimelineChange)
	{
		this.waypointID = waypointID;
		this.satelliteTimelineChange = satelliteTimelineChange;
	}
	
	internal SatGenScriptTimelineEvent(uint sampleIndex, SatelliteTimelineChange satelliteTimelineChange)
	{
		this.sampleIndex = sampleIndex;
		this.satelliteTimelineChange = satelliteTimelineChange;
	}
	
	//--------------------------------------------------
	// Getters / Setters.
	//--------------------------------------------------
	/// <summary>
	/// Gets the number of seconds, since the simulation start, at which the event triggered.
	/// </summary>
	public double? ElapsedTime
	{
		get => this.elapsedTime;
		internal set => this.elapsedTime = value;
	}
	
	/// <summary>
	/// Gets the waypoint ID at which the event triggered.
	/// </summary>
	public int? WaypointID => this.waypointID;
	
	/// <summary>
	/// Internal only; public callers see events by time or waypoint, never by sample index.
	/// </summary>
	internal uint? SampleIndex => this.sampleIndex;
	
	/// <summary>
	/// Gets the satellite timeline change applied by the event.
	/// </summary>
	public SatelliteTimelineChange SatelliteTimelineChange => this.satelliteTimelineChange;
}
