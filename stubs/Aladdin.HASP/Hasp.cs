// Stand-in for the HASP dongle API (Aladdin.HASP): a session with the dongle that holds a feature.
// There is no dongle here, so every login is refused.
namespace Aladdin.HASP
{
    public class Hasp : System.IDisposable
    {
        public Hasp(HaspFeature feature)
        {
            Feature = feature;
        }

        public HaspFeature Feature { get; }

        /// <summary>Always refuses: no dongle is found, whatever the vendor code.</summary>
        public HaspStatus Login(string vendorCode) => HaspStatus.HaspNotFound;

        public HaspStatus Logout() => HaspStatus.HaspNotFound;

        /// <summary>Ends the session, as <see cref="Logout"/> does.</summary>
        public void Dispose() => Logout();
    }
}
