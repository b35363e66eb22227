using System.Collections.ObjectModel;
using Melmevo.SatGen.Core;

/// <summary>
/// The script console: the messages of the last validation or run, each with its status and the
/// script line it refers to (-1 for none).
/// </summary>
internal class ScriptOutputLog : ObservableCollection<ScriptOutputLog.Entry>
{
    public void Add(ScriptStatus status, string message, int line = -1)
    {
        this.Add(new Entry(status, message, line));
    }

    public void AddMessage(ScriptStatus status, string message, int line)
    {
        this.Add(status, message, line);
    }

    /// <summary>
    /// One console line.
    /// </summary>
    internal sealed class Entry
    {
        public Entry(ScriptStatus status, string message, int line)
        {
            this.Status = status;
            this.Message = message;
            this.Line = line;
        }

        public ScriptStatus Status { get; }

        public string Message { get; }

        public int Line { get; }
    }
}
