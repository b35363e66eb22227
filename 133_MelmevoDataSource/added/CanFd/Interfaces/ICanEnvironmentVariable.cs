namespace Melmevo.DataSource.CanFd.Interfaces
{
    /// <summary>
    /// An environment variable of a DBC file.
    /// </summary>
    public interface ICanEnvironmentVariable : ICanAttributeList
    {
        string Name { get; set; }

        string Comment { get; set; }
    }
}
