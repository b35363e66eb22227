using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Observable list of channels with a tri-state Selected for the whole list, 1-based serial
    /// numbers kept in list order, and alternate names built from a shared prefix.
    /// </summary>
    [CollectionDataContract]
    public class ChannelSelections : ObservableCollection<ChannelSelection>, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the prefix to use for all alternate names of this channel selection collection.
        /// </summary>
        private string alternateNamePrefix;

        /// <summary>
        /// Stores whether the channels in this collection can be renamed.
        /// </summary>
        private bool allowRenamingOfAdditionalChannels;

        #region Constructor

        /// <summary>
        /// Initialises a new instance of the <see cref="ChannelSelections"/> class.
        /// </summary>
        public ChannelSelections()
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="ChannelSelections"/> class.
        /// </summary>
        /// <param name="collection">Collecttion of the channels.</param>
        public ChannelSelections(IOrderedEnumerable<ChannelSelection> collection)
        {
            foreach (var item in collection)
            {
                this.Add(item);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelSelections"/> class.
        /// </summary>
        /// <param name="collection">Collecttion of the channels.</param>
        public ChannelSelections(IEnumerable<ChannelSelection> collection)
        {
            foreach (var item in collection)
            {
                this.Add(item);
            }
        }

        #endregion

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets a value indicating whether this instance is coming from persistence.
        /// </summary>
        /// <value><c>true</c> if this instance is coming from persistence; otherwise, <c>false</c>.</value>
        public bool IsComingFromPersistence
        {
            get
            {
                // An empty list never counts as coming from persistence, even though All would
                // return true for it.
                if (this.Count == 0)
                {
                    return false;
                }

                return this.All(c => c.IsComingFromPersistence);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ChannelSelections" /> is selected.
        /// </summary>
        /// <value><c>true</c> if selected; otherwise, <c>false</c>.</value>
        public bool? Selected
        {
            get
            {
                // Channels coming from persistence are ignored in both checks, so true means every
                // other channel is selected; when every channel comes from persistence the first
                // check already returns false.
                if (this.Count == 0 || this.All(c => !c.Selected || c.IsComingFromPersistence))
                {
                    return false;
                }

                if (this.All(c => c.Selected || c.IsComingFromPersistence))
                {
                    return true;
                }
                return null;
            }

            set
            {
                if (!value.HasValue)
                {
                    // An indeterminate value from a three-state check box is treated as clearing
                    // all channels.
                    value = false;
                }

                // Set each of the others to be the same value so that they all track together
                foreach (var channel in this.ToList()) // ToList takes a copy so that SelectionChanged can change the collection
                {
                    // Channels coming from persistence keep their own selection state.
                    if (!channel.IsComingFromPersistence)
                    {
                        channel.Selected = value.Value;
                    }
                }

                this.RaisePropertyChanged("Selected");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the channels in this collection can have their names changed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the channels can have their names changed; otherwise, <c>false</c>.
        /// </value>
        public bool AllowRenamingOfAdditionalChannels
        {
            get
            {
                return this.allowRenamingOfAdditionalChannels;
            }

            set
            {
                if (this.allowRenamingOfAdditionalChannels != value)
                {
                    this.allowRenamingOfAdditionalChannels = value;
                    foreach (var item in this)
                    {
                        item.AllowRenamingOfAdditionalChannels = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets  or sets the prefix to use for all the alternate names
        /// </summary>
        public string AlternateNamePrefix
        {
            get
            {
                return this.alternateNamePrefix;
            }

            set
            {
                if (value != this.alternateNamePrefix)
                {
                    var originalPrefix = this.alternateNamePrefix;
                    this.alternateNamePrefix = value;

                    // Names are rewritten only when both the old and new prefix are non-empty;
                    // setting a first prefix or clearing it leaves existing alternate names
                    // unchanged.
                    if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(originalPrefix))
                    {
                        foreach (var channel in this)
                        {
                            // Only names that still begin with the old prefix are changed, so
                            // names the user has typed without it stay as they are.
                            if (!string.IsNullOrEmpty(channel.AlternateName) && channel.AlternateName.StartsWith(originalPrefix))
                            {
                                channel.AlternateName = value + channel.AlternateName.Substring(originalPrefix.Length);
                            }
                        }
                    }

                    this.RaisePropertyChanged("AlternateNamePrefix");
                }
            }
        }

        /// <summary>
        /// Gets or sets the action to run when this channel selection is changed
        /// </summary>
        internal System.Action SelectionsChanged { get; set; }

        /// <summary>
        /// Inserts an element into the <see cref="T:System.Collections.ObjectModel.Collection`1" /> at the specified
        /// index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="item" /> should be inserted.</param>
        /// <param name="item">The object to insert.</param>
        /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="index" /> is less than zero.-or-
        /// <paramref name="index" />  is greater than <see cref="P:System.Collections.ObjectModel.Collection`1.Count" />.
        /// </exception>
        protected override void InsertItem(int index, ChannelSelection item)
        {
            base.InsertItem(index, item);
            // Each item reports its selection changes back through this collection's handler;
            // RemoveItem clears the handler again.
            item.SelectionChanged = this.SelectionChanged;
            this.RaisePropertyChanged("Count");
            // Passing null refreshes Selected and IsComingFromPersistence and runs
            // SelectionsChanged, but skips filling in a default alternate name.
            this.SelectionChanged(null);

            // Update our serialnumbers.
            int index2 = 1;
            // Serial numbers are renumbered from 1 after every insert, e.g. inserting at index 0
            // into [1, 2] gives 1, 2, 3 with the new item as 1; the renaming flag is pushed to
            // every item as well.
            foreach (ChannelSelection c in this)
            {
                c.SerialNo = index2;
                c.AllowRenamingOfAdditionalChannels = this.allowRenamingOfAdditionalChannels;
                index2++;
            }
        }

        /// <summary>
        /// Removes the element at the specified index of the <see cref="T:System.Collections.ObjectModel.Collection`1" />
        /// .
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
        /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="index" /> is less than zero.-or-
        /// <paramref name="index" />  is equal to or greater than
        /// <see cref="P:System.Collections.ObjectModel.Collection`1.Count" />.</exception>
        protected override void RemoveItem(int index)
        {
            // The handler is cleared before removal, while the item can still be reached by index.
            this[index].SelectionChanged = null;
            base.RemoveItem(index);
            this.RaisePropertyChanged("Count");

            // Update our serialnumbers.
            int index2 = 1;
            foreach (ChannelSelection c in this)
            {
                c.SerialNo = index2;
                index2++;
            }
        }

        /// <summary>
        /// Test method for test only
        /// </summary>
        /// <param name="fromIndex"> Moving from index.</param>
        /// <param name="toIndex"> Moving to index.</param>
        public void TestMoveItem(int fromIndex, int toIndex)
        {
            ChannelSelection item = this[fromIndex];
            // Moving is a remove followed by an insert, so the collection raises two change
            // notifications and renumbers twice; toIndex applies to the list after the removal.
            this.RemoveItem(fromIndex);
            this.InsertItem(toIndex, item);
        }

        /// <summary>
        /// Handles the Selection changed event.
        /// </summary>
        /// <param name="item">The item.</param>
        private void SelectionChanged(ChannelSelection item)
        {
            this.RaisePropertyChanged("Selected");
            this.RaisePropertyChanged("IsComingFromPersistence");

            // A default alternate name is added only to an item that needs one and has none, and
            // only once a prefix is set.
            this.PopulateDefaultAlterNameIfApplicable(item);
            if (SelectionsChanged != null)
            {
                this.SelectionsChanged();
            }
        }

        private void PopulateDefaultAlterNameIfApplicable(ChannelSelection item)
        {
            if (item != null && item.RequireAlternateName)
            {
                if (string.IsNullOrEmpty(item.AlternateName)
                && !string.IsNullOrEmpty(this.alternateNamePrefix))
                {
                    // Default alternate name is the prefix followed by the channel Name; a later
                    // prefix change can then rewrite it through AlternateNamePrefix.
                    item.AlternateName = this.alternateNamePrefix + item.Name;
                }
            }
        }

        /// <summary>
        /// Raises the specified property changed event.
        /// </summary>
        /// <param name="PropertyName">Name of the property.</param>
        private void RaisePropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
    }
}
