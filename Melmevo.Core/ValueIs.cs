namespace Melmevo.Core
{
    /// <summary>
    /// Result of <see cref="Maths.Compare"/>: the first value against the second. Callers name the
    /// same three results in several ways.
    /// </summary>
    public enum ValueIs
    {
        Less = -1,
        Equal = 0,
        Greater = 1,
        LessThan = Less,
        GreaterThan = Greater,
        EqualTo = Equal,
        Equals = Equal,
        EQUAL = Equal,
        Same = Equal,
        Nominal = Equal,
        // a structure id compared with the one the software needs (the GalviVan module's names):
        // it matches, the unit's is older, or it could not be read
        Relevant = Equal,
        OK = Equal,
        Valid = Equal,
        TooOld = Less,
        FirmwareIsOutOfDate = Less,
        Invalid = Less,
        Error = 2
    }
}
