/*
 * Builds and maintains the tab set of a WPF control that edits a unit's CAN modules and channel
 * groups. Four dependency properties are bound to paths under the DataContext's Module. Each
 * property's change callback moves the collection-changed subscription from the old value to the
 * new one, then rebuilds the tabs that value feeds. The fixed tabs are Standard at the front, with
 * VCI and internal A/D inserted directly after it; each is found again by the string held in its
 * TabItem's Tag. GenerateModuleTabs clears everything, recreates those fixed tabs, then adds group
 * tabs that collect modules of the same unit type, internal groups before external ones, each list
 * sorted by tag. The selected index is kept in a field and reapplied after a rebuild and when the
 * control becomes visible.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Linq;
using Melmevo.Utilities;
using Melmevo.VBox.Setup;
using Melmevo.Core;
using System.Windows.Threading;

namespace Melmevo.SetupUI.VBOX3i
{
    /// <summary>
    /// Interaction logic for ModulesControl.xaml
    /// </summary>
    public partial class ModulesControl : UserControl
    {
        /// <summary>
        /// Tag values for the three fixed tabs. RemoveTab and GetTabIndex compare Tag with == on
        /// object, which is a reference comparison. Lookups find these tabs because the same
        /// constant string instances are stored in Tag and passed back in.
        /// </summary>
        private const string standardChannelsTabId = "Standard";
        private const string internalADChannelsTabId = "InternalAD";
        private const string vciChannelsTabId = "InternalVci";

        /// <summary>
        /// Initializes a new instance of the ModulesControl class.
        /// </summary>

        public ModulesControl()
        {
            // Runs first so that TabControl exists before the bindings below can deliver values,
            // since every change callback writes tabs into it.
            this.InitializeComponent();
            // Paths are resolved against the inherited DataContext. Whenever that object or a step
            // along a path changes, the bound property gets a new value and its change callback
            // rebuilds the matching tabs.
            this.SetBinding(ModulesProperty, new Binding("Module.CanModules.Modules"));
            this.SetBinding(StandardChannelsProperty, new Binding("Module.StandardChannels"));
            this.SetBinding(InternalADChannelsProperty, new Binding("Module.InternalAnalogueToDigital"));
            this.SetBinding(VciChannelsProperty, new Binding("Module.Vci"));
            // Restores the stored tab selection when the control is shown again; see
            // OnIsVisibleChanged.
            this.IsVisibleChanged += this.OnIsVisibleChanged;
        }
        #region Modules Property

        /// <summary>
        /// Backing property.
        /// </summary>
        public static readonly DependencyProperty ModulesProperty =
            DependencyProperty.Register("Modules", typeof(ObservableCollection<CanBaseModule>), typeof(ModulesControl),
            new FrameworkPropertyMetadata(null, OnModulesPropertyChanged));

        /// <summary>
        /// CAN-bus modules
        /// </summary>
        [Description("List of CAN Modules")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ObservableCollection<CanBaseModule> Modules
        {
            get { return (ObservableCollection<CanBaseModule>)GetValue(ModulesProperty); }
            set { SetValue(ModulesProperty, value); }
        }

        /// <summary>
        /// Event handler for modules property changed.
        /// </summary>
        /// <param name="dependencyObject">Dependency object requesting change.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnModulesPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Both values are cast with as, so a null or non-matching value just skips the
            // matching subscription step.
            ObservableCollection<CanBaseModule> oldModules = e.OldValue as ObservableCollection<CanBaseModule>;
            ObservableCollection<CanBaseModule> newModules = e.NewValue as ObservableCollection<CanBaseModule>;
            ModulesControl modulesControl = dependencyObject as ModulesControl;
            if (modulesControl != null)
            {
                // Unsubscribing from the replaced collection stops it from triggering rebuilds of
                // this control after it has been swapped out. It also stops that collection from
                // holding the control through the handler.
                if (oldModules != null)
                {
                    oldModules.CollectionChanged -= modulesControl.OnModulesCollectionChanged;
                }

                if (newModules != null)
                {
                    newModules.CollectionChanged += modulesControl.OnModulesCollectionChanged;
                }

                // Rebuilds even when the new value is null; GenerateModuleTabs then leaves only
                // the fixed tabs.
                modulesControl.GenerateModuleTabs();
            }
        }

        private void OnModulesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove, replace, move or reset in the collection leads to a full rebuild of
            // every tab, not an incremental update.
            this.GenerateModuleTabs();
        }
        #endregion

        #region Standard Channels Property

        /// <summary>
        /// Backing property.
        /// </summary>
        public static readonly DependencyProperty StandardChannelsProperty =
            DependencyProperty.Register("StandardChannels", typeof(StandardVBoxChannels), typeof(ModulesControl),
            new FrameworkPropertyMetadata(null, OnStandardChannelsPropertyChanged));

        /// <summary>
        /// Standard channels
        /// </summary>
        [Description("Standard CAN channels")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public StandardVBoxChannels StandardChannels
        {
            get { return (StandardVBoxChannels)GetValue(StandardChannelsProperty); }
            set { SetValue(StandardChannelsProperty, value); }
        }

        /// <summary>
        /// Event handler for standard channels property changed.
        /// </summary>
        /// <param name="dependencyObject">Dependency object requesting change.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnStandardChannelsPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // The subscription is to the Channels collection inside the value, so edits to that
            // list rebuild only the Standard tab.
            StandardVBoxChannels oldChannels = e.OldValue as StandardVBoxChannels;
            if (oldChannels != null && oldChannels.Channels != null)
            {
                oldChannels.Channels.CollectionChanged -= ((ModulesControl)dependencyObject).OnStandardChannelsCollectionChanged;
            }

            StandardVBoxChannels newChannels = e.NewValue as StandardVBoxChannels;
            if (newChannels != null)
            {
                newChannels.Channels.CollectionChanged += ((ModulesControl)dependencyObject).OnStandardChannelsCollectionChanged;
            }

            ModulesControl modulesControl = dependencyObject as ModulesControl;
            if (modulesControl != null)
            {
                // Only the Standard tab is replaced here; the module group tabs are left in place.
                modulesControl.CreateStandardChannelsTab();
            }
        }

        /// <summary>
        /// Event handler for standard channel collection changed.
        /// </summary>
        /// <param name="sender">Channel collection that changed.</param>
        /// <param name="e">Event arguments.</param>
        private void OnStandardChannelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.CreateStandardChannelsTab();
        }
        #endregion

        #region Internal A/D Property

        /// <summary>
        /// Backing property.
        /// </summary>
        public static readonly DependencyProperty InternalADChannelsProperty =
            DependencyProperty.Register("InternalADChannels", typeof(InternalAnalogueToDigital), typeof(ModulesControl),
            new FrameworkPropertyMetadata(null, OnInternalADPropertyChanged));

        /// <summary>
        /// Internal A/D unit
        /// </summary>
        [Description("Internal A/D channels")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public InternalAnalogueToDigital InternalADChannels
        {
            get { return (InternalAnalogueToDigital)GetValue(InternalADChannelsProperty); }
            set { SetValue(InternalADChannelsProperty, value); }
        }

        /// <summary>
        /// Event handler for internal A/D channels property changed.
        /// </summary>
        /// <param name="dependencyObject">Dependency object requesting change.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnInternalADPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Pattern matching skips each step when a value is null or not an
            // InternalAnalogueToDigital, and also when its Channels is null.
            if (e.OldValue is InternalAnalogueToDigital oldUnit && oldUnit.Channels != null)
            {
                oldUnit.Channels.CollectionChanged -= ((ModulesControl)dependencyObject).OnInternalADCollectionChanged;
            }

            if (e.NewValue is InternalAnalogueToDigital newUnit && newUnit.Channels != null)
            {
                newUnit.Channels.CollectionChanged += ((ModulesControl)dependencyObject).OnInternalADCollectionChanged;
            }

            if (dependencyObject is ModulesControl modulesControl)
            {
                // Also runs when the new value is null, so clearing the property takes the A/D tab
                // away.
                modulesControl.CreateInternalADTab();
            }
        }

        /// <summary>
        /// Event handler for internal A/D channel collection changed.
        /// </summary>
        /// <param name="sender">Channel collection that changed.</param>
        /// <param name="e">Event arguments.</param>
        private void OnInternalADCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Rebuilds only the A/D tab, at its place after Standard.
            this.CreateInternalADTab();
        }
        #endregion
        #region VBoxMicro VCI Property

        /// <summary>
        /// Backing property.
        /// </summary>
        public static readonly DependencyProperty VciChannelsProperty =
            DependencyProperty.Register("VciChannels", typeof(VbMicroVci), typeof(ModulesControl),
            new FrameworkPropertyMetadata(null, OnVciChannelsPropertyChanged));

        /// <summary>
        /// VCI unit
        /// </summary>
        [Description("VCI channels for VBOX Micro")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public VbMicroVci VciChannels
        {
            get => (VbMicroVci)GetValue(VciChannelsProperty);
            set => SetValue(VciChannelsProperty, value);
        }

        /// <summary>
        /// Event handler for VCI channels property changed.
        /// </summary>
        /// <param name="dependencyObject">Dependency object requesting change.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnVciChannelsPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Same subscription handling as for the internal A/D unit, applied to the VCI unit's
            // Channels.
            if (e.OldValue is VbMicroVci oldUnit && oldUnit.Channels != null)
            {
                oldUnit.Channels.CollectionChanged -= ((ModulesControl)dependencyObject).OnVciChannelsCollectionChanged;
            }

            if (e.NewValue is VbMicroVci newUnit && newUnit.Channels != null)
            {
                newUnit.Channels.CollectionChanged += ((ModulesControl)dependencyObject).OnVciChannelsCollectionChanged;
            }

            if (dependencyObject is ModulesControl modulesControl)
            {
                // Runs for a null value too, which removes the VCI tab.
                modulesControl.CreateVciTab();
            }
        }

        /// <summary>
        /// Event handler for VCI channel collection changed.
        /// </summary>
        /// <param name="sender">Channel collection that changed.</param>
        /// <param name="e">Event arguments.</param>
        private void OnVciChannelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Rebuilds only the VCI tab, at its place after Standard.
            this.CreateVciTab();
        }

        #endregion
        /// <summary>
        /// Tab index to reselect after the tab list is rebuilt. It starts at 0, so the first tab is
        /// selected until another index is recorded. GenerateModuleTabs records it only while
        /// Modules is null.
        /// </summary>
        private int selectedTabIndex;
        /// <summary>
        /// Generates the standard channels tab
        /// </summary>
        private void CreateStandardChannelsTab()
        {
            // Removing any existing Standard tab first means repeated calls replace it rather than
            // add duplicates.
            this.RemoveTab(standardChannelsTabId);

            // Generate standard channels.
            var stndChannelsTab = new UnitTypeTabPage();
            stndChannelsTab.Title = Properties.Resources.StandardChannels;
            // The page's inner tab strip is hidden and its single-content area shown, because this
            // page holds one channel table rather than per-module sub-tabs.
            stndChannelsTab.TabControl.Visibility = Visibility.Collapsed;
            stndChannelsTab.TablessControl.Visibility = Visibility.Visible;
            // With a null module, GetModuleEditor always falls through to a new ChannelTable, so
            // this cast yields a table. Its EditedModule is then set to the standard channels,
            // which may be null.
            var stndChannelsTable = GetModuleEditor(null) as ChannelTable;
            stndChannelsTable.EditedModule = this.StandardChannels;
            stndChannelsTab.TablessControl.Content = stndChannelsTable;
            var tabItem = new TabItem();
            tabItem.Tag = standardChannelsTabId;
            tabItem.Header = Properties.Resources.Standard;
            tabItem.Content = stndChannelsTab;
            // Index 0 keeps Standard first; the A/D and VCI tabs are positioned relative to it.
            this.TabControl.Items.Insert(0, tabItem);
        }

        /// <summary>
        /// Generates the internal A/D channels tab
        /// </summary>
        private void CreateInternalADTab()
        {
            // Removed before the null check, so clearing InternalADChannels also removes the tab.
            this.RemoveTab(internalADChannelsTabId);

            // Need to add the internal A/D If fitted
            if (this.InternalADChannels == null)
            {
                return;
            }

            var stndInternalAdTab = new UnitTypeTabPage();
            stndInternalAdTab.Title = Properties.Resources.InternalADConverter;
            stndInternalAdTab.TabControl.Visibility = Visibility.Collapsed;
            stndInternalAdTab.TablessControl.Visibility = Visibility.Visible;

            // The pattern test succeeds whenever the argument is null, since GetModuleEditor then
            // returns a ChannelTable.
            if (GetModuleEditor(null) is ChannelTable channelEditor)
            {
                channelEditor.EditedModule = this.InternalADChannels;
                stndInternalAdTab.TablessControl.Content = channelEditor;
            }
            var tabItem = new TabItem
            {
                Tag = internalADChannelsTabId,
                Header = Properties.Resources.InternalAD,
                Content = stndInternalAdTab
            };

            // Placed right after Standard. If Standard is absent, GetTabIndex returns -1 and the
            // index becomes 0. Example: with Standard at 0, the A/D tab goes to 1.
            this.TabControl.Items.Insert(this.GetTabIndex(standardChannelsTabId) + 1, tabItem);
        }
        /// <summary>
        /// Same steps as CreateInternalADTab, for the VCI unit, using the VCI resource string as
        /// both the page title and the tab header.
        /// </summary>
        private void CreateVciTab()
        {
            RemoveTab(vciChannelsTabId);

            if (VciChannels == null)
                return;

            var vciTab = new UnitTypeTabPage
            {
                Title = Properties.Resources.CanVci,
                TabControl = { Visibility = Visibility.Collapsed },
                TablessControl = { Visibility = Visibility.Visible }
            };

            if (GetModuleEditor(null) is ChannelTable channelEditor)
            {
                channelEditor.EditedModule = VciChannels;
                vciTab.TablessControl.Content = channelEditor;
            }
            var tabItem = new TabItem
            {
                Tag = vciChannelsTabId,
                Header = Properties.Resources.CanVci,
                Content = vciTab
            };

            // Also inserted directly after Standard. GenerateModuleTabs creates A/D before VCI, so
            // VCI ends up ahead of A/D: Standard at 0, A/D inserted at 1, then VCI inserted at 1
            // pushes A/D to 2.
            int index = GetTabIndex(standardChannelsTabId);
            TabControl.Items.Insert(index + 1, tabItem);
        }
        /// <summary>
        /// Generates the module tabs
        /// </summary>
        private void GenerateModuleTabs()
        {
            // store current selected tab in case we remove tab
            if (this.TabControl.Items.Count > 0 && this.TabControl.SelectedIndex >= 0 && this.Modules == null)
            {
                // Recorded only when Modules is null and a tab is selected. Otherwise the
                // previously stored index is reused for the deferred reselect at the end.
                this.selectedTabIndex = this.TabControl.SelectedIndex;
            }

            // Clear out old tabs
            this.TabControl.Items.Clear();

            // Fixed tabs go in before any module groups. A/D and VCI are placed relative to
            // Standard, so Standard is created first.
            this.CreateStandardChannelsTab();
            this.CreateInternalADTab();
            this.CreateVciTab();

            // If no external modules then return
            if (this.Modules == null)
            {
                return;
            }

            // Holds the group tab for a module whose status is NotFound; it is added after every
            // sorted group. Each new such group replaces the previous value.
            TabItem tabItem = null;

            // Internal and external group tabs are collected separately so that each list can be
            // sorted by its Tag before being added.
            List<TabItem> internalGroupTabs = new List<TabItem>();
            List<TabItem> externalGroupTabs = new List<TabItem>();
            // Keeps the first module seen for each internal unit type, and for type 101 each
            // subtype, so later modules of that type don't form another group. moduleGroupAdded
            // does the same for external types.
            List<CanBaseModule> modudleAdded = new List<CanBaseModule>();
            List<CanBaseModule> moduleGroupAdded = new List<CanBaseModule>();

            // loop through each module
            foreach (CanBaseModule moduleGroup in this.Modules)
            {
                // Defaults to true, so an external module whose definition is not found still gets
                // a group tab, with null headers.
                bool show = true;

                // Get the info from the module type
                if (moduleGroup.UnitType != 30)
                {
                    // Modules with unit type 30 never reach this point and get no tab. The
                    // definition supplies names for some headers and is null for an unlisted type.
                    ModuleDefinition moduleDef = Melmevo.Core.Modules.List.FirstOrDefault(md => md.UnitType == moduleGroup.UnitType);

                    // If it is internal we have group it (unless there is a special case)
                    if (moduleGroup.IsInternalModule)
                    {
                        string groupName = null;
                        object shortHeader = null;
                        string longHeader = null;

                        // Each case sets show from whether this unit type has already been
                        // grouped. It also picks the group name, which is the sort key kept in
                        // Tag, the short tab header and the long page title.
                        switch (moduleGroup.UnitType)
                        {
                            case 23:
                                show = modudleAdded.FirstOrDefault(m => m.UnitType == moduleGroup.UnitType) == null;
                                groupName = $"{Properties.Resources.Serial} {Properties.Resources.ImuModules}";
                                shortHeader = groupName;
                                longHeader = groupName;
                                break;
                            case 27:
                                show = modudleAdded.FirstOrDefault(m => m.UnitType == moduleGroup.UnitType) == null;
                                groupName = "Internal " + moduleDef.MelmevoName;
                                shortHeader = "Internal Slip Module";
                                longHeader = "Internal " + moduleDef.UserFriendlyName;
                                break;
                            case 11:
                            case 35:
                                show = modudleAdded.FirstOrDefault(m => m.UnitType == moduleGroup.UnitType) == null;
                                groupName = $"{Properties.Resources.Internal} {Properties.Resources.CanInput}";
                                shortHeader = groupName;
                                longHeader = groupName;
                                break;
                            case 43:
                                show = modudleAdded.FirstOrDefault(m => m.UnitType == moduleGroup.UnitType) == null;
                                groupName = $"{Properties.Resources.Internal} {Properties.Resources.SlipDualAntennaModule}";
                                shortHeader = groupName;
                                longHeader = groupName;
                                break;
                            case 85:
                                show = modudleAdded.FirstOrDefault(m => m.UnitType == moduleGroup.UnitType) == null;
                                groupName = $"{Properties.Resources.Internal} {moduleDef.MelmevoName}";
                                shortHeader = "ADAS 1";
                                longHeader = moduleDef.UserFriendlyName;
                                break;
                            case 87:
                                show = modudleAdded.FirstOrDefault(m => m.UnitType == moduleGroup.UnitType) == null;
                                groupName = $"{Properties.Resources.Internal} {moduleDef.MelmevoName}";
                                shortHeader = "ADAS 2";
                                longHeader = moduleDef.UserFriendlyName;
                                break;
                            case 101:
                                // Type 101 is grouped per subtype, so the duplicate check matches
                                // both unit type and subtype.
                                show = modudleAdded.FirstOrDefault(m => m.UnitType == moduleGroup.UnitType && m.SubType == moduleGroup.SubType) == null;
                                // Subtypes 1 and 2, and any unlisted subtype, take the
                                // pass-by-noise group name; subtypes 3 to 6 take the ADAS name.
                                // Different subtypes can share a name yet still build separate
                                // group tabs.
                                switch (moduleGroup.SubType)
                                {
                                    case 1:
                                    case 2:
                                        groupName = $"{Properties.Resources.Internal} {Properties.Resources.PassByNoiseModules}";
                                        break;
                                    case 3:
                                    case 4:
                                    case 5:
                                    case 6:
                                        groupName = $"{Properties.Resources.Internal} {Properties.Resources.AdasModules}";
                                        break;
                                    default:
                                        groupName = $"{Properties.Resources.Internal} {Properties.Resources.PassByNoiseModules}";
                                        break;
                                }
                                shortHeader = groupName;
                                longHeader = groupName;
                                break;
                            default:
                                show = modudleAdded.FirstOrDefault(m => m.UnitType == moduleGroup.UnitType) == null;
                                groupName = $"{Properties.Resources.Internal} {moduleDef?.MelmevoName}";
                                shortHeader = groupName;
                                longHeader = groupName;
                                break;
                        }

                        if (show)
                        {
                            // Marks the type as grouped before its modules are collected, so later
                            // modules of this type set show to false.
                            modudleAdded.Add(moduleGroup);

                            var tabGroup = new UnitTypeTabPage();
                            tabGroup.Title = longHeader;

                            // Collects every internal module of the same unit type into sub-tabs
                            // of one page, in collection order.
                            foreach (CanModule module in Modules.Where(m => m.UnitType == moduleGroup.UnitType && m.IsInternalModule))
                            {
                                // For type 101, only modules with the same subtype join this page;
                                // other types take every match. Example: subtypes 1, 3, 1 give one
                                // page with two tabs for subtype 1 and another page with one tab
                                // for subtype 3.
                                if (module.UnitType != 101 || module.SubType == moduleGroup.SubType)
                                {
                                    var tabItem2 = new TabItem();
                                    tabItem2.Header = this.GetModuleTabHeader(module);
                                    tabItem2.Content = GetModuleEditor(module);
                                    tabGroup.TabControl.Items.Add(tabItem2);
                                }
                            }

                            // Tag holds the group name and serves only as the sort key below.
                            var groupTab = new TabItem
                            {
                                Header = shortHeader,
                                Content = tabGroup,
                                Tag = groupName
                            };

                            internalGroupTabs.Add(groupTab);
                        }
                    }
                    else
                    {
                        string header = null;
                        object shortHeader = null;
                        string longHeader = null;

                        // Without a definition, header and longHeader stay null and the duplicate
                        // check is skipped.
                        if (moduleDef != null)
                        {
                            show = moduleGroupAdded.FirstOrDefault(m => m.UnitType == moduleGroup.UnitType) == null;
                            // Fills the short and long display names from the definition through
                            // out parameters.
                            MelmevoModule.GetExternalModuleDisplayName(moduleDef, out header, out longHeader);
                            shortHeader = header;
                        }

                        if (show)
                        {
                            moduleGroupAdded.Add(moduleGroup);

                            var tabGroup = new UnitTypeTabPage();
                            tabGroup.Title = longHeader;

                            // Same gathering as for internal groups, but over external modules and
                            // without a subtype filter.
                            foreach (CanBaseModule module in Modules.Where(m => m.UnitType == moduleGroup.UnitType && !m.IsInternalModule))
                            {
                                var tabItem2 = new TabItem();
                                tabItem2.Header = this.GetModuleTabHeader(module);
                                tabItem2.Content = GetModuleEditor(module);
                                tabGroup.TabControl.Items.Add(tabItem2);
                            }

                            // Tag holds the short header, which is the sort key for external
                            // groups.
                            var groupTab = new TabItem
                            {
                                Content = tabGroup,
                                Tag = header
                            };

                            // If the module is not known, set the field blank and show message on tabs
                            if (moduleGroup.ModuleStatus == ModuleStatus.NotFound)
                            {
                                // A template from resources draws the header instead of text, and
                                // the tab is kept aside rather than sorted.
                                groupTab.HeaderTemplate = this.FindResource("NotFoundTabHeaderTemplate") as DataTemplate;
                                tabItem = groupTab;
                            }
                            else
                            {
                                groupTab.Header = shortHeader;
                                externalGroupTabs.Add(groupTab);
                            }
                        }
                    }
                }
            }

            // Now sort the tabs by the tag text and add to the TabControl
            foreach (TabItem internalGroupTab in internalGroupTabs.OrderBy(t => t.Tag as string))
            {
                // OrderBy uses the default string comparer, under which a null Tag sorts before
                // any text.
                TabControl.Items.Add(internalGroupTab);
            }

            foreach (TabItem externalGroupTab in externalGroupTabs.OrderBy(t => t.Tag as string))
            {
                // External groups always follow every internal group, whatever their names.
                TabControl.Items.Add(externalGroupTab);
            }

            // If there is an unknown module then add it to the end
            if (tabItem != null)
            {
                // Added last, after both sorted lists.
                TabControl.Items.Add(tabItem);
            }

            // Set the selected index to the stored index
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Deferred at DataBind priority so it runs after this rebuild returns and queued
                // higher-priority work has run. The Clear call above had dropped the selection.
                this.TabControl.SelectedIndex = this.selectedTabIndex;
            }), DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Gets the module tab header for the module
        /// </summary>
        /// <param name="module">Can module</param>
        /// <returns>Header string</returns>
        private string GetModuleTabHeader(CanBaseModule module)
        {
            // The header starts as the serial number. CanModule instances also get a firmware
            // number and, for some types, a hardware number, built from ExtraData entries 0 to 3.
            string header = module.SerialNumber.ToString();
            var tmp = module as CanModule;
            if (tmp != null)
            {
                // Firmware is ExtraData[0] as the whole part plus ExtraData[1] as hundredths.
                // Example: 2 and 15 give 2.15, printed as F/W 02.15.
                double fw = Convert.ToDouble(tmp.ExtraData[1]) / 100 + tmp.ExtraData[0];
                // The hardware number takes ExtraData[2] as the high byte and ExtraData[3] as the
                // low byte. Example: 1 and 2 give 258.
                int hw = (Convert.ToInt16(tmp.ExtraData[2]) << 8) | tmp.ExtraData[3];
                header = string.Format("{0} - F/W {1:00.00}", header, fw);
                if (module.UnitType == 36 || module.UnitType == 40 ||
                    module.UnitType == 41 || module.UnitType == 43 ||
                    module.UnitType == 58)
                {
                    // Appended as four digits. Example: serial 12345, firmware 2.15 and hardware
                    // 258 give 12345 - F/W 02.15.0258.
                    header = $"{header}.{hw:0000}";
                }
            }

            return header;
        }

        /// <summary>
        /// Gets the correct editor to use for this module, based of the unit type
        /// </summary>
        /// <param name="module">The module to check against when picking an editor</param>
        /// <returns>The control to use as the editor.</returns>
        private static Control GetModuleEditor(CanBaseModule module)
        {
            Control editor = null;

            if (module != null)
            {
                // Types 7, 18, 44 and 64 get an MfdControl and type 30 a VBoxManagerControl, each
                // bound through DataContext. Every other type falls through to the ChannelTable
                // below.
                switch (module.UnitType)
                {
                    case 7:
                    case 18:
                    case 64:
                    case 44:
                        editor = new MfdControl();
                        editor.DataContext = module;
                        break;

                    case 30:
                        editor = new VBoxManagerControl();
                        editor.DataContext = module;
                        break;

                    default:
                        // Nothing to do...
                        break;
                }
            }

            // Default to Channel Table
            if (editor == null)
            {
                // Default to a channel only display
                editor = new ChannelTable()
                {
                    EditedModule = module
                };
            }

            // Never null: a null module or an unmatched type yields a ChannelTable whose
            // EditedModule is that module. The fixed-tab builders depend on this when they treat
            // the result as a ChannelTable.
            return editor;
        }

        /// <summary>
        /// Removes a tab, if its is present
        /// </summary>
        /// <param name="tabId">Tab Identifier</param>
        private void RemoveTab(object tabId)
        {
            // Cast<TabItem> expects every item to be a TabItem, which holds for every tab this
            // control adds. Tag == tabId compares references because both sides are typed object.
            TabItem tabItem = this.TabControl.Items.Cast<TabItem>().FirstOrDefault(t => t.Tag == tabId);

            // Does nothing if no tab carries that tag.
            if (tabItem != null)
            {
                this.TabControl.Items.Remove(tabItem);
            }
        }

        /// <summary>
        /// Gets a tabs index
        /// </summary>
        /// <param name="tabId">Tab Identifier</param>
        /// <returns>index</returns>
        private int GetTabIndex(object tabId)
        {
            // Same reference-based Tag lookup as RemoveTab.
            TabItem tabItem = this.TabControl.Items.Cast<TabItem>().FirstOrDefault(t => t.Tag == tabId);

            if (tabItem != null)
            {
                return this.TabControl.Items.IndexOf(tabItem);
            }

            // Returns -1 when not found. Callers add 1, so a missing Standard tab puts the new tab
            // at index 0.
            return -1;
        }

        /// <summary>
        /// Event Handler for IsVisible changed
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">event args</param>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reapplies the stored index only when the control becomes visible with tabs present
            // and nothing selected, so an existing selection is not overridden.
            if ((bool)e.NewValue && this.TabControl.Items.Count > 0 && this.TabControl.SelectedIndex < 0)
            {
                this.TabControl.SelectedIndex = this.selectedTabIndex;
            }
        }
    }
}
