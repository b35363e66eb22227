using CommunityToolkit.Mvvm.ComponentModel;
using Melmevo.DataSource.CanFd;

namespace Melmevo.WPF.Controls.CAN
{
    /// <summary>
    /// A signal offered for selection, with where it comes from and whether it is ticked.
    /// </summary>
    public class CanSignalWrapper : ObservableObject
    {
        private bool isSelected;

        protected CanSignalWrapper(CanFdFullSignal signal, CanSourceTypes signalSource, bool isSelected)
        {
            Signal = signal;
            SignalSource = signalSource;
            this.isSelected = isSelected;
        }

        public CanFdFullSignal Signal { get; }

        public CanSourceTypes SignalSource { get; }

        public bool IsSelected
        {
            get => isSelected;
            set => SetProperty(ref isSelected, value);
        }

        public static CanSignalWrapper Create(CanFdFullSignal signal, CanSourceTypes signalSource, bool isSelected = false) => new(signal, signalSource, isSelected);

        /// <summary>
        /// Wraps a signal the user defined.
        /// </summary>
        public static CanSignalWrapper Create(CanFdFullSignal signal, bool isSelected) => new(signal, CanSourceTypes.User, isSelected);
    }
}
