/*
 * Shows a searchable, two-level grouped view of channel items and keeps it in step with a bound
 * collection. Whenever ChannelItems is replaced or its contents change, RefreshChannels sorts the
 * items by master-group and group sort order and folds them into MasterChannelGroup, ChannelGroup
 * and ChannelItemContainer objects. It then publishes MasterGroups through PropertyChanged and
 * re-applies the current search text. Search_TextChanged sets Hidden flags at all three levels,
 * and the ExpandAll and CollapseAll commands set Expanded on every group. Refreshing is set by the
 * start and end callbacks in RefreshEventCommandParameter, and DesiredWidth is measured from the
 * content when WidthToContent is true.
 */
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Interaction logic for ChannelsOrganiser.xaml
    /// </summary>
    public partial class ChannelsOrganiser : UserControl, INotifyPropertyChanged
    {

        #region Constructor

        public ChannelsOrganiser()
        {
            // Assigned before InitializeComponent because this property raises no change
            // notification, so it must already hold its value when the markup's bindings first
            // read it.
            RefreshEventCommandParameter = (TaskStarted, TaskCompleted);


            InitializeComponent();
            // Loaded can fire again each time the control re-enters the visual tree, which is why
            // the handler below removes its key hook before adding it back.
            Loaded += ChannelsOrganiser_Loaded;
        }

        private void ChannelsOrganiser_Loaded(object sender, RoutedEventArgs e)
        {
            txtSearch.Focus();

            txtSearch.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(OnSearchBoxPreviewKeyDown));
            // Passing true as handledEventsToo makes the handler run even after the TextBox has
            // marked the key event handled, which OnSearchBoxPreviewKeyDown depends on.
            txtSearch.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(OnSearchBoxPreviewKeyDown), true);
        }

        private void OnSearchBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Back and Delete events that were already handled are reopened; every other key
            // is left exactly as the TextBox set it.
            if (e.Handled)
            {
                if (e.Key == Key.Back || e.Key == Key.Delete)
                {
                    // when these keys are pressed, the TextBox handles the events but the 
                    // TextBox doesn't seem to raise the TextChanged event AFTER handling the 
                    // event. So, we need to defer the event handling beyond the TextBox's 
                    // handling...
                    e.Handled = false;
                }
            }
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Whoever runs the refresh calls start before the work and end after it, which sets
        /// Refreshing to true and then back to false.
        /// </summary>
        public (Action start, Action end) RefreshEventCommandParameter { get; private set; }

        private void TaskCompleted()
        {
            Refreshing = false;
        }

        private void TaskStarted()
        {
            Refreshing = true;
        }

        public bool WidthToContent
        {
            get => (bool)GetValue(WidthToContentProperty);
            set => SetValue(WidthToContentProperty, value);
        }

        public static readonly DependencyProperty WidthToContentProperty =
            DependencyProperty.Register("WidthToContent", typeof(bool), typeof(ChannelsOrganiser),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// A plain notifying property rather than a dependency property; PropertyChanged is raised
        /// only when the value actually changes.
        /// </summary>
        public bool Refreshing
        {
            get => refreshing;
            set
            {
                if (refreshing != value)
                {
                    refreshing = value;
                    PropertyChanged.Raise(this, nameof(Refreshing));
                }
            }
        }
        public bool ShowRefreshOption
        {
            get => (bool)GetValue(ShowRefreshOptionProperty);
            set => SetValue(ShowRefreshOptionProperty, value);
        }
        public static readonly DependencyProperty ShowRefreshOptionProperty =
            DependencyProperty.Register("ShowRefreshOption", typeof(bool), typeof(ChannelsOrganiser),
            new FrameworkPropertyMetadata(false));


        public MelmevoCommand RefreshCommand
        {
            get => (MelmevoCommand)GetValue(RefreshCommandProperty);
            set => SetValue(RefreshCommandProperty, value);
        }
        public static readonly DependencyProperty RefreshCommandProperty =
            DependencyProperty.Register("RefreshCommand", typeof(MelmevoCommand), typeof(ChannelsOrganiser),
            new FrameworkPropertyMetadata(null));

        #region Outline

        /// <summary>
        /// Determines whether to display the border around the entire component
        /// </summary>
        public bool HasOutline
        {
            get => (bool)GetValue(HasOutlineProperty);
            set => SetValue(HasOutlineProperty, value);
        }
        public static readonly DependencyProperty HasOutlineProperty =
            DependencyProperty.Register("HasOutline", typeof(bool), typeof(ChannelsOrganiser), new FrameworkPropertyMetadata(true));


        public Brush OutlineBrush
        {
            get => (Brush)GetValue(OutlineBrushProperty);
            set => SetValue(OutlineBrushProperty, value);
        }
        public static readonly DependencyProperty OutlineBrushProperty =
            DependencyProperty.Register(nameof(OutlineBrush), typeof(Brush), typeof(ChannelsOrganiser), new FrameworkPropertyMetadata(Brushes.Black));

        public Brush GroupHeaderBackground
        {
            get => (Brush)GetValue(GroupHeaderBackgroundProperty);
            set => SetValue(GroupHeaderBackgroundProperty, value);
        }
        /// <summary>
        /// One SolidColorBrush instance is created here and used as the default by every
        /// ChannelsOrganiser that doesn't set its own brush.
        /// </summary>
        public static readonly DependencyProperty GroupHeaderBackgroundProperty =
            DependencyProperty.Register(nameof(GroupHeaderBackground), typeof(Brush), typeof(ChannelsOrganiser), new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromRgb(214, 220, 229))));

        #endregion Outline

        /// <summary>
        /// The foreground color of the content,
        /// i.e the group name in the header and the Mouse overed state of the group box in the footer
        /// </summary>
        public Brush ContentForeground
        {
            get => (Brush)GetValue(ContentForegroundProperty);
            set => SetValue(ContentForegroundProperty, value);
        }
        public static readonly DependencyProperty ContentForegroundProperty =
            DependencyProperty.Register(nameof(ContentForeground), typeof(Brush), typeof(ChannelsOrganiser), new FrameworkPropertyMetadata(Brushes.DimGray));



        #region ChannelItemTemplate

        /// <summary>
        /// The data template for the individual channel items
        /// </summary>
        public DataTemplate ChannelItemTemplate
        {
            get => (DataTemplate)GetValue(ChannelItemTemplateProperty);
            set => SetValue(ChannelItemTemplateProperty, value);
        }
        public static readonly DependencyProperty ChannelItemTemplateProperty =
            DependencyProperty.Register("ChannelItemTemplate", typeof(DataTemplate), typeof(ChannelsOrganiser),
            new FrameworkPropertyMetadata(null));

        #endregion


        #region Header

        /// <summary>
        /// The data template for the header component of the Channel Organiser
        /// </summary>
        public object Header
        {
            get => (DataTemplate)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(ChannelsOrganiser),
            new FrameworkPropertyMetadata(null));

        #endregion Header

        #region SearchText

        /// <summary>
        /// Pushes SearchText into the search box, with null shown as an empty string.
        /// Search_TextChanged writes the box's text back to SearchText, but WPF doesn't invoke this
        /// callback when the value is equal, so the round trip settles.
        /// </summary>
        private static void SearchTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChannelsOrganiser c = (ChannelsOrganiser)d;
            c.txtSearch.Text = (string)e.NewValue ?? string.Empty;
        }
        public string SearchText
        {
            get => (string)GetValue(SearchTextProperty);
            set => SetValue(SearchTextProperty, value);
        }
        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.Register("SearchText", typeof(string), typeof(ChannelsOrganiser),
            new FrameworkPropertyMetadata(null, SearchTextChanged));
        #endregion SearchText

        #region ChannelItems

        /// <summary>
        /// Moves the CollectionChanged subscription from the old collection to the new one and then
        /// rebuilds. A null new value leaves MasterGroups as an empty list.
        /// </summary>
        private static void ChannelItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChannelsOrganiser c = (ChannelsOrganiser)d;

            var newList = e.NewValue as ObservableCollection<IChannelOrganiserItem>;
            var oldList = e.OldValue as ObservableCollection<IChannelOrganiserItem>;

            if (newList != null)
            {
                newList.CollectionChanged += c.NewList_CollectionChanged;
            }

            if (oldList != null)
            {
                oldList.CollectionChanged -= c.NewList_CollectionChanged;
            }

            c.RefreshChannels();
        }
        public ObservableCollection<IChannelOrganiserItem> ChannelItems
        {
            get => (ObservableCollection<IChannelOrganiserItem>)GetValue(ChannelItemsProperty);
            set => SetValue(ChannelItemsProperty, value);
        }
        public static readonly DependencyProperty ChannelItemsProperty =
            DependencyProperty.Register("ChannelItems", typeof(ObservableCollection<IChannelOrganiserItem>), typeof(ChannelsOrganiser),
            new FrameworkPropertyMetadata(null, ChannelItemsChanged));


        #endregion ChannelItems


        #endregion Properties

        #region PropertyChangedEventHandler

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        #region ChannelItems

        /// <summary>
        /// Any kind of collection change, including a single add, triggers a full rebuild rather
        /// than an incremental update.
        /// </summary>
        private void NewList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshChannels();
        }


        /// <summary>
        /// Groups are formed from runs of consecutive equal captions after sorting. For example,
        /// sorted items (A,g1), (A,g1), (A,g2), (B,g1) give master A with g1 holding two items and
        /// g2 holding one, then master B with g1. A caption that shows up again after a different
        /// one starts a separate group.
        /// </summary>
        private void RefreshChannels()
        {
            var mstrGroups = new List<MasterChannelGroup>();

            if (ChannelItems != null)
            {
                // LINQ OrderBy and ThenBy are stable, so items with equal sort orders keep their
                // order from ChannelItems.
                var channelsList = ChannelItems.OrderBy(c => c.MasterGroupSortOrder).ThenBy(d => d.GroupSortOrder);

                string currentMasterGroupName = null;
                string currentGroup = null;
                List<ChannelGroup> chGrpContainer = null;
                List<ChannelItemContainer> items = null;
                foreach (var ch in channelsList)
                {
                    if (currentMasterGroupName == null || currentMasterGroupName != ch.MasterGroupCaption)
                    {
                        if (currentMasterGroupName != null)
                        {

                            if (items.Count != 0)
                            {
                                chGrpContainer.Add(new ChannelGroup(currentGroup, items));
                            }
                            if (chGrpContainer.Count != 0)
                            {
                                mstrGroups.Add(new MasterChannelGroup(currentMasterGroupName, chGrpContainer));
                            }
                        }
                        // Each master group gets its own ChannelGroup list, so group lists are
                        // never shared between master groups.
                        chGrpContainer = new List<ChannelGroup>();

                        currentMasterGroupName = ch.MasterGroupCaption;
                        items = new List<ChannelItemContainer>();
                        currentGroup = ch.GroupCaption;
                    }
                    else if (currentGroup != ch.GroupCaption)
                    {
                        if (items.Count != 0)
                        {
                            chGrpContainer.Add(new ChannelGroup(currentGroup, items));
                        }

                        items = new List<ChannelItemContainer>();
                        currentGroup = ch.GroupCaption;
                    }
                    items.Add(new ChannelItemContainer(ch));
                }
                // Adds the last open group and master group, which the loop only adds when a
                // caption changes. Null here means ChannelItems was empty.
                if (items != null && items.Count != 0)
                {
                    chGrpContainer.Add(new ChannelGroup(currentGroup, items));
                }
                if (chGrpContainer != null && chGrpContainer.Count != 0)
                {
                    mstrGroups.Add(new MasterChannelGroup(currentMasterGroupName, chGrpContainer));
                }
            }

            // The whole list is replaced rather than changed in place, and the notification makes
            // bindings read the new list. The search is then run again so the new containers are
            // filtered by the text already in the box.
            mastergroups = mstrGroups;
            PropertyChanged.Raise(this, nameof(MasterGroups));
            Search_TextChanged(null, null);
        }


        #endregion

        #region PropertyChanged Invokers

        /// <summary>
        /// Stays null until ChannelItems is first assigned a value, because WPF doesn't run a
        /// property's change callback for its default value.
        /// </summary>
        private List<MasterChannelGroup> mastergroups;

        /// <summary>
        /// Set only by MasterGroupGrid_Loaded: the measured content width, or NaN when
        /// WidthToContent is false.
        /// </summary>
        public double DesiredWidth
        {
            get => desiredWidth;
            set
            {
                if (desiredWidth != value)
                {
                    desiredWidth = value;
                    PropertyChanged.Raise(this, nameof(DesiredWidth));
                }
            }
        }

        private bool refreshing;
        private double desiredWidth;

        /// <summary>
        /// Has no notification of its own; RefreshChannels raises PropertyChanged for it after
        /// replacing the list.
        /// </summary>
        public List<MasterChannelGroup> MasterGroups => mastergroups;

        #endregion PropertyChanged Invokers

        #region Expand / Collapse All Command

        MelmevoCommand expandAll;
        /// <summary>
        /// Created on first access and then cached, so every binding gets the same command
        /// instance.
        /// </summary>
        public MelmevoCommand ExpandAll => expandAll ?? (expandAll = new Core.Win.MelmevoCommand(OnExpandAll, CanExpandAll));

        /// <summary>
        /// Enabled only when no group is expanded. With a non-null but empty list, All returns
        /// true, so the command stays enabled. Null gives false.
        /// </summary>
        private bool CanExpandAll(object parameter)
        {
            if (mastergroups != null)
            {
                return mastergroups.All(d => d.Groups.All(c => !c.Expanded));
            }
            return false;

        }

        /// <summary>
        /// Sets Expanded on every group in every master group, whether or not the group is
        /// currently hidden by the search.
        /// </summary>
        private void OnExpandAll(object parameter)
        {
            mastergroups.ForEach(m => m.Groups.ForEach(c => c.Expanded = true));
        }


        MelmevoCommand collapseAll;
        public MelmevoCommand CollapseAll => collapseAll ?? (collapseAll = new Core.Win.MelmevoCommand(OnCollapseAll, CanCollapseAll));

        /// <summary>
        /// Enabled when at least one group is expanded; an empty or null list gives false.
        /// </summary>
        private bool CanCollapseAll(object parameter)
        {
            if (mastergroups != null)
            {
                return mastergroups.Any(d => d.Groups.Any(c => c.Expanded));
            }
            return false;


        }

        private void OnCollapseAll(object parameter)
        {
            mastergroups.ForEach(m => m.Groups.ForEach(c => c.Expanded = false));
        }

        #endregion Expand / Collapse All Command

        #region Search

        /// <summary>
        /// Also called directly from RefreshChannels with null arguments, so it reads the text from
        /// txtSearch and never uses its parameters.
        /// </summary>
        private void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            string srchText = txtSearch.Text;
            // Copies the typed text into the SearchText dependency property so bindings outside
            // the control see every keystroke.
            SearchText = srchText;

            // Before the first rebuild there are no containers to filter, but SearchText has still
            // been updated above.
            if (mastergroups == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(srchText))
            {
                foreach (var master in mastergroups)
                {
                    foreach (var grp in master.Groups)
                    {
                        // A case-insensitive match on the group name shows the whole group with
                        // all its channels, even channels whose own search texts don't match.
                        if (grp.GroupName.IndexOf(srchText, StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            grp.Hidden = false;
                            grp.Channels.ForEach(c => c.Hidden = false);
                        }
                        else
                        {
                            // check if search text is not found in the channel item's search list...
                            grp.Channels.ForEach(c => c.Hidden = c.ChannelItem.SearchTexts?.All(t => t.IndexOf(srchText, StringComparison.OrdinalIgnoreCase) == -1) ?? false);
                            // A channel is hidden when none of its SearchTexts contains the text.
                            // If SearchTexts is null, the channel stays visible; if it is empty,
                            // All returns true and the channel is hidden. For example, with
                            // "news", ["BBC News"] stays visible and ["Sport"] is hidden, and a
                            // group is hidden only when all its channels are.
                            grp.Hidden = grp.Channels.All(c => c.Hidden);
                        }
                    }
                    // A master group is hidden only when every one of its groups is hidden.
                    master.Hidden = master.Groups.All(c => c.Hidden);
                }
            }
            else
            {
                // An empty or null search clears the Hidden flag at all three levels, which undoes
                // any earlier filtering.
                MasterGroups.ForEach(h => h.Groups.ForEach(g =>
                {
                    g.Channels.ForEach(c => c.Hidden = false);
                    g.Hidden = false;
                }));
                MasterGroups.ForEach(h => h.Hidden = false);
            }
        }

        #endregion Search

        /// <summary>
        /// Lets the host forward a wheel event to the inner scroll viewer. A positive Delta scrolls
        /// up; for example, Delta 120 at offset 300 asks for offset 180.
        /// </summary>
        public void MouseWheelUsed(MouseWheelEventArgs args)
        {
            vscroll.ScrollToVerticalOffset(vscroll.VerticalOffset - args.Delta);
        }

        private void MasterGroupGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.WidthToContent)
            {
                Grid grid = (Grid)sender;
                // Measuring with unbounded space makes the grid report its natural width rather
                // than one limited by the current layout. The extra 8 is added on top of that
                // width.
                grid.Measure(new Size(double.MaxValue, double.MaxValue));
                this.DesiredWidth = grid.DesiredSize.Width + 8;
            }
            else
            {
                // NaN is the value WPF uses for an automatic Width, so a Width bound to
                // DesiredWidth then follows normal layout.
                this.DesiredWidth = double.NaN;
            }

        }
        #endregion Methods
    }
}
