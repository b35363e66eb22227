namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The system of units a value is shown in; metric has the same number as each unit
    /// enumeration's metric unit (metres for distances).
    /// </summary>
    public enum BaseUnit
    {
        Metric = 0,
    }
}
