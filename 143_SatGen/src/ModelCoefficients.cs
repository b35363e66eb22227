/// <summary>
/// Provides model coefficients.
/// </summary>
internal static class ModelCoefficients
{
    private const double ValueA = 140.75;
    private const double ValueB = 0.29296875;
    private const double ValueC = 0.02313232421875;

    /// <summary>
    /// Gets the first coefficient.
    /// </summary>
    public static double CoefficientA => IntConstants.ewm(58);

    /// <summary>
    /// Gets the second coefficient.
    /// </summary>
    public static double CoefficientB => IntConstants.ewm(59);

    /// <summary>
    /// Gets the third coefficient.
    /// </summary>
    public static double CoefficientC => IntConstants.ewm(60);
}
