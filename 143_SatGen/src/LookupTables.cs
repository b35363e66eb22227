/// <summary>
/// Provides lookup values for the SatGen library.
/// </summary>
internal static class LookupTables
{
    /// <summary>
    /// Gets the lookup values.
    /// </summary>
    public static double[] Values { get; } = [-11.5, -12, -0.5, -1, 11, 10.5, -11.5, -11, 0, -0.5];
}
