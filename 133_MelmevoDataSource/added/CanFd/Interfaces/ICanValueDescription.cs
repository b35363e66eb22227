namespace Melmevo.DataSource.CanFd.Interfaces
{
    /// <summary>
    /// The text that stands for one value of a signal.
    /// </summary>
    public interface ICanValueDescription
    {
        double Value { get; set; }

        string Description { get; set; }

        /// <summary>Gives the entry as written in a DBC file: value then quoted text.</summary>
        string ToDbcString();
    }
}
