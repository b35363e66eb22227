namespace Melmevo.DataSource.CanFd.Interfaces
{
    /// <summary>
    /// A node (ECU) of a CAN network.
    /// </summary>
    public interface ICanNode : ICanAttributeList
    {
        string Name { get; set; }

        string Comment { get; set; }
    }
}
