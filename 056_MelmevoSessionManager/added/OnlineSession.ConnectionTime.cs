using System;

namespace Melmevo.SessionManager
{
    public partial class OnlineSession
    {
        /// <summary>When the unit's connection (and so this session) began, in UTC.</summary>
        public DateTime OnlineModeConnectionTime { get; } = DateTime.UtcNow;
    }
}
