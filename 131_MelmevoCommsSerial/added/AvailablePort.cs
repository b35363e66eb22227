namespace Melmevo.Comms.Serial
{
    /// <summary>
    /// A serial port the system lists, and whether it could be opened when the list was made.
    /// </summary>
    public partial class AvailablePort
    {
        public AvailablePort(string name, bool isAvailable)
        {
            Name = name;
            IsAvailable = isAvailable;
        }

        public string Name { get; }

        public bool IsAvailable { get; }

        /// <summary>The description the system gives the port's device; null when it gives none.</summary>
        public string Description { get; set; }

        public override string ToString() => Name;
    }
}
