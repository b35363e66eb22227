/*
 * Holds one logged exception report with its software, platform and location details.
 * AddSoftwareException sends DateTime, the software and OS fields, Architecture, Language,
 * Additional, the exception fields and IPAddress to the insert procedure; ID, the location fields
 * and FakeIPAddress are not sent.
 */
using System;

namespace Melmevo.WebData.Models
{
    /// <summary>
    /// Represents a logged exception from a software session
    /// </summary>
    public class SoftwareException : ILocationAware
    {
        public Guid ID { get; set; }
        public DateTime DateTime { get; set; }
        public string SoftwareCode { get; set; }
        public string VersionNumber { get; set; }
        public string OsVersion { get; set; }
        public string OsName { get; set; }

        public string Architecture { get; set; }
        public string Language { get; set; }
        public string Additional { get; set; }
        public string Exception { get; set; }
        public string ExceptionType { get; set; }
        public string ClassName { get; set; }
        /// <summary>
        /// Kept as text; AddSoftwareException sends a null value as the text "0".
        /// </summary>
        public string LineNumber { get; set; }
        public string ExceptionMessage { get; set; }
        public string IPAddress { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string PostCode { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }

        public bool FakeIPAddress { get; set; }
    }
}
