namespace Melmevo.MapsLibrary
{
    /// <summary>
    /// API Key of the Map Provider.
    /// </summary>
    public static class APIKeyHelper
    {
        /// <summary>
        /// Google Map API key.
        /// </summary>
        public static string GoogleAPIKey = "YOUR_GOOGLE_API_KEY";

        /// <summary>
        /// Bing Map API key.
        /// </summary>
        public static string BingAPIKey = "YOUR_BING_API_KEY";

        /// <summary>
        /// Azure Map API key.
        /// </summary>
        public static string AzureAPIKey = "YOUR_AZURE_API_KEY";
        
        /// <summary>
        /// AMap API key.
        /// </summary>
        public static string AMapAPIKey = "YOUR_AMAP_API_KEY";

        /// <summary>
        /// Baidu Map API key.
        /// </summary>
        public static string BaiduAPIKey = "";
    }
}
