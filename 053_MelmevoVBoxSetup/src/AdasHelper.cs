using Melmevo.Geodetics;
using System;
using System.Collections.Generic;
using Melmevo.VBox.Setup.DataTypes;

namespace Melmevo.VBox.Setup
{
	/// <summary>
	/// Utility functions for ADAS.
	/// </summary>
	internal static class AdasHelper
	{
		internal static double VehiclePointMaxDistance = 50;

		/// <summary>
		/// Determines whether [is point valid] [the specified point].
		/// </summary>
		/// <param name="point">The point.</param>
		/// <param name="maxDistance">The maximum distance.</param>
		/// <param name="allowZeroZero">if set to <c>true</c> [allow zero zero].</param>
		/// <returns>Whether the point is valid or not.</returns>
		internal static bool IsPointValid(ENUpoint_t point, double maxDistance, bool allowZeroZero = false)
		{
			var result = false;

			if (!point.Equals(ENUpoint_t.PointNotSet))
			{
				// Round to 5 decimal places to avoid checking for tiny floating point errors.
				var x = Math.Round((double)(float)point.xLng, 5);
				var y = Math.Round((double)(float)point.yLat, 5);
				// A point passes if it is not (0, 0), unless allowed, and both axes lie
				// strictly inside ±maxDistance; e.g. (60, 10) with limit 50 fails on X.
				result = (allowZeroZero ||
					(x != 0 || y != 0)) &&   // (undefined points are transmitted with Y = 0, X = Undefined)
					((x > -maxDistance && x < maxDistance) && (y > -maxDistance && y < maxDistance));
			}

			return result;
		}

		internal static void SetPoint(this AdasPoint adasPoint, ref ENUpoint_t eNUpoint_t)
		{
			eNUpoint_t.xLng = (float)adasPoint.X;
			eNUpoint_t.yLat = (float)adasPoint.Y;
			eNUpoint_t.zUp = (float)adasPoint.Z;
			// Adas points carry no heading, so the not-set heading is written over any previous
			// value.
			eNUpoint_t.Heading = ENUpoint_t.PointNotSet.Heading;
		}

		internal static AdasPoint GetVehiclePoint(this IList<AdasPoint> availablePoints, int index)
		{
			var adasPoint = AdasPoint.PointNotSet;
			// Vehicle points are no longer defined relative to each other. Normalise with respect to (X = 0, Y = 0)
			if (availablePoints != null && availablePoints.Count > index)
			{
				// A stored point at the index takes priority; otherwise only index 0 falls back to
				// the origin, and every other index stays not set.
				adasPoint = availablePoints[index];
			}
			else if (index == 0)
			{
				adasPoint = new AdasPoint();
			}

			return adasPoint;
		}

		internal static AdasPoint GetLineReferencePoint(this IList<AdasPoint> availablePoints, int index, int numberOfLinesDefined)
		{
			var adasPoint = AdasPoint.PointNotSet;
			if (availablePoints != null && availablePoints.Count > index)
			{
				adasPoint = availablePoints[index];
			}
			else if (index == 0 && numberOfLinesDefined > 0)
			{
				adasPoint = new AdasPoint();
			}

			return adasPoint;
		}

		internal static void SetPoint(VBoxGeodeticWithHeading geodeticWithHeading, ref ENUpoint_t eNUpoint_t)
		{
			eNUpoint_t.xLng = (float)geodeticWithHeading.LongitudeRadians.Value;
			eNUpoint_t.yLat = (float)geodeticWithHeading.LatitudeRadians.Value;
			eNUpoint_t.zUp = (float)geodeticWithHeading.AltitudeMetres.Value;
			eNUpoint_t.Heading = (float)geodeticWithHeading.HeadingReference.Value;
		}

		internal static void SetPoint(VBoxGeodetic geodetic, ref ENUpoint_t eNUpoint_t)
		{
			eNUpoint_t.xLng = (float)geodetic.LongitudeRadians.Value;
			eNUpoint_t.yLat = (float)geodetic.LatitudeRadians.Value;
			eNUpoint_t.zUp = (float)geodetic.AltitudeMetres.Value;
		}

		internal static LocalTangentPlane MovePoint(LocalTangentPlane point, Geodetic originalReference, Geodetic newReference, Ecef? originalReferenceEcef = null, Ecef? newReferenceEcef = null)
		{
			// We can use WGS84 datum as the source data (inputted by the user) always has these coordinates.
			// They do not have the instrument's on board datum data.
			// Thus it is important we use the same (WGS84) datums for all calculations.

			originalReferenceEcef = originalReferenceEcef ?? originalReference.ToEcef(null, null);
			newReferenceEcef = newReferenceEcef ?? newReference.ToEcef(null, null);

			// Pass in the Ecef off the current reference. As we know this is valid.
			var originalEcef = originalReferenceEcef.Value;
			// The point is turned into ECEF from the old reference, then expressed in NED about
			// the new one, so both references must use the same datum.
			var ecef = point.ToEcef(ref originalReference, ref originalEcef);

			// Pass in the Ecef off the new offset. As the GCS may not be valid at the new reference
			// since the ellipsoidal height of the original reference may be different to the new reference.
			var newEcef = newReferenceEcef.Value;
			return ecef.ToNed(ref newReference, ref newEcef);
		}

		/// <summary>
		/// Moves the point.
		/// 2D only version. Ignores height.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <param name="offset">The offset.</param>
		/// <returns></returns>
		internal static LocalTangentPlane MovePoint2D(LocalTangentPlane point, LocalTangentPlane offset)
		{
			// This subtracts component by component with no curvature correction, e.g. north 10
			// minus offset 4 gives 6.
			return new LocalTangentPlane(point.North - offset.North, point.East - offset.East, point.Down - offset.Down);
		}
	}
}
