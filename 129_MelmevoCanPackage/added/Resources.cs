namespace Melmevo.CanPackage
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The assembly's string resources (Resources.resx beside this file).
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
                    resourceMan = new ResourceManager("Melmevo.CanPackage.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }
    }
}
