/*
 * Stores a position as nullable altitude in metres and latitude and longitude in radians, raising
 * a property change on each setter so bound views refresh. A coordinate counts as set only when it
 * is non-null and differs from the matching sentinel taken from GEODETICpoint_t.PointNotSet. The
 * explicit ISignPost members expose the same values in minutes and metres. The heading subclass
 * adds a nullable heading, converts to and from Geodetic, and exposes the heading through
 * IStaticTarget.
 */
using System;
using System.Windows.Input;
using Melmevo.DataSource;
using Melmevo.Libraries.Adas;
using Melmevo.Core;
using Melmevo.Geodetics;
using Melmevo.Utilities.Win;

namespace Melmevo.VBox.Setup
{
	#region Geodetic class
	[System.Diagnostics.DebuggerDisplay("Lat: {(LatitudeRadians.HasValue? new LatitudeMinutes(LatitudeRadians.Value * Maths.RadiansToDegrees).ToString() : null)}   Long: {(LongitudeRadians.HasValue? new LongitudeMinutes(LongitudeRadians.Value * Maths.RadiansToDegrees).ToString() : null)}   Alt: {AltitudeMetres}m")]
	public abstract class VBoxGeodetic : BasePropertyChanged, IForceItemIndexUpdate, ISignPost
	{
		#region Fields
		/// <summary>
		/// Sentinels compared against in PositionSet, so a coordinate holding one of these values
		/// is treated as unset.
		/// </summary>
		public static double AltitudeNotSet = (double)GEODETICpoint_t.PointNotSet.Alt;

		public static double LatitudeNotSet = (double)GEODETICpoint_t.PointNotSet.LatRad;

		public static double LongitudeNotSet = (double)GEODETICpoint_t.PointNotSet.LngRad;

		private double? altitudeMetres;

		private double? latitudeRadians;

		private double? longitudeRadians;

		/// <summary>
		/// Generated once per instance and returned as ISignPost.Id, so it stays fixed for the
		/// object's lifetime.
		/// </summary>
		private Guid id = Guid.NewGuid();
		#endregion
		#region Constructors
		public VBoxGeodetic() : this(default(double?), default(double?), default(double?)) { }

		public VBoxGeodetic(double? altitudeMetres = null, double? latitudeRadians = null, double? longitudeRadians = null)
		{
			this.altitudeMetres = altitudeMetres;
			this.latitudeRadians = latitudeRadians;
			this.longitudeRadians = longitudeRadians;
		}
		#endregion
		#region Properties
		public double? AltitudeMetres
		{
			get
			{
				return this.altitudeMetres;
			}

			set
			{
				this.altitudeMetres = value;
				this.RaisePropertyChanged("AltitudeMetres");
			}
		}

		public double? LatitudeRadians
		{
			get
			{
				return this.latitudeRadians;
			}

			set
			{
				this.latitudeRadians = value;
				this.RaisePropertyChanged("LatitudeRadians");
			}
		}

		public double? LongitudeRadians
		{
			get
			{
				return this.longitudeRadians;
			}

			set
			{
				this.longitudeRadians = value;
				this.RaisePropertyChanged("LongitudeRadians");
			}
		}

		/// <summary>
		/// Example: latitude and longitude set but altitude equal to AltitudeNotSet gives false, as
		/// does any null coordinate.
		/// </summary>
		public bool PositionSet => this.altitudeMetres != null && this.altitudeMetres != AltitudeNotSet && this.latitudeRadians != null && this.latitudeRadians != LatitudeNotSet && this.longitudeRadians != null && this.LongitudeRadians != LongitudeNotSet;

		/// <summary>
		/// Getter-only and not assigned by the constructors, so it always reads false;
		/// ForceUpdateItemIndex raises a change notification for it so listeners re-read without
		/// the value changing.
		/// </summary>
		public bool UpdateItemIndex { get; }

		public ICommand SetPosition { get; private set; }
		#endregion
		#region Methods
		/// <summary>
		/// Unset positions print a zero placeholder; set ones convert radians to degrees, then
		/// multiply by 60 to get minutes, printing five decimals for latitude and longitude and two
		/// for altitude, followed by the metric unit string.
		/// </summary>
		public override string ToString()
		{
			if (PositionSet == false)
			{
				return "0.00000, 0.00000, 0.00" + ((DistanceUnit)BaseUnit.Metric).LocalisedString(false);
			}

			return new LatitudeMinutes(latitudeRadians.Value.ToDegrees() * 60).ToString("0.00000") + ", " + new LongitudeMinutes(longitudeRadians.Value.ToDegrees() * 60).ToString("0.00000") + "," + new DistanceMetres(altitudeMetres.Value).ToString("0.00") + ((DistanceUnit)BaseUnit.Metric).LocalisedString(false);
		}

		public void ForceUpdateItemIndex()
		{
			this.RaisePropertyChanged("UpdateItemIndex");
		}
		#endregion
		#region Shared members

		#region ISignPost interface
		Guid ISignPost.Id => id;

		/// <summary>
		/// Stored only through the interface; the heading subclass constructor assigns it.
		/// </summary>
		string ISignPost.Label { get; set; }

		/// <summary>
		/// Multiplication on a null coordinate yields null, so an unset coordinate reads as null
		/// and assigning null clears it.
		/// </summary>
		LongitudeMinutes? ISignPost.Longitude
		{
			get => (LongitudeMinutes?)(LongitudeRadians * Melmevo.Core.Maths.RadianToMinute);
			set => LongitudeRadians = (double?)(value * Melmevo.Core.Maths.MinuteToRadian);
		}

		LatitudeMinutes? ISignPost.Latitude
		{
			get => (LatitudeMinutes?)(LatitudeRadians * Melmevo.Core.Maths.RadianToMinute);
			set => LatitudeRadians = (double?)(value * Melmevo.Core.Maths.MinuteToRadian);
		}

		DistanceMetres? ISignPost.Altitude { get => (DistanceMetres?)AltitudeMetres; set => AltitudeMetres = (double?)value; }
		#endregion
		#endregion
	}

	[System.Diagnostics.DebuggerDisplay("Lat: {(LatitudeRadians.HasValue? new LatitudeMinutes(LatitudeRadians.Value * Maths.RadiansToDegrees).ToString() : null)}   Long: {(LongitudeRadians.HasValue? new LongitudeMinutes(LongitudeRadians.Value * Maths.RadiansToDegrees).ToString() : null)}   Alt: {AltitudeMetres}m   Head: {HeadingReference}°")]
	public class VBoxGeodeticWithHeading : VBoxGeodetic, IStaticTarget
	{
		#region Fields
		private double? headingReference;
		private Random rnd = new Random();
		#endregion
		#region Constructors
		public VBoxGeodeticWithHeading() : this(default(double?), default(double?), default(double?), default(double?), default(string)) { }

		/// <summary>
		/// A null, empty or whitespace label is skipped, leaving Label null.
		/// </summary>
		public VBoxGeodeticWithHeading(double? altitude = null, double? latitude = null, double? longitude = null, double? headingReference = null, string label = null) : base(altitude, latitude, longitude)
		{
			this.headingReference = headingReference;

			if (!string.IsNullOrWhiteSpace(label))
			{
				((ISignPost)this).Label = label;
			}
		}
		#endregion
		#region Properties
		public double? HeadingReference
		{
			get
			{
				return this.headingReference;
			}

			// HeadingSet is derived from this value, so a change notification is raised for it as
			// well.
			set
			{
				this.headingReference = value;
				this.RaisePropertyChanged("HeadingReference");
				this.RaisePropertyChanged("HeadingSet");
			}
		}

		/// <summary>
		/// With no position set, this returns a Geodetic built from fixed -6.5E6 values, whereas
		/// the implicit conversion below returns default(Geodetic).
		/// </summary>
		public Geodetic AsGeodetic => PositionSet == false ? new Geodetic(-6.5E6, -6.5E6, -6.5E6) : new Geodetic(LatitudeRadians.Value, LongitudeRadians.Value, AltitudeMetres.Value);

		public bool HeadingSet => HeadingReference != null;
		#endregion
		#region Methods
		public override string ToString()
		{
			return base.ToString() + (HeadingReference == null ? string.Empty : headingReference.Value.ToString("0.00") + "°");
		}

		/// <summary>
		/// NaN is ignored and the previous heading is kept.
		/// </summary>
		internal void SetHeading(double value)
		{
			if (double.IsNaN(value) == false)
			{
				this.HeadingReference = value;
			}
		}
		#endregion

		#region Shared members
		public static implicit operator Geodetic(VBoxGeodeticWithHeading g)
		{
			return g.PositionSet == false ? default(Geodetic) : new Geodetic(g.LatitudeRadians.Value, g.LongitudeRadians.Value, g.AltitudeMetres.Value);
		}

		/// <summary>
		/// The result has no heading and no label, only the three coordinates passed in altitude,
		/// latitude, longitude order.
		/// </summary>
		public static implicit operator VBoxGeodeticWithHeading(Geodetic g)
		{
			return new VBoxGeodeticWithHeading(g.Altitude, g.Latitude, g.Longitude);
		}
		#region IStaticTarget interface
		AngleDegrees? IStaticTarget.Heading
		{
			get => (AngleDegrees?)HeadingReference;
			set => HeadingReference = (double?)value;
		}
		#endregion
		#endregion
	}
	#endregion
}
