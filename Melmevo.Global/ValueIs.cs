namespace Melmevo.Global
{
    /// <summary>
    /// Result of <see cref="MathsFunctions.Compare"/>: the first value against the second.
    /// </summary>
    public enum ValueIs
    {
        LessThan = -1,
        EqualTo = 0,
        GreaterThan = 1,
        Equal = EqualTo
    }
}
