using System.Collections.Generic;
using System.ComponentModel;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A toggle button of a category bar: its id, the caption shown and, optionally, the
    /// buttons shown under it while it is checked.
    /// </summary>
    public class ToggleButtonItem : IToggleButtonItem, INotifyPropertyChanged
    {
        private string caption;

        public ToggleButtonItem(string id, string caption, List<ToggleButtonItem> children = null)
        {
            Id = id;
            this.caption = caption;
            Children = children;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; }

        public string Caption
        {
            get => caption;
            set
            {
                if (caption != value)
                {
                    caption = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Caption)));
                }
            }
        }

        public List<ToggleButtonItem> Children { get; }
    }
}
