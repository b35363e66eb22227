using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Melmevo.WPF.Controls.CAN.Controls.Explorer
{
    /// <summary>
    /// A node of the CAN explorer tree: the root, a file, a message or a signal.
    /// </summary>
    public class TreeNodeModel : ObservableObject
    {
        private string name;
        private ObservableCollection<TreeNodeModel> children = new ObservableCollection<TreeNodeModel>();
        private bool isChecked;
        private bool isSelected;
        private bool isExpanded;

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        public ObservableCollection<TreeNodeModel> Children
        {
            get => children;
            set => SetProperty(ref children, value);
        }

        public bool IsChecked
        {
            get => isChecked;
            set => SetProperty(ref isChecked, value);
        }

        public bool IsSelected
        {
            get => isSelected;
            set => SetProperty(ref isSelected, value);
        }

        public bool IsExpanded
        {
            get => isExpanded;
            set => SetProperty(ref isExpanded, value);
        }
    }
}
