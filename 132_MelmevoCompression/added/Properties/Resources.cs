using System.Globalization;
using System.Resources;

namespace Melmevo.Compression.Properties
{
    /// <summary>
    /// Strongly-typed access to the strings of Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("Melmevo.Compression.Properties.Resources", typeof(Resources).Assembly);

        internal static CultureInfo Culture { get; set; }

        internal static string Compressing => ResourceManager.GetString("Compressing", Culture);
        internal static string Decompressing => ResourceManager.GetString("Decompressing", Culture);
        internal static string FileAlreadyExistsOverwrite => ResourceManager.GetString("FileAlreadyExistsOverwrite", Culture);
        internal static string InputDirectoryNotExist => ResourceManager.GetString("InputDirectoryNotExist", Culture);
        internal static string InputFileNotExist => ResourceManager.GetString("InputFileNotExist", Culture);
        internal static string OperationCancelled => ResourceManager.GetString("OperationCancelled", Culture);
        internal static string UnZipFileExistsNoOverwrite => ResourceManager.GetString("UnZipFileExistsNoOverwrite", Culture);
        internal static string UnZippedOK => ResourceManager.GetString("UnZippedOK", Culture);
        internal static string ZipFileExistsNoOverwrite => ResourceManager.GetString("ZipFileExistsNoOverwrite", Culture);
        internal static string ZippedOK => ResourceManager.GetString("ZippedOK", Culture);
    }
}
