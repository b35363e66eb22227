namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Placed in the resources of the language pickers (LanguageControl, LanguageDialog).
    /// </summary>
    public class LocalizationManager
    {
    }
}
