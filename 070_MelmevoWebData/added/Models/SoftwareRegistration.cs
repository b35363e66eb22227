using System;

namespace Melmevo.WebData.Models
{
    /// <summary>
    /// A registration of a software product by a user, as stored by SoftwareRegistrationDA.
    /// </summary>
    public class SoftwareRegistration : ILocationAware
    {
        public Guid ID { get; set; }
        public string SoftwareCode { get; set; }
        public string FullName { get; set; }
        public string EmailAddress { get; set; }
        public string CompanyName { get; set; }
        public string Department { get; set; }
        public string Key { get; set; }
        public string IPAddress { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string PostCode { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }
}
