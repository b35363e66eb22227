using System.Configuration;

namespace Melmevo.Almanacs
{
    /// <summary>
    /// The almanac download addresses, from the appSettings of the program's .config file; a key that is
    /// not set gives the address the downloader names.
    /// </summary>
    internal static class AlmanacSettings
    {
        public static string Get(string key, string defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
        }
    }
}
