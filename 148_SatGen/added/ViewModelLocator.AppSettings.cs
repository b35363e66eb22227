namespace Melmevo.SatGen
{
    partial class ViewModelLocator
    {
        /// <summary>
        /// The settings object itself, for the settings that only this program has (the RF mode).
        /// </summary>
        internal static AppSettings AppSettings => Get<AppSettings>();
    }
}
