using System.Linq;
using Melmevo.Geodetics;

namespace Melmevo.Libraries.Adas
{
	/// <summary>
	/// Contains the information relating to a lane departure at a point in time
	/// </summary>
	public class LaneDepartureResult : ILaneDepartureResult
	{
		//side of the lane the vehicle is closest to
		private LaneSide? side = null;

		//Minimum distance from the vehicle to the selected lane
		private double distance;

		//The lateral speed the vehicle is moving towards the lane (minimum distance)
		private double lateralSpeed;

		//The time to reach zero distance from the selected lane
		private double timeToCross;

		//the angle of the lane at the lane closest point
		private double laneAngle;

		//true course of the vehicle in degrees
		private double vehicleHeading;

		//closest point on the vehicle in local tangent plane coordinates
		private LocalTangentPlane vehicleClosestPoint;

		//closest point on the lane to the vehicle in local tangent plane coordinates
		private LocalTangentPlane laneClosestPoint;

		/// <summary>
		/// Initializes a new instance of the <see cref="LaneDepartureResult"/> class
		/// </summary>
		internal LaneDepartureResult()
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LaneDepartureResult"/> class
		/// </summary>
		/// <param name="distance">The minimum distance from vehicle to lane</param>
		/// <param name="lateralSpeed">The lateral speed towards lane</param>
		/// <param name="timeToCross">The estimated time to lane</param>
		/// <param name="vehicleHeading">The heading of the vehicle at the lane closest point</param>
		/// <param name="laneAngle">The angle of the lane</param>
		/// <param name="vehicleClosestPoint">The closest point from the vehicle</param>
		/// <param name="laneClosestPoint">The closest point from the lane</param>
		/// <param name="side">The side of the lane</param>
		internal LaneDepartureResult(double distance, double lateralSpeed, double timeToCross, double vehicleHeading, double laneAngle, LocalTangentPlane vehicleClosestPoint, LocalTangentPlane laneClosestPoint, LaneSide side)
		{
			this.distance = distance;
			this.lateralSpeed = lateralSpeed;
			this.timeToCross = timeToCross;
			this.vehicleHeading = vehicleHeading;
			this.laneAngle = laneAngle;
			this.vehicleClosestPoint = vehicleClosestPoint;
			this.laneClosestPoint = laneClosestPoint;
			this.side = side;
		}

		/// <summary>
		/// Gets a value indicating the side the vehicle is of the lane (LHS, RHS)
		/// </summary>
		public LaneSide? Side
		{
			// Stays null for a result made by the parameterless constructor until a side is set.
			get { return side; }
			internal set { side = value; }
		}

		/// <summary>
		/// Gets the distance of the closest point from the vehicle to the lane
		/// </summary>
		public double Distance
		{
			get { return distance; }
			internal set { distance = value; }
		}

		/// <summary>
		/// Gets the lateral speed at which the vehicle is travelling towards the lane
		/// </summary>
		public double LateralSpeed
		{
			get { return lateralSpeed; }
			internal set { lateralSpeed = value; }
		}

		/// <summary>
		/// Gets the time to cross the distance to the lane (i.e. at the current lateralSpeed value how long will it take for the vehicle to reach the lane)
		/// </summary>
		public double TimeToCross
		{
			get { return timeToCross; }
			internal set { timeToCross = value; }
		}

		/// <summary>
		/// Gets the angle of the lane at the closest point
		/// </summary>
		public double LaneAngle
		{
			get { return laneAngle; }
			internal set { laneAngle = value; }
		}

		/// <summary>
		/// Gets the angle between the lane and the line of sight of the vehicle
		/// </summary>
		public double Angle
		{
			get
			{
				// A distance of exactly 1000 gives an angle of 0, whatever the headings.
				if (distance == 1000)
				{
					return 0;
				}

				//Get the angle between vehicle heading and lane angle
				double angle = vehicleHeading - laneAngle;
				// C# % keeps the sign of the left operand, so the result lies between -360 and
				// 360, not 0 and 360.
				angle %= 360; //angle will be between -359 and 359

				//Adjust.  Treat a the difference as both a very shallow angle to the lane and the sum of a much larger angle
				//This is to stop spurious results if a lane is at a bearing of 0 and the heading c.0.4.  Without this change
				//the angle would be 358 which is very misleading.  With this -2.5 (which is equivalent but easier to see the angle)
				if (angle > 90 && angle < 270)
				{
					angle -= 180;
				}
				else if (angle > 270)
				{
					angle -= 360;
				}

				// Mirror of the folding above for negative differences. With heading 10 and lane
				// 200, -190 becomes -10. With heading 0 and lane 350, -350 becomes 10.
				if (angle < -90 && angle > -270)
				{
					angle += 180;
				}
				else if (angle < -270)
				{
					angle += 360;
				}
				

				return angle;
			}
		}

		/// <summary>
		/// Gets the true course (direction) of the vehicle in degrees
		/// </summary>
		public double VehicleHeading
		{
			get { return vehicleHeading; }
			internal set { vehicleHeading = value; }
		}

		/// <summary>
		/// Gets the position of the vehicle point
		/// </summary>
		public LocalTangentPlane VehicleClosestPoint
		{
			get { return vehicleClosestPoint; }
			internal set { vehicleClosestPoint = value; }
		}

		/// <summary>
		/// Gets the position of the lane point
		/// </summary>
		public LocalTangentPlane LaneClosestPoint
		{
			get { return laneClosestPoint; }
			internal set { laneClosestPoint = value; }
		}
	}
}
