using System;

namespace Melmevo.WebData.Models
{
    /// <summary>
    /// Usage counts of a software component, as stored by SoftwareUsageDA.
    /// </summary>
    public class SoftwareUsage : ILocationAware
    {
        public Guid ID { get; set; }
        public string SoftwareCode { get; set; }
        public string ComponentCode { get; set; }
        public string VersionNumber { get; set; }
        public int Count { get; set; }
        public int SessionCount { get; set; }
        public string OS { get; set; }
        public string Language { get; set; }
        public string Mode { get; set; }
        public string UnitType { get; set; }
        public string IPAddress { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string PostCode { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }
}
