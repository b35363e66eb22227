using System;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// Category details for a given <see cref="TestCategory"/>
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class CategoryDetailsAttribute : Attribute
    {
        /// <summary>
        /// The large image url field
        /// </summary>
        private readonly string largeImageUrl;

        /// <summary>
        /// The small image url field
        /// </summary>
        private readonly string smallImageUrl;

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryDetailsAttribute" /> class.
        /// </summary>
        /// <param name="largeImageUrl">The category large image URL.</param>
        public CategoryDetailsAttribute(string largeImageUrl)
        {
            // With this constructor SmallImageUrl stays null, so callers must handle a missing
            // small image.
            this.largeImageUrl = largeImageUrl;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryDetailsAttribute" /> class.
        /// </summary>
        /// <param name="largeImageUrl">The category large image URL.</param>
        /// <param name="smallImageUrl">The category small image URL.</param>
        public CategoryDetailsAttribute(string largeImageUrl, string smallImageUrl)
        {
            this.largeImageUrl = largeImageUrl;
            this.smallImageUrl = smallImageUrl;
        }

        /// <summary>
        /// Gets the large image URL.
        /// </summary>
        public string LargeImageUrl
        {
            // Returned exactly as passed to the constructor; no check is made that the URL
            // resolves.
            get { return largeImageUrl; }
        }

        /// <summary>
        /// Gets the small image URL.
        /// </summary>
        public string SmallImageUrl
        {
            get { return smallImageUrl; }
        }
    }
}
