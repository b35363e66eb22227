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

        public string Name { get => this.name; set { this.name = value; this.RaisePropertyChanged(); } }

        public uint Identifier { get => this.identifier; set { this.identifier = value; this.RaisePropertyChanged(); } }

        public bool IsExtended { get => this.isExtended; set { this.isExtended = value; this.RaisePropertyChanged(); } }

        public int DataLengthCode { get => this.dataLengthCode; set { this.dataLengthCode = value; this.RaisePropertyChanged(); } }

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
    }
}
