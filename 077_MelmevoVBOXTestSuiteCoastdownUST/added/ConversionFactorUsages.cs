namespace Melmevo.VBOXTestSuite.CoastdownUSTest
{
    /// <summary>
    /// How often a value's unit conversion factor is applied (the degree the settings' unit
    /// conversions take): a speed value of the test once.
    /// </summary>
    internal enum ConversionFactorUsages
    {
        TestSpeedValue = 1
    }
}
