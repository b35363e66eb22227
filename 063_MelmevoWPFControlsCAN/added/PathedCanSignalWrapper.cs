using Melmevo.DataSource.CanFd;

namespace Melmevo.WPF.Controls.CAN
{
    /// <summary>
    /// A wrapped signal with its path in the source, e.g. manufacturer, model and signal name.
    /// </summary>
    public class PathedCanSignalWrapper : CanSignalWrapper
    {
        private PathedCanSignalWrapper(CanFdFullSignal signal, CanSourceTypes signalSource, string[] signalPath)
            : base(signal, signalSource, false) => SignalPath = signalPath;

        public string[] SignalPath { get; }

        public static PathedCanSignalWrapper Create(CanFdFullSignal signal, CanSourceTypes signalSource, params string[] signalPath) => new(signal, signalSource, signalPath);
    }
}
