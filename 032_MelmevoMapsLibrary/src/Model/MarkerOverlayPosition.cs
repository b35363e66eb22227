using Melmevo.Geodetics;

namespace Melmevo.MapsLibrary.Model
{
	/// <summary>
	/// The position and heading of the marker overlay.
	/// </summary>
	public class MarkerOverlayPosition
	{
		/// <summary>
		/// The position of the marker overlay.
		/// </summary>
		public readonly Geodetic Location;

		/// <summary>
		/// The heading of the marker overlay.
		/// </summary>
		public readonly double Heading;

		/// <summary>
		/// Constructor used to contain marker overlay details.
		/// </summary>
		/// <param name="location">The position of the marker overlay.</param>
		/// <param name="heading">The heading of the marker overlay.</param>
		public MarkerOverlayPosition(Geodetic location, double heading = 0)
		{
			// Heading defaults to 0 when omitted.
			Location = location;
			Heading = heading;
		}
	}
}
