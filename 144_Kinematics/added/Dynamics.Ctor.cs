namespace Melmevo.Kinematics
{
	public sealed partial class Dynamics
	{
		/// <summary>
		/// The sample rate (Hz) recommended for a trajectory driven with these dynamics; no file of the tree gives a
		/// rule for it, so every set of dynamics recommends the same rate.
		/// </summary>
		internal const int DefaultRecommendedSampleRate = 10;

		/// <summary>
		/// Initializes a new instance of the <see cref="Dynamics"/> class: the speed limit and the acceleration and
		/// jerk limits along, across and up from the direction of travel.
		/// </summary>
		public Dynamics(double horizontalVelocity, double longitudinalAcceleration, double longitudinalDeceleration, double lateralAcceleration, double verticalAcceleration,
			double longitudinalAccelerationJerk, double longitudinalDecelerationJerk, double lateralJerk, double verticalJerk)
		{
			this.horizontalVelocity = horizontalVelocity;
			this.longitudinalAcceleration = longitudinalAcceleration;
			this.longitudinalDeceleration = longitudinalDeceleration;
			this.lateralAcceleration = lateralAcceleration;
			this.verticalAcceleration = verticalAcceleration;
			this.longitudinalAccelerationJerk = longitudinalAccelerationJerk;
			this.longitudinalDecelerationJerk = longitudinalDecelerationJerk;
			this.lateralJerk = lateralJerk;
			this.verticalJerk = verticalJerk;
			this.recommendedSampleRate = DefaultRecommendedSampleRate;
		}
	}
}
