namespace Melmevo.Comms.Serial
{
    /// <summary>
    /// A serial port the system lists, and whether it could be opened when the list was made.
    /// </summary>
    public class AvailablePort
    {
        public AvailablePort(string name, bool isAvailable)
        {
            Name = name;
            IsAvailable = isAvailable;
        }

        public string Name { get; }

        public bool IsAvailable { get; }

        public override string ToString() => Name;
    }
}
