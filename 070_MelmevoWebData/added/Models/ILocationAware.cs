namespace Melmevo.WebData.Models
{
    /// <summary>
    /// A record that carries the IP address it came from and the location looked up for it.
    /// </summary>
    public interface ILocationAware
    {
        string IPAddress { get; set; }
        string Country { get; set; }
        string City { get; set; }
        string Region { get; set; }
        string PostCode { get; set; }
        string Latitude { get; set; }
        string Longitude { get; set; }
    }
}
