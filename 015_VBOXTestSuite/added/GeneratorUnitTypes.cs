namespace VBOXTestSuite
{
    /// <summary>
    /// The unit type codes that a session's data reports for the units whose live data the program
    /// filters: the VBOX Touch reports 103 (as the session manager's record start check reads it).
    /// </summary>
    public enum GeneratorUnitTypes : byte
    {
        VboxTouch = 103,
    }
}
