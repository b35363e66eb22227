namespace Melmevo.SessionManager
{
    internal partial class VbbSessionService : SessionBaseService<VbbSession>
    {
    }
}
