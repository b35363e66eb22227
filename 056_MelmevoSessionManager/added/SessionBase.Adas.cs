namespace Melmevo.SessionManager
{
    public abstract partial class SessionBase
    {
        /// <summary>
        /// The ADAS mode the unit logged the session in (as the host's file list shows it beside the
        /// unit and log rate); empty when the unit's ADAS mode was off or the session carries none.
        /// </summary>
        public string ADASDescription =>
            this is VbbSession vbb && vbb.ADASInformations != null && vbb.ADASInformations.IsAdasModeEnabled
                ? vbb.ADASInformations.AdasMode
                : string.Empty;
    }
}
