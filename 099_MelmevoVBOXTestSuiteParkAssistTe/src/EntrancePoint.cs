/*
 * Holds one named, coloured entrance point as a local tangent plane offset from an optional
 * geodetic reference, and tells bound views when its values change. Only id and colour carry
 * DataMember, so the reference, its cached ECEF form and the point are not part of the data
 * contract. Reference decides whether a cached ECEF value exists, what the latitude and longitude
 * readouts show, what Empty returns and whether a drawable point is produced.
 */
using Melmevo.DataSource;
using Melmevo.Geodetics;
using Melmevo.Libraries.Adas;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.WPF.Controls;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.ParkAssistTest
{
	[DataContract]
	public class EntrancePoint : INotifyPropertyChanged
	{
		/// <summary>
		/// Event raised when a property is changed
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		[DataMember] private string id;
		[DataMember] private Color colour;
		private Geodetic? reference;
		/// <summary>
		/// Cache of reference in ECEF form. It is cleared whenever Reference changes and rebuilt on
		/// the next read of ReferenceEcef.
		/// </summary>
		private Ecef? referenceEcef;
		private LocalTangentPlane point;
		/// <summary>
		/// This static field is shared by every instance and is passed to each DrawingBoardPoint as
		/// its label offset.
		/// </summary>
		public static System.Windows.Point LabelOffset = new System.Windows.Point(-10.0, -10.0);
		public EntrancePoint(string id, Color colour, Geodetic? reference, LocalTangentPlane point)
		{
			this.id = id;
			this.colour = colour;
			this.reference = reference;
			this.point = point;
		}

		public EntrancePoint()
		{
		}

		public string Id
		{
			get { return id; }
			set
			{
				// The static string.Equals handles nulls, so setting null over null returns here
				// without notifying.
				if (string.Equals(id, value)) return;
				id = value;
				PropertyChanged.Raise(this, nameof(Id));
				// Caption is formatted from id, so it changes with it.
				PropertyChanged.Raise(this, nameof(Caption));
			}
		}

		public Geodetic? Reference
		{
			get { return reference; }
			set
			{
				if (Equals(reference, value)) return;
				reference = value;
				// Clearing the cache makes the next ReferenceEcef read convert the new reference.
				referenceEcef = null;
				PropertyChanged.Raise(this, nameof(Reference));
				PropertyChanged.Raise(this, nameof(Empty));
			}
		}

		internal Ecef ReferenceEcef
		{
			get
			{
				// With no reference nothing is cached, and default(Ecef) is returned on every
				// read.
				if (referenceEcef == null && reference != null) referenceEcef = reference.Value.ToEcefEGM96();
				return referenceEcef ?? default(Ecef);
			}
		}

		/// <summary>
		/// Converts point to ECEF about the reference and then back to geodetic, and scales radians
		/// to degrees: π/4 gives 45. It is recomputed on each read.
		/// </summary>
		public LatitudeMinutes LatitudeValue =>
			Reference.HasValue ? (LatitudeMinutes)(point.ToEcefEGM96(Reference.Value).ToGeodeticEGM96().Latitude * 180 / Math.PI) : (LatitudeMinutes)0.0;

		public LongitudeMinutes LongitudeValue =>
			Reference.HasValue ? (LongitudeMinutes)(point.ToEcefEGM96(Reference.Value).ToGeodeticEGM96().Longitude * 180 / Math.PI) : (LongitudeMinutes)0.0;

		public LocalTangentPlane Point
		{
			get { return point; }
			set
			{
				if (point == value) return;
				point = value;
				PropertyChanged.Raise(this, nameof(Point));
			}
		}

		public string Caption => string.Format(Resources.EntrancePoint, id);

		public bool Empty => !reference.HasValue;

		public Color Colour
		{
			get { return colour; }
			set
			{
				if (colour == value) return;
				colour = value;
				PropertyChanged.Raise(this, nameof(Colour));
			}
		}

		/// <summary>
		/// Returns null while no reference is set. Otherwise each read builds a new point with a
		/// new brush.
		/// </summary>
		public DrawingBoardPoint PointToDraw => reference == null
			? null
			: new DrawingBoardPoint(id, point, reference.Value, new SolidColorBrush(colour), 2.0, false, null, LabelOffset);
	}
}
