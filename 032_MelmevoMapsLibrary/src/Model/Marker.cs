using Melmevo.Geodetics;
using Melmevo.Utilities;

namespace Melmevo.MapsLibrary.Model
{
	/// <inheritdoc />
	/// <summary>
	/// The details about the Marker that has been added to the map.
	/// </summary>
	public class Marker : BasePropertyChanged
	{
		private int _markerId;
		private string _name;
		private Geodetic _location;
		private double? _userAltitude;
		private GravitationalModel? _userDatum;
		private bool _canActivate;
		private bool _isSelected;
		private bool _isDragging;

		/// <summary>
		/// The marker constructor.
		/// </summary>
		/// <param name="id">The <see cref="MarkerID"/> for the marker.</param>
		public Marker(int id)
		{
			// Runs through the MarkerID setter; an id of 0 equals the field default, so the setter
			// returns early and raises no notification.
			MarkerID = id;
			// MarkerNum is fixed at construction and, unlike MarkerID, cannot change later.
			MarkerNum = MarkersHelper.GenerateMarkerNum();
		}

		/// <summary>
		/// Gets a number assigned when the marker is added to the map.
		/// </summary>
		public long MarkerNum { get; }

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the id of the marker.
		/// </summary>
		public int MarkerID
		{
			get => _markerId;
			set
			{
				// Setting the same id again raises no notification.
				if (_markerId == value)
				{
					return;
				}

				_markerId = value;
				OnPropertyChanged(nameof(MarkerID));
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the name of the marker.
		/// </summary>
		public string Name
		{
			get => _name;
			internal set
			{
				_name = value;
				OnPropertyChanged(nameof(Name));
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the current location of the marker.
		/// </summary>
		public Geodetic Location
		{
			get => _location;
			internal set
			{
				// Equality check avoids redundant location notifications while dragging or
				// syncing.
				if (_location == value)
				{
					return;
				}

				_location = value;
				OnPropertyChanged(nameof(Location));
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Gets ot sets the user altitude of the marker.
		/// </summary>
		public double? UserAltitude
		{
			get => _userAltitude;
			set
			{
				_userAltitude = value;
				OnPropertyChanged(nameof(UserAltitude));
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the user datum of the marker.
		/// </summary>
		public GravitationalModel? UserDatum
		{
			get => _userDatum;
			set
			{
				_userDatum = value;
				OnPropertyChanged(nameof(UserDatum));
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets a flag determining if the waypoint can become a datum
		/// point to follow. 
		/// </summary>
		public bool CanActivate
		{
			get => _canActivate;
			set
			{
				_canActivate = value;
				OnPropertyChanged(nameof(CanActivate));
			}
		}
		
		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the selected state of the marker.
		/// </summary>
		public bool IsSelected
		{
			get => _isSelected;
			set
			{
				// Raises only on a real change, so selection handlers are not triggered again when
				// the state is reassigned to the same value.
				if (_isSelected == value)
				{
					return;
				}

				_isSelected = value;
				OnPropertyChanged(nameof(IsSelected));
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the dragging state of the marker.
		/// </summary>
		public bool IsDragging
		{
			get => _isDragging;
			set
			{
				_isDragging = value;
				OnPropertyChanged(nameof(IsDragging));
			}
		}
	}
}
