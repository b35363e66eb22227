/*
 * Keeps each visited tab's content alive by hosting one ContentPresenter per tab in a panel from
 * the template and switching visibility between them. Presenters are made lazily, only for the
 * selected tab, once the template panel is known and a container can be found. Template
 * application, selection changes and the first finished container generation all lead into
 * UpdateSelectedItem. A removed item is held in one field and its presenter is dropped later at
 * ContextIdle priority, so an item removed and re-added in the same burst keeps its presenter with
 * a refreshed Tag.
 */
using System.Collections.Specialized;
using System;
using System.Windows.Controls;
using System.Windows;

namespace Melmevo.SatGen
{
    /// <summary>
    /// A more optimized <see cref="TabControl"/> (from https://msdn.microsoft.com/en-us/magazine/dn342868.aspx).
    /// </summary>
    [TemplatePart(Name = "PART_ItemsHolder", Type = typeof(Panel))]
    public class TabControlEx : TabControl
    {
        /// <summary>
        /// Panel found in the template by name; while it is null, all presenter work is skipped.
        /// </summary>
        private Panel _itemsHolder;

        /// <summary>
        /// Subscribes so presenters can be created once containers exist, because data-bound items
        /// only have a TabItem after generation.
        /// </summary>
        public TabControlEx()
        {
            // load containers if control's template not applied yet
            // (which usually when the content is shown dynamically .. after the control loaded)
            ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
        }

        /// <summary>
        /// Holds only the most recent removed item. Several removals in one change overwrite each
        /// other, and each queued cleanup acts on whatever this field holds when it runs.
        /// </summary>
        private object removedItem;

        protected TabItem GetSelectedTabItem()
        {
            var selectedItem = base.SelectedItem;
            if (selectedItem == null) return null;
            // For data items, this is the generated container at SelectedIndex, which is null
            // before containers exist.
            return selectedItem as TabItem ??
                   ItemContainerGenerator.ContainerFromIndex(SelectedIndex) as TabItem;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // If the template has no Panel under this name, _itemsHolder stays null.
            _itemsHolder = GetTemplateChild(StringLookup.LookupString(30748)) as Panel;
            UpdateSelectedItem();
        }

        /// <summary>
        /// get the ItemsHolder and generate any children
        /// </summary>
        private void UpdateSelectedItem()
        {
            if (_itemsHolder == null)
            {
                return;
            }

            // generate a ContentPresenter if necessary
            TabItem item = GetSelectedTabItem();
            if (item != null)
            {
                CreateChildContentPresenter(item);
            }

            // show the right child
            foreach (ContentPresenter child in _itemsHolder.Children)
            {
                // Tag holds the TabItem, so only the presenter of the selected tab is visible.
                child.Visibility = ((TabItem)child.Tag).IsSelected ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private ContentPresenter CreateChildContentPresenter(object item)
        {
            if (item == null) return null;

            ContentPresenter cp = FindChildContentPresenter(item);

            // Reusing the existing presenter, matched by content, keeps the tab's visual tree when
            // the user returns to it.
            if (cp != null) return cp;

            // the actual child to be added. cp.Tag is a reference to the TabItem
            cp = new ContentPresenter();

            // The content stored here must be the same value FindChildContentPresenter compares
            // against: the TabItem's Content, or the data item itself.
            cp.Content = (item is TabItem) ? (item as TabItem)?.Content : item;
            // The templates and string format are taken once, at creation, from the current
            // Selected* values.
            cp.ContentTemplate = SelectedContentTemplate;
            cp.ContentTemplateSelector = SelectedContentTemplateSelector;
            cp.ContentStringFormat = SelectedContentStringFormat;
            // Starts collapsed, and the visibility loop in UpdateSelectedItem shows it right
            // after.
            cp.Visibility = Visibility.Collapsed;
            // Tag links back to the TabItem whose IsSelected drives this presenter's visibility.
            cp.Tag = (item is TabItem) ? item : ItemContainerGenerator.ContainerFromItem(item);
            _itemsHolder?.Children.Add(cp);
            return cp;
        }

        private ContentPresenter FindChildContentPresenter(object data)
        {
            if (data is TabItem)
                data = (data as TabItem)?.Content;

            if (data == null)
                return null;

            if (_itemsHolder == null)
                return null;

            foreach (ContentPresenter cp in _itemsHolder.Children)
            {
                // This is reference equality on object, so equal but distinct content objects do
                // not match.
                if (cp.Content == data)
                    return cp;
            }

            return null;
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            // Before the template is applied there is nothing to keep in step; OnApplyTemplate
            // builds the current state later.
            if (_itemsHolder == null) return;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    // Reset discards every kept presenter and then selects the first item, so only
                    // that tab gets a fresh presenter.
                    _itemsHolder.Children.Clear();
                    if (Items.Count > 0)
                    {
                        SelectedItem = Items[0];
                        UpdateSelectedItem();
                    }
                    break;

                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                    // don't do anything with new items because we don't want to
                    // create visuals that aren't being shown

                    // find the old one if its there
                    // Fix Page Freeze if changing the tabs header
                    if (e.NewItems != null && removedItem != null)
                    {
                        // An item re-added before cleanup runs gets its old presenter back with a
                        // Tag pointing at its new container. Clearing removedItem makes the
                        // pending cleanup do nothing.
                        foreach (var o in e.NewItems)
                        {
                            if (removedItem == o)
                            {
                                var cp = FindChildContentPresenter(removedItem);
                                if (cp != null)
                                {
                                    var index = _itemsHolder.Children.IndexOf(cp);
                                    var presenter = (ContentPresenter)_itemsHolder.Children[index];
                                    presenter.Tag = (o is TabItem) ? o : ItemContainerGenerator.ContainerFromItem(o);
                                }
                                removedItem = null;
                            }
                        }
                    }

                    // remember the removed item and clean it up later
                    if (e.OldItems != null)
                    {
                        foreach (var o in e.OldItems)
                        {
                            // Cleanup waits for ContextIdle so that a matching Add in the same
                            // burst can reclaim the presenter first.
                            removedItem = o;
                            // Workaround to Fix Freeze Issue (From http://stackoverflow.com/a/12019173)
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(CleanUpItems));
                        }
                    }

                    // get the new selected item
                    UpdateSelectedItem();

                    break;

                case NotifyCollectionChangedAction.Replace:
                    throw new NotImplementedException(StringLookup.LookupString(30907));

                case NotifyCollectionChangedAction.Move:
                    // Presenters are keyed by content, not position, so a move needs no change.
                    break;
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            UpdateSelectedItem();
        }

        void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                // Runs once: after the first completed generation, OnSelectionChanged keeps
                // presenters up to date.
                ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                UpdateSelectedItem();
            }
        }

        private void CleanUpItems()
        {
            // A null here means a re-add already reclaimed the presenter, so it must stay.
            if (removedItem != null)
            {
                var cp = FindChildContentPresenter(removedItem);

                if (cp != null)
                {
                    _itemsHolder.Children.Remove(cp);
                }
            }
        }
    }
}
