namespace Melmevo.SatGen.Core
{
	using global::Melmevo.Kinematics;

	/// <summary>
	/// The transport helper.
	/// </summary>
	public static class TransportHelper
	{
		/// <summary>
		/// Gets the dynamics associated with the parameters.
		/// </summary>
		/// <param name="horizontalVelocity">The horizontal velocity in kilometers per hour.</param>
		/// <param name="longitudinalAcceleration">The longitudinal acceleration in g.</param>
		/// <param name="longitudinalDeceleration">The longitudinal deceleration in g.</param>
		/// <param name="lateralAcceleration">The lateral acceleration in g.</param>
		/// <param name="verticalAcceleration">The vertical acceleration in g.</param>
		/// <param name="longitudinalAccelerationJerk">The longitudinal acceleration jerk in g/s.</param>
		/// <param name="longitudinalDecelerationJerk">The longitudinal deceleration jerk in g/s.</param>
		/// <param name="lateralJerk">The lateral jerk in g/s.</param>
		/// <param name="verticalJerk">The vertical jerk in g/s.</param>
		/// <returns>The <see cref="global::Melmevo.Kinematics.Dynamics"/> instance.</returns>
		public static global::Melmevo.Kinematics.Dynamics GetDynamics(double horizontalVelocity, double longitudinalAcceleration, double longitudinalDeceleration, double lateralAcceleration, double verticalAcceleration, double longitudinalAccelerationJerk, double longitudinalDecelerationJerk, double lateralJerk, double verticalJerk) =>
			new global::Melmevo.Kinematics.Dynamics(
				KilometersPerHourToMetersPerSecond(horizontalVelocity),
				GForceToMetersPerSecondSquared(longitudinalAcceleration),
				GForceToMetersPerSecondSquared(longitudinalDeceleration),
				GForceToMetersPerSecondSquared(lateralAcceleration),
				GForceToMetersPerSecondSquared(verticalAcceleration),
				GForcePerSecondToMetersPerSecondCubed(longitudinalAccelerationJerk),
				GForcePerSecondToMetersPerSecondCubed(longitudinalDecelerationJerk),
				GForcePerSecondToMetersPerSecondCubed(lateralJerk),
				GForcePerSecondToMetersPerSecondCubed(verticalJerk));

		/// <summary>
		/// Gets the <see cref="global::Melmevo.Kinematics.Dynamics"/> instance associated with the passed scenario instance.
		/// </summary>
		/// <param name="scenario">The scenario instance to get the dynamics for.</param>
		/// <returns>The <see cref="global::Melmevo.Kinematics.Dynamics"/> instance.</returns>
		public static global::Melmevo.Kinematics.Dynamics GetDynamics(Scenario scenario) =>
			scenario.Dynamics switch
			{
				Dynamics.Car => global::Melmevo.Kinematics.Dynamics.Car,
				Dynamics.RaceCar => global::Melmevo.Kinematics.Dynamics.RaceCar,
				Dynamics.Train => global::Melmevo.Kinematics.Dynamics.Train,
				Dynamics.Pedestrian => global::Melmevo.Kinematics.Dynamics.Pedestrian,
				_ => scenario.CustomDynamics,
			};

		/// <summary>
		/// Gets the default <see cref="global::Melmevo.Kinematics.Dynamics"/> instance.
		/// </summary>
		/// <returns>The <see cref="global::Melmevo.Kinematics.Dynamics"/> instance.</returns>
		public static global::Melmevo.Kinematics.Dynamics GetDefaultCustomDynamics() => GetDynamics(20, 20, 20, 20, 20, 20, 20, 20, 20);

		/// <summary>
		/// Converts a value in metres per second to kilometres per hour.
		/// </summary>
		/// <param name="metersPerSecond">The value in metres per second.</param>
		/// <returns>The value in kilometres per hour.</returns>
		public static double MetersPerSecondToKilometersPerHour(in double metersPerSecond) => metersPerSecond * 3.6;

		/// <summary>
		/// Converts a value in kilometres per hour to metres per second.
		/// </summary>
		/// <param name="kilometersPerHour">The value in kilometres per hour.</param>
		/// <returns>The value in metres per second.</returns>
		public static double KilometersPerHourToMetersPerSecond(in double kilometersPerHour) => kilometersPerHour / 3.6;

		/// <summary>
		/// Converts a value in metres per second squared to g.
		/// </summary>
		/// <param name="metersPerSecondSquared">The value in metres per second squared.</param>
		/// <returns>The value in g.</returns>
		public static double MetersPerSecondSquaredToGForce(in double metersPerSecondSquared) => metersPerSecondSquared / 9.81;

		/// <summary>
		/// Converts a value in g to metres per second squared.
		/// </summary>
		/// <param name="gForce">The value in g.</param>
		/// <returns>The value in metres per second squared.</returns>
		public static double GForceToMetersPerSecondSquared(in double gForce) => gForce * 9.81;

		/// <summary>
		/// Converts a value in metres per second cubed to g per second.
		/// </summary>
		/// <param name="metersPerSecondCubed">The value in metres per second cubed.</param>
		/// <returns>The value in g per second.</returns>
		public static double MetersPerSecondCubedToGForcePerSecond(in double metersPerSecondCubed) => metersPerSecondCubed / 9.81;

		/// <summary>
		/// Converts a value in g per second to metres per second cubed.
		/// </summary>
		/// <param name="gForcePerSecond">The value in g per second.</param>
		/// <returns>The value in metres per second cubed.</returns>
		public static double GForcePerSecondToMetersPerSecondCubed(in double gForcePerSecond) => gForcePerSecond * 9.81;
	}
}
