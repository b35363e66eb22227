/*
 * Checks whether a session can start from a GNSS record, and whether it suits the dashboard.
 */
namespace Melmevo.SessionManager
{
    interface ISessionStartValidator
    {
        bool IsValidToStart(SessionBase session, GNSSGroupChannelsRecord record, out bool fitfordashboard);
    }
}
