namespace Melmevo.Kinematics
{
	/// <summary>
	/// Represents the dynamic properties of an object travelling along a route.
	/// </summary>
	public sealed partial class Dynamics
	{
		private readonly double horizontalVelocity;
		private readonly double longitudinalAcceleration;
		private readonly double longitudinalDeceleration;
		private readonly double lateralAcceleration;
		private readonly double verticalAcceleration;
		private readonly double longitudinalAccelerationJerk;
		private readonly double longitudinalDecelerationJerk;
		private readonly double lateralJerk;
		private readonly double verticalJerk;
		private readonly int recommendedSampleRate;
		private readonly int[] sampleRates;

		/// <summary>
		/// Represents the standard gravity constant in metres per second squared.
		/// </summary>
		public const double StandardGravity = 9.80665;

		/// <summary>
		/// A set of <see cref="Dynamics"/> representing a typical pedestrian.
		/// </summary>
		public static readonly Dynamics Pedestrian = new(Constants.GetDouble(27), Constants.GetDouble(28), Constants.GetDouble(28), Constants.GetDouble(28), Constants.GetDouble(28), Constants.GetDouble(29), Constants.GetDouble(29), Constants.GetDouble(30), Constants.GetDouble(30));

		/// <summary>
		/// A set of <see cref="Dynamics"/> representing a typical car.
		/// </summary>
		public static readonly Dynamics Car = new(Constants.GetDouble(31), Constants.GetDouble(32), Constants.GetDouble(32), Constants.GetDouble(33), Constants.GetDouble(33), Constants.GetDouble(29), Constants.GetDouble(29), Constants.GetDouble(34), Constants.GetDouble(35));

		/// <summary>
		/// A set of <see cref="Dynamics"/> representing a typical race car.
		/// </summary>
		public static readonly Dynamics RaceCar = new(Constants.GetDouble(36), Constants.GetDouble(30), Constants.GetDouble(30), Constants.GetDouble(37), Constants.GetDouble(29), Constants.GetDouble(38), Constants.GetDouble(38), Constants.GetDouble(39), Constants.GetDouble(34));

		/// <summary>
		/// A set of <see cref="Dynamics"/> representing a typical UK high-speed train service.
		/// </summary>
		public static readonly Dynamics Train = new(Constants.GetDouble(40), Constants.GetDouble(41), Constants.GetDouble(41), Constants.GetDouble(42), Constants.GetDouble(43), Constants.GetDouble(44), Constants.GetDouble(44), Constants.GetDouble(29), Constants.GetDouble(45));

		/// <summary>
		/// The velocity used for the horizontal component of the speed profile.
		/// </summary>
		public double HorizontalVelocity => horizontalVelocity;

		/// <summary>
		/// The acceleration (change in velocity), with respect to time and the direction of travel.
		/// </summary>
		public double LongitudinalAcceleration => longitudinalAcceleration;

		/// <summary>
		/// The deceleration (negative change in velocity), with respect to time and against the direction of travel.
		/// </summary>
		public double LongitudinalDeceleration => longitudinalDeceleration;

		/// <summary>
		/// The acceleration (change in velocity), with respect to time and radially outward from the path of travel.
		/// </summary>
		public double LateralAcceleration => lateralAcceleration;

		/// <summary>
		/// The acceleration (change in velocity), with respect to time and parallel to the vertical axis of the path of travel.
		/// </summary>
		public double VerticalAcceleration => verticalAcceleration;

		/// <summary>
		/// The change in acceleration, with respect to time.
		/// </summary>
		public double LongitudinalAccelerationJerk => longitudinalAccelerationJerk;

		/// <summary>
		/// The change in deceleration, with respect to time.
		/// </summary>
		public double LongitudinalDecelerationJerk => longitudinalDecelerationJerk;

		/// <summary>
		/// The change in lateral acceleration with respect to the arc sector this acceleration occurs in, not time.
		/// </summary>
		public double LateralJerk => lateralJerk;

		/// <summary>
		/// The change in vertical acceleration, with respect to time.
		/// </summary>
		public double VerticalJerk => verticalJerk;

		/// <summary>
		/// Whilst simulating behaviour, a sample rate need to be chosen greater than the slowest dynamics, but might be different for slower ones.
		/// </summary>
		public int RecommendedSampleRate => recommendedSampleRate;

		/// <summary>
		/// True when x is at least the recommended sample rate.
		/// </summary>
		bool roundTo(int x) => x >= recommendedSampleRate;
	}
}
