/// <summary>
/// Holds step and length constants and ClampScale, which returns velocity times one factor if that
/// exceeds a threshold, else velocity times a second factor if below it, else the threshold.
/// </summary>
internal static class CurveTuning
{
	public const double CoarseStep = 0.01;
	public const double FineStep = 0.001;
	public const double MediumStep = 0.05;
	private const double FallbackLength = 0.5;
	private const double Velocity = 0.01;
	private const double MinLaneWidth = 0.1;

	public static double ClampScale(in double velocity)
	{
		double a = Constants.GetDouble(6) * velocity;

		if (a > Constants.GetDouble(1))
			return a;

		double b = Constants.GetDouble(25) * velocity;

		if (b < Constants.GetDouble(1))
			return b;

		return Constants.GetDouble(1);
	}
}
