namespace Melmevo.LabSatScenarioConverter.ViewModels
{
    /// <summary>
    /// Represents possible source file types.
    /// </summary>
    public enum ScenarioType
    {
        /// <summary>
        /// Values are compared by name; the numeric order is not relied on in this code.
        /// </summary>
        LabSat,
        LabSat2,
        LabSat3,
        LabSat3W,
        LabSat4,
    }
}
