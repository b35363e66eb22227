using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Melmevo.DataSource.CanFd;

namespace Melmevo.WPF.Controls.CAN.Controls.Explorer
{
    /// <summary>
    /// A CAN message (frame) in the explorer tree; its children are the message's signals.
    /// </summary>
    public class MessageModel : TreeNodeModel
    {
        private uint identifier;
        private int selectedCount;
        // held as an object so that the model loads where WPF's media types are not present
        private object foreground;

        public MessageModel()
        {
        }

        /// <summary>
        /// Builds the node of a message group from its signals, taking the identifier of the first.
        /// </summary>
        public MessageModel(string group, IEnumerable<CanFdFullSignal> signals)
        {
            List<CanFdFullSignal> list = signals.ToList();
            Name = group;
            Identifier = list.FirstOrDefault()?.Identifier ?? 0;
            IsRef = list.Count > 0 && list.All(s => s.IsRef);
            Children = new ObservableCollection<TreeNodeModel>(list.Select(s => new SignalModel(s)));
        }

        public uint Identifier
        {
            get => identifier;
            set => SetProperty(ref identifier, value);
        }

        /// <summary>Gets whether the message comes from a reference file, whose message names are kept.</summary>
        public bool IsRef { get; }

        /// <summary>Gets or sets the brush of the message's name (e.g. red for a message the data lacks); null for the tree's own.</summary>
        public Brush Foreground
        {
            get => (Brush)foreground;
            set => SetProperty(ref foreground, value);
        }

        /// <summary>Gets or sets how many of the message's children are checked.</summary>
        public int SelectedCount
        {
            get => selectedCount;
            set => SetProperty(ref selectedCount, value);
        }
    }
}
