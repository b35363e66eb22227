namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// Encapsulates a data structure for tyre manufacturer data.
    /// </summary>
    public interface ITyreManufacturer
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        string Name { get; set; }
    }
}
