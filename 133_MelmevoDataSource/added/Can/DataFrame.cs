using System.Collections.ObjectModel;
using Melmevo.Utilities;

namespace Melmevo.DataSource.Can
{
    public class DataFrame : BasePropertyChanged, IDataFrame
    {
        private string name = string.Empty;
        private uint identifier;
        private bool isExtended;
        private int dataLengthCode = 8;
        private bool isFlexibleDataRate;

        public string Name { get => this.name; set { this.name = value; this.RaisePropertyChanged(); } }

        public uint Identifier { get => this.identifier; set { this.identifier = value; this.RaisePropertyChanged(); } }

        public bool IsExtended { get => this.isExtended; set { this.isExtended = value; this.RaisePropertyChanged(); } }

        public int DataLengthCode { get => this.dataLengthCode; set { this.dataLengthCode = value; this.RaisePropertyChanged(); } }

        public bool IsFlexibleDataRate { get => this.isFlexibleDataRate; set { this.isFlexibleDataRate = value; this.RaisePropertyChanged(); } }

        public ObservableCollection<IDataSignal> ContainedSignals { get; } = new ObservableCollection<IDataSignal>();

        /// <summary>
        /// Takes over the name, identifier and size of another frame; the signals are not copied.
        /// </summary>
        public void Copy(IDataFrame source)
        {
            this.Name = source.Name;
            this.Identifier = source.Identifier;
            this.IsExtended = source.IsExtended;
            this.DataLengthCode = source.DataLengthCode;
        }

        /// <summary>
        /// A new frame with this one's settings and a list of its own holding the same signals, so
        /// that signals added to or removed from the copy leave this frame as it is.
        /// </summary>
        public object Clone()
        {
            var clone = new DataFrame();
            clone.Copy(this);
            clone.IsFlexibleDataRate = this.IsFlexibleDataRate;
            foreach (var signal in this.ContainedSignals)
            {
                clone.ContainedSignals.Add(signal);
            }

            return clone;
        }
    }
}
