namespace Melmevo.Permissions.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The assembly's string resources (its table is not in the tree, so lookups find no entries).
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Melmevo.Permissions.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        /// <summary>The RSA public key (XML) that checks signed permission files.</summary>
        internal static string publicKey => ResourceManager.GetString("publicKey", Culture);
    }
}
