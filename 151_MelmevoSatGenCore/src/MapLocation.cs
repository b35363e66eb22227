using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Melmevo.Geodetics;

namespace Melmevo.SatGen.Core;

/// <summary>
/// A map location, i.e. a map marker.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public sealed class MapLocation : BaseModel
{
	private int id;
	private Geodetic location;
	private bool useElevation;
	private double userAltitude;
	private GravitationalModel userDatum;
	private double delay ;
	private MapRoute? inboundRoute;

	[JsonConstructor]
	public MapLocation(int id, Geodetic location, bool useElevation, double userAltitude,
		GravitationalModel userDatum, double delay, MapRoute? inboundRoute)
	{
		// Values are stored as given, with no range checks, so deserialised markers keep negative
		// delays or altitudes.
		this.id = id;
		this.location = location;
		this.useElevation = useElevation;
		this.userAltitude = userAltitude;
		this.userDatum = userDatum;
		this.delay = delay;
		this.inboundRoute = inboundRoute;
	}

	/// <summary>
	/// Altitude and delay both default to 0, so the marker is visited at table start with no user
	/// altitude.
	/// </summary>
	public MapLocation(int id, Geodetic location, bool useElevation, GravitationalModel userDatum, MapRoute? inboundRoute) : this(id,
		location, useElevation, 0, userDatum, 0, inboundRoute)
	{
	}

	/// <summary>
	/// Marker number.
	/// </summary>
	[JsonProperty(PropertyName = "ID")]
	public int ID
	{
		get => id;
		[param: DisallowNull]
		set
		{
			// Equal values return early, so bindings only see real changes. The same guard is
			// repeated in every setter.
			if (value == id)
			{
				return;
			}

			id = value;
			OnPropertyChanged(nameof(this.ID), true);
		}
	}

	/// <summary>
	/// The longitude, latitude and elevation of the marker location.
	/// </summary>
	[JsonProperty(PropertyName = "Location")]
	public Geodetic Location
	{
		get => location;
		[param: DisallowNull]
		set
		{
			if (value == location)
			{
				return;
			}

			location = value;
			OnPropertyChanged(nameof(this.Location), true);
		}
	}

	/// <summary>
	/// If true, use the elevation stored in the user's map data. If false, use the user-defined value.
	/// </summary>
	[JsonProperty(PropertyName = "UseElevation")]
	public bool UseElevation
	{
		get => useElevation;
		[param: DisallowNull]
		set
		{
			if (value == useElevation)
			{
				return;
			}

			useElevation = value;
			OnPropertyChanged(nameof(this.UseElevation), true);
		}
	}

	/// <summary>
	/// User-defined altitude to be used instead of elevation from the user's map data.
	/// </summary>
	[JsonProperty(PropertyName = "UserAltitude")]
	public double UserAltitude
	{
		get => userAltitude;
		[param: DisallowNull]
		set
		{
			if (value == userAltitude)
			{
				return;
			}

			userAltitude = value;
			OnPropertyChanged(nameof(this.UserAltitude), true);
		}
	}

	/// <summary>
	/// To override the user's elevation when using a marker elevation, this datum is used to calculate the correct 
	/// orthometric elevation.
	/// </summary>
	[JsonProperty(PropertyName = "UserDatum")]
	public GravitationalModel UserDatum
	{
		get => userDatum;
		[param: DisallowNull]
		set
		{
			if (value == userDatum)
			{
				return;
			}

			userDatum = value;
			OnPropertyChanged(nameof(this.UserDatum), true);
		}
	}

	/// <summary>
	/// Any Delay to be added when the table is played. Positive means visitation starts after table start.
	/// </summary>
	[JsonProperty(PropertyName = "Delay")]
	public double Delay
	{
		get => delay;
		[param: DisallowNull]
		set
		{
			if (value == delay)
			{
				return;
			}

			delay = value;
			OnPropertyChanged(nameof(this.Delay), true);
		}
	}

	/// <summary>
	/// A route from the staring point to this marker.
	/// </summary>
	[JsonProperty(PropertyName = "InboundRoute")]
	public MapRoute? InboundRoute
	{
		get => inboundRoute;
		set
		{
			if (value == inboundRoute)
			{
				return;
			}

			inboundRoute = value;
			// Unlike the other setters, this notification omits the second argument.
			OnPropertyChanged(nameof(this.InboundRoute));
		}
	}
}
