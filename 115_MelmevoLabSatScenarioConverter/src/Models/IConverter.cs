namespace Melmevo.LabSatScenarioConverter.Models
{
    /// <summary>
    /// Provides methods to convert .LS3 or .LS4 files to .LS3W format.
    /// </summary>
    public interface IConverter
    {
        /// <summary>
        /// Convert the file type.
        /// </summary>
        void Convert();
    }
}
