using CommunityToolkit.Mvvm.Messaging;
using Melmevo.SessionManager.Messages;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// Keeps the open sessions of each host and passes on the records that live sessions receive.
    /// </summary>
    public partial class SessionsMaster
    {
        private readonly Dictionary<string, List<SessionBase>> sessionsByHost = new Dictionary<string, List<SessionBase>>();

        public static SessionsMaster Instance { get; } = new SessionsMaster();

        /// <summary>
        /// The user's choice whether VBB sessions start at their first record fit for a test; null
        /// when the user has not chosen.
        /// </summary>
        public bool? IsStartRecordValidationEnabledByUserForVbb { get; set; }

        public void AddSession(SessionBase session)
        {
            lock (this.sessionsByHost)
            {
                if (!this.sessionsByHost.TryGetValue(session.HostId, out var sessions))
                {
                    sessions = new List<SessionBase>();
                    this.sessionsByHost.Add(session.HostId, sessions);
                }

                sessions.Add(session);
            }
        }

        public void RemoveSession(SessionBase session)
        {
            lock (this.sessionsByHost)
            {
                if (this.sessionsByHost.TryGetValue(session.HostId, out var sessions))
                {
                    sessions.Remove(session);
                }
            }
        }

        /// <summary>The sessions of every host, each host's in the order they were opened.</summary>
        public List<SessionBase> Sessions
        {
            get
            {
                lock (this.sessionsByHost)
                {
                    return this.sessionsByHost.Values.SelectMany(c => c).ToList();
                }
            }
        }

        /// <summary>
        /// The host's sessions in the order they were opened (empty when it has none).
        /// </summary>
        public List<SessionBase> GetSessions(string hostid)
        {
            lock (this.sessionsByHost)
            {
                return this.sessionsByHost.TryGetValue(hostid, out var sessions) ? sessions.ToList() : new List<SessionBase>();
            }
        }

        /// <summary>True when the online data comes from a replayed file rather than a connected unit.</summary>
        public static bool IsInSimulatedOnlineMode { get; set; }

        /// <summary>The host's session with the key; null when it has none.</summary>
        public SessionBase GetSession(string hostid, string sessionKey)
        {
            return this.GetSessions(hostid).FirstOrDefault(c => c.SessionKey == sessionKey);
        }

        /// <summary>The host's session of the connected unit; null when it is not online.</summary>
        public OnlineSession GetOnlineConnectionSession(string hostid)
        {
            return this.GetSessions(hostid).OfType<OnlineSession>().FirstOrDefault(c => !(c is OnlineEmptySession));
        }

        public int OnlineSessionCount(string hostid)
        {
            return this.GetSessions(hostid).Count(c => c is OnlineSession && !(c is OnlineEmptySession));
        }

        internal static void RaiseDataReceivedEvent(DataReceivedMessage message)
        {
            WeakReferenceMessenger.Default.Send(message);
        }
    }
}
