/*
 * Immutable north/east/down offset that serializes through its private fields and leaves all
 * geodetic maths to LocalTangentPlane. The distance and ECEF methods rebuild a LocalTangentPlane
 * from the three fields and delegate to it, while the operators build new points component by
 * component.
 */
using System.Runtime.Serialization;
using Melmevo.Geodetics;

namespace Melmevo.WPF.Controls
{
	[DataContract]
	public class Point3D 
	{
		/// <summary>
		/// DataMember sits on the readonly fields, not the properties, so the contract serializer
		/// writes and restores these values directly.
		/// </summary>
		[DataMember]
		private readonly double down;

		[DataMember]
		private readonly double east;

		[DataMember]
		private readonly double north;

		public Point3D(double north, double east, double down)
		{
			this.north = north;
			this.east = east;
			this.down = down;
		}

		public Point3D(LocalTangentPlane plane)
		{
			this.north = plane.North;
			this.east = plane.East;
			this.down = plane.Down;
		}

		public double Down { get { return down; } }

		public double East { get { return east; } }

		public double North { get { return north; } }

		public Ecef ToEcefEGM96(Geodetic reference)
		{
			return PointExtensions.ToEcefEGM96(new LocalTangentPlane(this.north, this.east, this.down), reference);
		}

		/// <summary>
		/// Both overloads copy the fields into LocalTangentPlane values and let that type compute
		/// the distance.
		/// </summary>
		public double Distance2DFrom(LocalTangentPlane other)
		{
			LocalTangentPlane ltp = new LocalTangentPlane(this.north, this.east, this.down);
			return ltp.Distance2DFrom(ref other);
		}

		public double Distance2DFrom(Point3D other)
		{
			LocalTangentPlane ltp1 = new LocalTangentPlane(this.north, this.east, this.down);
			LocalTangentPlane ltp2 = new LocalTangentPlane(other.north, other.east, other.down);
			return ltp1.Distance2DFrom(ref ltp2);
		}

		public static Point3D operator +(Point3D c1, LocalTangentPlane c2)
		{
			return new Point3D(c1.North + c2.North, c1.East + c2.East, c1.Down + c2.Down);
		}

		public static Point3D operator +(Point3D c1, Point3D c2)
		{
			return new Point3D(c1.North + c2.North, c1.East + c2.East, c1.Down + c2.Down);
		}

		/// <summary>
		/// Gives the offset from c2 to c1, e.g. (10, 4, 0) - (3, 1, 0) = (7, 3, 0).
		/// </summary>
		public static Point3D operator -(Point3D c1, Point3D c2)
		{
			return new Point3D(c1.North - c2.North, c1.East - c2.East, c1.Down - c2.Down);
		}
	}
}
