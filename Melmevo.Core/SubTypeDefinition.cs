namespace Melmevo.Core
{
    /// <summary>
    /// A sub-type of a module kind: its number and its name.
    /// </summary>
    public class SubTypeDefinition
    {
        public SubTypeDefinition(byte value, string description)
        {
            Value = value;
            Description = description;
        }

        public byte Value { get; }

        public string Description { get; }
    }
}
