namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class ChannelNameAndLength.
    /// </summary>
    public class ChannelNameAndLength
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the length.
        /// </summary>
        /// <value>The length.</value>
        public int Length { get; private set; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelNameAndLength" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="length">The length.</param>
        /// <param name="description">The description.</param>
        public ChannelNameAndLength(string name, int length, string description)
        {
            // This is a plain holder with no validation, so Length and the strings are kept
            // exactly as given.
            this.Name = name;
            this.Length = length;
            this.Description = description;
        }
    }
}
