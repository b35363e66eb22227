// Stand-in for the HASP dongle API (Aladdin.HASP): the result of a dongle call.
namespace Aladdin.HASP
{
    public enum HaspStatus
    {
        StatusOk = 0,

        /// <summary>No dongle with the feature is attached.</summary>
        HaspNotFound = 7,
    }
}
