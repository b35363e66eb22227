using Melmevo.DataSource.CanFd;

namespace Melmevo.WPF.Controls.CAN.Controls.Explorer
{
    /// <summary>
    /// A signal leaf of the explorer tree.
    /// </summary>
    public class SignalModel : TreeNodeModel
    {
        public SignalModel(CanFdFullSignal signal)
        {
            Signal = signal;
            Name = signal?.Name;
        }

        public CanFdFullSignal Signal { get; }

        private bool isEnabled = true;

        /// <summary>Gets or sets whether the signal can be chosen (false when the data lacks its message).</summary>
        public bool IsEnabled
        {
            get => isEnabled;
            set => SetProperty(ref isEnabled, value);
        }
    }
}
