/*
 * Presents grouped choices in one drop-down by flattening a dictionary of group names to item
 * arrays into a single list, where each group's items follow a header object. That list feeds the
 * ProcessedItems view, and ItemsPropertyChanged rebuilds it whenever Items is replaced. Selection
 * changes from PART_ComboBox pass through PART_ComboBox_SelectionChanged, which turns a click on a
 * header into a real item and publishes real items through SelectedItem. If the bound SelectedItem
 * is set to null, the first non-header entry is selected instead.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;

namespace Melmevo.SatGen
{
    public partial class GroupedComboBox
    {
        #region Fields

        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items",
                                                                                              typeof(Dictionary<string, object[]>),
                                                                                              typeof(GroupedComboBox),
                                                                                              new PropertyMetadata(null, ItemsPropertyChanged));

        /// <summary>
        /// Binds two-way by default, so a bound source receives each real item the user picks.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem",
                                                                                                     typeof(object),
                                                                                                     typeof(GroupedComboBox),
                                                                                                     new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedItemPropertyChanged));

        private readonly CollectionViewSource processedItems = new CollectionViewSource();

        /// <summary>
        /// Last real item selected, kept so that a click on a header can fall back to it.
        /// </summary>
        private object selectedItemTemp;

        #endregion

        #region Constructor

        public GroupedComboBox()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets the items, where the key is the group header.
        /// </summary>
        public Dictionary<string, object[]> Items
        {
            get { return (Dictionary<string, object[]>)this.GetValue(ItemsProperty); }

            set { this.SetValue(ItemsProperty, value); }
        }

        public object SelectedItem
        {
            get { return this.GetValue(SelectedItemProperty); }

            // The setter is private, so in code only this control writes the value, through the
            // selection handler and the null callback.
            private set { this.SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// The flattened list of headers and items, exposed so it can be bound as the items of the
        /// inner combo box.
        /// </summary>
        public CollectionViewSource ProcessedItems
        {
            get { return this.processedItems; }
        }

        #endregion

        #region EventHandlers

        private static void ItemsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as GroupedComboBox)?.ItemsPropertyChanged();
        }

        private void ItemsPropertyChanged()
        {
            // A null or empty dictionary clears the source rather than leaving old entries in the
            // list.
            if (this.Items == null || this.Items.Count == 0)
            {
                this.ProcessedItems.Source = null;
                return;
            }

            List<object> temp = new List<object>();

            // Groups appear in dictionary enumeration order, for example {"A": [1, 2], "B": [3]}
            // becomes [header A, 1, 2, header B, 3]. A group with an empty array yields only its
            // header.
            foreach (KeyValuePair<string, object[]> pair in this.Items)
            {
                temp.Add(new GroupHeaderItem(pair.Key));
                temp.AddRange(pair.Value.Cast<object>());
            }

            this.ProcessedItems.Source = temp;

            // Refresh is skipped while no view exists yet.
            this.ProcessedItems.View?.Refresh();
        }

        private static void SelectedItemPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            GroupedComboBox groupedComboBox = (GroupedComboBox)sender;

            // Clearing the selection from outside selects the first non-header entry of the view instead.
            // Writing it back re-enters this callback, which then does nothing because the value
            // is no longer null.
            if (e.NewValue == null)
            {
                ICollectionView view = groupedComboBox.ProcessedItems.View;
                if (view != null)
                {
                    view.MoveCurrentTo(view.Cast<object>().FirstOrDefault(value => value is not GroupHeaderItem));
                    groupedComboBox.SelectedItem = view.CurrentItem;
                }
            }
        }

        /// <summary>
        /// Headers can be selected in the inner combo box, so this handler moves the selection off
        /// them.
        /// </summary>
        private void PART_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count <= 0)
            {
                return;
            }

            // Setting PART_ComboBox.SelectedItem below raises this handler again with a real item,
            // which then takes the else branch.
            if (e.AddedItems[0] is GroupHeaderItem)
            {
                e.Handled = true;

                object newValue = null;

                if (this.selectedItemTemp != null)
                {
                    newValue = this.selectedItemTemp;
                }
                else
                {
                    object oldValue = this.PART_ComboBox.SelectedItem;
                    // In [header A, 1, 2, header B, 3] a click on header B gives index 3, so the
                    // next entry is 3.
                    int oldValueIndex = this.ProcessedItems.View.Cast<object>().IndexOf(e.AddedItems[0]);

                    // Select the next index
                    newValue = oldValueIndex >= 0 
                                   ? this.ProcessedItems.View.Cast<object>().ElementAtOrDefault(oldValueIndex + 1) 
                                   : null;

                    // If there is no next index. select the first value that isn't a Header.
                    newValue ??= this.ProcessedItems.View.Cast<object>().FirstOrDefault(value => value is not GroupHeaderItem);
                }

                // If no real item exists, the header stays selected.
                if (newValue != null)
                {
                    this.PART_ComboBox.SelectedItem = newValue;
                }
            }
            else
            {
                this.SelectedItem = e.AddedItems[0];
                this.selectedItemTemp = this.SelectedItem;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Marks a group title inside the flat list so the handlers can tell it apart from real
        /// items.
        /// </summary>
        internal class GroupHeaderItem
        {
            #region Fields

            private readonly string headerText;

            #endregion

            #region Constructor

            public GroupHeaderItem(string headerText)
            {
                this.headerText = headerText;
            }

            #endregion

            #region Properties

            public string Header
            {
                get { return this.headerText; }
            }

            #endregion

            #region Overrides

            /// <summary>
            /// Returns the header text, which the combo box shows when no template is set for the
            /// item.
            /// </summary>
            public override string ToString()
            {
                return this.Header;
            }

            #endregion
        }

        #endregion
    }
}
