// Stand-in for the QuaneniaSoftware SyntaxEditor's open session list: the open popup sessions of an editor, by kind.
using System.Collections.Generic;
using System.Linq;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    public class IntelliPromptSessionCollection
    {
        private readonly List<IIntelliPromptSession> sessions = new List<IIntelliPromptSession>();

        public IIntelliPromptSession this[object sessionType] => this.sessions.FirstOrDefault(s => Equals(s.SessionType, sessionType));

        public bool Contains(object sessionType) => this[sessionType] != null;

        /// <summary>Adds a session that opened, closing the open one of the same kind.</summary>
        public void Add(IIntelliPromptSession session)
        {
            this[session.SessionType]?.Close(true);
            this.sessions.Add(session);
        }

        public void Remove(IIntelliPromptSession session) => this.sessions.Remove(session);
    }

    public class IntelliPromptManager
    {
        public IntelliPromptSessionCollection Sessions { get; } = new IntelliPromptSessionCollection();
    }
}
