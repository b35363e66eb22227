namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// Interface for the localisation service
    /// </summary>
    public interface ILocalisationService
    {
        string GetString(string key);
    }
}
