using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;

namespace Melmevo.SatGen.Core;

/// <summary>
/// A route between 2 positions on a map.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public sealed class MapRoute : BaseModel
{
	private int? fromMarkerID;
	private int? toMarkerID;
	private IEnumerable<Geodetic>? positions;
	private RoutingMode routingMode;
	private double? distance;
	private double targetSpeed;
	private double? apexDistanceLimit;
	private TimeSpan? travelTime;
	private double prevTargetSpeed;

	[JsonConstructor]
	public MapRoute(int? fromMarkerID, int? toMarkerID, IEnumerable<Geodetic>? positions,
		RoutingMode routingMode, double? distance, double targetSpeed, double? apexDistanceLimit, TimeSpan? travelTime)
	{
		this.fromMarkerID = fromMarkerID;
		this.toMarkerID = toMarkerID;
		this.positions = positions;
		this.routingMode = routingMode;
		this.distance = distance;
		// A non-positive speed is replaced by the default, so a loaded route never starts with
		// zero or negative speed.
		this.targetSpeed = targetSpeed > 0 ? targetSpeed : Constants.DefaultTargetSpeed;
		// A negative apex limit is clamped to 0. Null stays null, meaning no limit was given.
		this.apexDistanceLimit = apexDistanceLimit != null ? Math.Max(0, apexDistanceLimit.Value) : null;
		this.travelTime = travelTime;
		// Takes the raw argument rather than the clamped field, so a non-positive input is what
		// Update later falls back to.
		this.prevTargetSpeed = targetSpeed;
	}

	public MapRoute(RoutingMode routingMode, double targetSpeed, double? apexDistanceLimit)
	{
		this.routingMode = routingMode;
		this.targetSpeed = targetSpeed;
		this.apexDistanceLimit = apexDistanceLimit;
		// Starts with an empty list rather than null, so HasRoute is false and Positions can be
		// enumerated without a null check.
		this.positions = Array.Empty<Geodetic>();
		this.distance = null;
		this.travelTime = null;
		this.prevTargetSpeed = this.targetSpeed;
	}

	/// <summary>
	/// If this route is attached to 2 markers, the ID of the marker this route is starting from.
	/// </summary>
	[JsonProperty(PropertyName = "FromMarkerID")]
	public int? FromMarkerID
	{
		get => fromMarkerID;
		[param: DisallowNull]
		private set
		{
			if (value == fromMarkerID)
			{
				return;
			}

			fromMarkerID = value;
			OnPropertyChanged(nameof(this.FromMarkerID), true);
		}
	}

	/// <summary>
	/// If this route is attached to 2 markers, the ID of the marker this route is ending at.
	/// </summary>
	[JsonProperty(PropertyName = "ToMarkerID")]
	public int? ToMarkerID
	{
		get => toMarkerID;
		[param: DisallowNull]
		private set
		{
			if (value == toMarkerID)
			{
				return;
			}

			toMarkerID = value;
			OnPropertyChanged(nameof(this.ToMarkerID), true);
		}
	}

	/// <summary>
	/// Whether the origin and destination of this route have been set or not.
	/// </summary>
	public bool HasRoute => Positions?.Count() > 1;

	/// <summary>
	/// Whether this route should auto generate routes that follow roads or not.
	/// </summary>
	public bool AutoGenerateRoute => RoutingMode == RoutingMode.Road ? true : false;
	
	/// <summary>
	/// The list of positions that define the route.
	/// </summary>
	[JsonProperty(PropertyName = "Positions")]
	public IEnumerable<Geodetic>? Positions
	{
		get => positions;
		[param: DisallowNull]
		set
		{
			if (value == positions)
			{
				return;
			}

			positions = value;
			OnPropertyChanged(nameof(this.Positions), true);
		}
	}

	/// <summary>
	/// The routing mode for this route, i.e. how the speed of the route are controlled, e.g. by a specified time, 
	/// speed or update rate.
	/// </summary>
	[JsonProperty(PropertyName = "RoutingMode")]
	public RoutingMode RoutingMode
	{
		get => routingMode;
		set
		{
			if (value == routingMode)
			{
				return;
			}

			routingMode = value;
			OnPropertyChanged(nameof(this.RoutingMode), true);
		}
	}

	/// <summary>
	/// The straight-line distance between the first and last position of the route.
	/// </summary>
	[JsonProperty(PropertyName = "Distance")]
	public double? Distance
	{
		get => distance;
		set
		{
			if (value == distance)
			{
				return;
			}

			distance = value;
			OnPropertyChanged(nameof(this.Distance), true);
		}
	}

	/// <summary>
	/// The target speed of the vehicle along this route.
	/// </summary>
	[JsonProperty(PropertyName = "TargetSpeed")]
	public double TargetSpeed
	{
		get => targetSpeed;
		set
		{
			if (value == targetSpeed)
			{
				return;
			}

			targetSpeed = value;
			// Keeps the user-chosen speed apart from any speed derived in TravelTime mode, so the
			// other routing modes restore it in Update.
			prevTargetSpeed = value;
			OnPropertyChanged(nameof(this.TargetSpeed), true);
		}
	}

	/// <summary>
	/// The apex point of the route will never be considered visited until the vehicle has reached a distance 
	/// this distance from where the apex will be created, i.e. the closest point laterally along the route to the marker.
	/// </summary>
	[JsonProperty(PropertyName = "ApexDistanceLimit")]
	public double? ApexDistanceLimit
	{
		get => apexDistanceLimit;
		set
		{
			if (value == apexDistanceLimit)
			{
				return;
			}

			apexDistanceLimit = value;
			OnPropertyChanged(nameof(this.ApexDistanceLimit), true);
		}
	}
	
	/// <summary>
	/// The length of time it will take for the vehicle to travel along the route. The target speed of the vehicle will be
	/// updated to meet the length of time along the entire route.
	/// </summary>
	[JsonProperty(PropertyName = "TravelTime")]
	public TimeSpan? TravelTime => travelTime;

	/// <summary>
	/// Keeps the current routing mode but clears both marker IDs, the positions, distance and
	/// travel time. With a null distance, Update leaves the speed untouched.
	/// </summary>
	public void Reset() => Update(null, null, routingMode, Array.Empty<Geodetic>(), null, null);

	/// <summary>
	/// Updates the route
	/// </summary>
	/// <param name="fromMarkerID">If this route is attached to 2 markers, the ID of the marker this route is starting from.</param>
	/// <param name="toMarkerID">If this route is attached to 2 markers, the ID of the marker this route is ending at.</param>
	/// <param name="routingMode">Whether the route is updated by speed or velocity</param>
	/// <param name="positions">The list of positions that define the route.</param>
	/// <param name="distance">The straight-line distance between the first and last position of the route.</param>
	/// <param name="travelTime">The length of time it will take for the vehicle to travel along the target.</param>
	public void Update(int? fromMarkerID, int? toMarkerID, RoutingMode routingMode, IEnumerable<Geodetic>? positions,
		double? distance, TimeSpan? travelTime)
	{
		// Fields are written directly, so Update raises no property change notifications for any
		// of these values.
		this.fromMarkerID = fromMarkerID;
		this.toMarkerID = toMarkerID;
		this.routingMode = routingMode;
		this.positions = positions;
		this.distance = distance;
		this.travelTime = travelTime;

		if (prevTargetSpeed <= 0)
		{
			prevTargetSpeed = Constants.DefaultTargetSpeed;
		}

		// In TravelTime mode the speed is derived as distance per hour and rounded to 2 decimals.
		// For example, distance 10 over 30 minutes (0.5 h) gives 20.
		if (routingMode == RoutingMode.TravelTime && distance != null && travelTime != null && travelTime > TimeSpan.Zero)
		{
			targetSpeed = Math.Round(distance.Value / ((travelTime.Value.TotalSeconds / 60) / 60), 2);
		}
		else if (distance > 0)
		{
			targetSpeed = prevTargetSpeed;
			this.travelTime = TimeSpan.FromHours(distance.Value / targetSpeed);
		}
	}
}
