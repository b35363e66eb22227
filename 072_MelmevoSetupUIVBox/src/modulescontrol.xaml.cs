/*
 * Builds and maintains the tabs of a WPF tab strip from a bound device model: one fixed tab for
 * the standard channels, optional tabs for internal A/D and VCI channels, and one group tab per
 * module unit type. Four dependency properties are bound in the constructor to paths under the
 * data context's Module. Each property-changed callback moves the collection-changed handler from
 * the old value to the new one and rebuilds its tab. A change to the module list clears every tab
 * and rebuilds all of them through GenerateModuleTabs. A saved tab index is applied again after
 * that rebuild and whenever the control becomes visible with nothing selected.
 */
using Melmevo.Core;
using Melmevo.MVVM;
using Melmevo.VBox.Setup;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using static Melmevo.SetupUI.VBox.Properties.Resources;

namespace Melmevo.SetupUI.VBox
{
    /// <summary>
    /// Interaction logic for ModulesControl.xaml
    /// </summary>
    public partial class ModulesControl : UserControl
    {
        /// <summary>
        /// Starts as null; each new value goes to OnModulesPropertyChanged, which rebuilds every
        /// tab, the fixed channel tabs included.
        /// </summary>
        public static readonly DependencyProperty ModulesProperty = DependencyProperty.Register(
            $"{nameof(Modules)}",
            typeof(ObservableCollection<CanBaseModule>),
            typeof(ModulesControl),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.None,
                OnModulesPropertyChanged));

        /// <summary>
        /// These ids are stored in TabItem.Tag and found again by RemoveTab and GetTabIndex, which
        /// compare with ==, which is reference equality on object. The lookups match only because
        /// Tag and the lookup use the same constant string instance.
        /// </summary>
        private const string standardChannelsTabId = "Standard";
        private const string internalADChannelsTabId = "InternalAD";
        private const string vciChannelsTabId = "InternalVci";
        /// <summary>
        /// Unlike the other two channel properties, a null value still produces a standard tab,
        /// with an editor that has no edited module.
        /// </summary>
        public static readonly DependencyProperty StandardChannelsProperty = DependencyProperty.Register(
            $"{nameof(StandardChannels)}",
            typeof(StandardVBoxChannels),
            typeof(ModulesControl),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.None,
                OnStandardChannelsPropertyChanged));

        public static readonly DependencyProperty InternalADChannelsProperty = DependencyProperty.Register(
            $"{nameof(InternalADChannels)}",
            typeof(InternalAnalogueToDigital),
            typeof(ModulesControl),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.None,
                OnInternalADPropertyChanged));

        public static readonly DependencyProperty VciChannelsProperty = DependencyProperty.Register(
            $"{nameof(VciChannels)}",
            typeof(VbMicroVci),
            typeof(ModulesControl),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.None,
                OnVciChannelsPropertyChanged));
        /// <summary>
        /// Tab to reselect after a rebuild or when the control becomes visible. It is written only
        /// in GenerateModuleTabs, when the module list is null at rebuild time.
        /// </summary>
        int selectedTabIndex = 0;

        public ModulesControl()
        {
            // Runs first because the property callbacks that the bindings below can trigger use
            // the TabControl element that InitializeComponent creates.
            InitializeComponent();
            // The paths are relative to the inherited DataContext, so that context must expose a
            // Module property for these bindings to resolve.
            SetBinding(ModulesProperty, new Binding($"Module.CanModules.Modules"));
            SetBinding(StandardChannelsProperty, new Binding("Module.StandardChannels"));
            SetBinding(InternalADChannelsProperty, new Binding("Module.InternalAnalogueToDigital"));
            SetBinding(VciChannelsProperty, new Binding("Module.Vci"));
            // Covers the case where a rebuild left the tab strip with nothing selected while the
            // control was hidden.
            IsVisibleChanged += OnIsVisibleChanged;
        }

        /// <summary>
        /// Gets or sets the list of CAN modules.
        /// </summary>
        [Description("List of CAN Modules")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public ObservableCollection<CanBaseModule> Modules
        {
            get => (ObservableCollection<CanBaseModule>)GetValue(ModulesProperty);
            set => SetValue(ModulesProperty, value);
        }

        /// <summary>
        /// A static callback, as WPF metadata requires, so it recovers the instance from
        /// dependencyObject. The first two branches cast it directly, and the last uses a pattern
        /// match.
        /// </summary>
        private static void OnModulesPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is ObservableCollection<CanBaseModule> modules)
            {
                // Detaching from the old collection stops it from triggering rebuilds of this
                // control after the binding has moved to another list.
                modules.CollectionChanged -= ((ModulesControl)dependencyObject).OnModulesCollectionChanged;
            }

            if (e.NewValue is ObservableCollection<CanBaseModule> updatedModules)
            {
                updatedModules.CollectionChanged += ((ModulesControl)dependencyObject).OnModulesCollectionChanged;
            }

            if (dependencyObject is ModulesControl modulesControl)
            {
                // Runs even when the new value is null, which leaves only the fixed channel tabs.
                modulesControl.GenerateModuleTabs();
            }
        }

        /// <summary>
        /// Every kind of collection change, even a single add, causes a full rebuild rather than an
        /// incremental update.
        /// </summary>
        private void OnModulesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            GenerateModuleTabs();
        }

        /// <summary>
        /// Gets or sets the standard CAN channels.
        /// </summary>
        [Description("Standard CAN channels")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public StandardVBoxChannels StandardChannels
        {
            get => (StandardVBoxChannels)GetValue(StandardChannelsProperty);
            set => SetValue(StandardChannelsProperty, value);
        }

        /// <summary>
        /// Follows the same detach, attach and rebuild pattern as the module list, but rebuilds
        /// only the standard channels tab.
        /// </summary>
        private static void OnStandardChannelsPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is StandardVBoxChannels standardVBoxChannels)
            {
                // The old value's Channels is null-checked before detaching.
                if (standardVBoxChannels.Channels != null)
                {
                    standardVBoxChannels.Channels.CollectionChanged -= ((ModulesControl)dependencyObject).OnStandardChannelsCollectionChanged;
                }
            }

            if (e.NewValue is StandardVBoxChannels updatedStandardVBoxChannels)
            {
                updatedStandardVBoxChannels.Channels.CollectionChanged += ((ModulesControl)dependencyObject).OnStandardChannelsCollectionChanged;
            }

            if (dependencyObject is ModulesControl modulesControl)
            {
                modulesControl.CreateStandardChannelsTab();
            }
        }

        private void OnStandardChannelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CreateStandardChannelsTab();
        }

        /// <summary>
        /// Gets or sets the internal A/D channels.
        /// </summary>
        [Description("Internal A/D channels")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public InternalAnalogueToDigital InternalADChannels
        {
            get => (InternalAnalogueToDigital)GetValue(InternalADChannelsProperty);
            set => SetValue(InternalADChannelsProperty, value);
        }

        /// <summary>
        /// Rebuilding only the internal A/D tab keeps the user's position in the other tabs.
        /// </summary>
        private static void OnInternalADPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is InternalAnalogueToDigital internalAnalogueToDigital)
            {
                if (internalAnalogueToDigital.Channels != null)
                {
                    internalAnalogueToDigital.Channels.CollectionChanged -= ((ModulesControl)dependencyObject).OnInternalADCollectionChanged;
                }
            }

            if (e.NewValue is InternalAnalogueToDigital updatedInternalAnalogueToDigital)
            {
                // A value whose Channels is null still gets a tab, but later edits to its channels
                // will not refresh it.
                if (updatedInternalAnalogueToDigital.Channels != null)
                {
                    updatedInternalAnalogueToDigital.Channels.CollectionChanged += ((ModulesControl)dependencyObject).OnInternalADCollectionChanged;
                }
            }

            if (dependencyObject is ModulesControl modulesControl)
            {
                modulesControl.CreateInternalADTab();
            }
        }

        private void OnInternalADCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CreateInternalADTab();
        }

        /// <summary>
        /// Gets or sets the VCI channels.
        /// </summary>
        [Description("VCI channels for VBOX Micro")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public VbMicroVci VciChannels
        {
            get => (VbMicroVci)GetValue(VciChannelsProperty);
            set => SetValue(VciChannelsProperty, value);
        }

        /// <summary>
        /// Same pattern for the VCI channels. A null new value makes CreateVciTab remove the tab
        /// and add none.
        /// </summary>
        private static void OnVciChannelsPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is VbMicroVci vciChannelsList)
            {
                if (vciChannelsList.Channels != null)
                {
                    vciChannelsList.Channels.CollectionChanged -= ((ModulesControl)dependencyObject).OnVciChannelsCollectionChanged;
                }
            }

            if (e.NewValue is VbMicroVci updateVciChannelsList)
            {
                if (updateVciChannelsList.Channels != null)
                {
                    updateVciChannelsList.Channels.CollectionChanged += ((ModulesControl)dependencyObject).OnVciChannelsCollectionChanged;
                }
            }

            if (dependencyObject is ModulesControl modulesControl)
            {
                modulesControl.CreateVciTab();
            }
        }

        private void OnVciChannelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CreateVciTab();
        }

        /// <summary>
        /// Replaces the standard tab rather than updating it: any existing tab with this id is
        /// removed first, so repeated calls never leave duplicates.
        /// </summary>
        private void CreateStandardChannelsTab()
        {
            RemoveTab(standardChannelsTabId);
            // The page's inner TabControl is hidden and its TablessControl shown, so the channel
            // table fills the page without a second row of tabs.
            var standardChannels = new UnitTypeTabPage
            {
                Title = Properties.Resources.StandardChannels,
                TabControl = { Visibility = Visibility.Hidden },
                TablessControl = { Visibility = Visibility.Visible },
            };
            // GetModuleEditor(null) always falls through to a new ChannelTable, so this cast
            // holds; EditedModule is then replaced with the channel set.
            var standardChannelsEditor = (ChannelTable)GetModuleEditor(null);
            standardChannelsEditor.EditedModule = StandardChannels;
            standardChannels.TablessControl.Content = standardChannelsEditor;
            var standardChannelsTabItem = new TabItem
            {
                Tag = standardChannelsTabId,
                Header = Properties.Resources.Standard,
                Content = standardChannels
            };
            // Always goes first, so the other fixed tabs can position themselves relative to it.
            TabControl.Items.Insert(0, standardChannelsTabItem);
        }

        private void CreateInternalADTab()
        {
            RemoveTab(internalADChannelsTabId);

            // The old tab is removed before this check, so clearing the property removes the tab
            // entirely.
            if (InternalADChannels == null)
            {
                return;
            }

            var internalAD = new UnitTypeTabPage
            {
                Title = Properties.Resources.InternalADConverter,
                TabControl = { Visibility = Visibility.Hidden },
                TablessControl = { Visibility = Visibility.Visible }
            };
            var internalADEditor = (ChannelTable)GetModuleEditor(null);
            internalADEditor.EditedModule = InternalADChannels;
            internalAD.TablessControl.Content = internalADEditor;
            var internalADTabItem = new TabItem
            {
                Tag = internalADChannelsTabId,
                Header = Properties.Resources.InternalAD,
                Content = internalAD
            };
            // Placed directly after the standard tab. If no standard tab is found, GetTabIndex
            // returns -1, so -1 + 1 = 0 puts this tab first.
            TabControl.Items.Insert(GetTabIndex(standardChannelsTabId) + 1, internalADTabItem);
        }

        private void CreateVciTab()
        {
            RemoveTab(vciChannelsTabId);

            if (VciChannels == null)
            {
                return;
            }

            var vci = new UnitTypeTabPage
            {
                Title = Properties.Resources.CanVci,
                TabControl = { Visibility = Visibility.Hidden },
                TablessControl = { Visibility = Visibility.Visible }
            };
            var vciChannelsEditor = (ChannelTable)GetModuleEditor(null);
            vciChannelsEditor.EditedModule = VciChannels;
            vci.TablessControl.Content = vciChannelsEditor;
            var vciTabItem = new TabItem
            {
                Tag = vciChannelsTabId,
                Header = Properties.Resources.CanVci,
                Content = vci
            };
            // Inserting at the same slot as the A/D tab means the tab created last sits closer to
            // the standard tab. In a full rebuild, A/D goes to index 1, then VCI goes to index 1
            // and pushes A/D to 2, giving Standard, VCI, A/D.
            int standardChannelsTabIndex = GetTabIndex(standardChannelsTabId);
            TabControl.Items.Insert(standardChannelsTabIndex + 1, vciTabItem);
        }

        /// <summary>
        /// Discards every tab and rebuilds it. Tab order is: fixed channel tabs, internal group
        /// tabs sorted by tag, other found groups sorted by tag, and then at most one not-found
        /// group.
        /// </summary>
        private void GenerateModuleTabs()
        {
            // The index is saved only when tabs exist, one is selected and the module list is
            // null, so rebuilds with a live list keep the earlier saved value.
            if (TabControl.Items.Count > 0 && TabControl.SelectedIndex >= 0 && Modules == null)
            {
                selectedTabIndex = TabControl.SelectedIndex;
            }

            // Clearing first is why the three fixed tabs are recreated below, even though each of
            // them also removes its own old tab.
            TabControl.Items.Clear();
            CreateStandardChannelsTab();
            CreateInternalADTab();
            CreateVciTab();
            // With no module list, only the fixed channel tabs remain.
            if (Modules == null)
            {
                return;
            }

            // ToLookup groups the modules by UnitType and keeps the order in which each unit type
            // first appears. Each group can yield up to two group tabs, one for its internal
            // modules and one for the rest.
            var moduleGroups = Modules.ToLookup(m => m.UnitType);
            TabItem notFoundGroupTabItem = null;
            var internalGroupTabItems = new List<TabItem>();
            var extantGroupTabItems = new List<TabItem>();
            foreach (var moduleGroup in moduleGroups)
            {
                // Find the module definition from the group key
                var definition = Melmevo.Core.Modules.List.FirstOrDefault(md => md.UnitType == moduleGroup.Key);

                // Internal modules get their own group tab
                if (moduleGroup.Any(m => m.IsInternalModule))
                {
                    // These stay null when no definition matches the unit type, which gives a
                    // group tab with no header, title or tag.
                    string internalUnitTypeName = null;
                    object internalHeader = null;
                    string internalName = null;
                    if (definition != null)
                    {
                        // Every case sets the tag to "Internal " plus MelmevoName, so sorting
                        // stays consistent. Only the header and title vary: cases 11 and 35
                        // produce identical text, and case 43 uses the friendly name without a
                        // prefix.
                        switch (definition.UnitType)
                        {
                            case 27:
                                {
                                    internalUnitTypeName = $"Internal {definition.MelmevoName}";
                                    internalHeader = "Internal Slip Module";
                                    internalName = $"Internal {definition.UserFriendlyName}";
                                    break;
                                }
                            case 11:
                                {
                                    internalUnitTypeName = $"Internal {definition.MelmevoName}";
                                    internalHeader = "Internal VCI";
                                    internalName = "Internal Vehicle CAN Interface";
                                    break;
                                }
                            case 35:
                                {
                                    internalUnitTypeName = $"Internal {definition.MelmevoName}";
                                    internalHeader = "Internal VCI";
                                    internalName = "Internal Vehicle CAN Interface";
                                    break;
                                }
                            case 43:
                                {
                                    internalUnitTypeName = $"Internal {definition.MelmevoName}";
                                    internalHeader = definition.UserFriendlyName;
                                    internalName = definition.UserFriendlyName;
                                    break;
                                }
                            case 85:
                                {
                                    internalUnitTypeName = $"Internal {definition.MelmevoName}";
                                    internalHeader = "ADAS 1";
                                    internalName = definition.UserFriendlyName;
                                    break;
                                }
                            case 87:
                                {
                                    internalUnitTypeName = $"Internal {definition.MelmevoName}";
                                    internalHeader = "ADAS 2";
                                    internalName = definition.UserFriendlyName;
                                    break;
                                }
                            default:
                                {
                                    internalUnitTypeName = $"Internal {definition.MelmevoName}";
                                    internalHeader = $"Internal {definition.MelmevoName}";
                                    internalName = $"Internal {definition.UserFriendlyName}";
                                    break;
                                }
                        }
                    }
                    // The page's own TabControl holds one inner tab per module of this type.
                    var internalUnitTypeTab = new UnitTypeTabPage
                    {
                        Title = internalName
                    };
                    // Only the internal members of the group go here. The rest are handled by the
                    // branch below, so a mixed group produces two group tabs.
                    var internalModules = moduleGroup.Where(m => m.IsInternalModule);
                    foreach (var internalModule in internalModules)
                    {
                        // Each module gets a header built from its serial number and firmware, and
                        // an editor chosen by its unit type.
                        var tabItem = new TabItem
                        {
                            Header = GetModuleTabHeader(internalModule),
                            Content = GetModuleEditor(internalModule),
                        };
                        internalUnitTypeTab.TabControl.Items.Add(tabItem);
                    }
                    // The tag is both the sort key for internal group tabs and the identity of
                    // this group tab.
                    var internalGroupTabItem = new TabItem
                    {
                        Header = internalHeader,
                        Content = internalUnitTypeTab,
                        Tag = internalUnitTypeName
                    };
                    internalGroupTabItems.Add(internalGroupTabItem);
                }
                // Not an else: a group that holds both internal and non-internal modules passes
                // both checks.
                if (moduleGroup.Any(m => !m.IsInternalModule))
                {
                    string unitTypeName = null;
                    object header = null;
                    string name = null;
                    if (definition != null)
                    {
                        unitTypeName = definition.MelmevoName;
                        header = definition.MelmevoName;
                        name = definition.UserFriendlyName;
                    }
                    var unitTypeTab = new UnitTypeTabPage
                    {
                        Title = name
                    };
                    var nonInternalModules = moduleGroup.Where(m => !m.IsInternalModule);
                    foreach (var nonInternalModule in nonInternalModules)
                    {
                        var tabItem = new TabItem
                        {
                            Header = GetModuleTabHeader(nonInternalModule),
                            Content = GetModuleEditor(nonInternalModule),
                        };
                        unitTypeTab.TabControl.Items.Add(tabItem);
                    }
                    // The header is set below, because a not-found group shows a template instead
                    // of the definition name.
                    var groupTabItem = new TabItem
                    {
                        Content = unitTypeTab,
                        Tag = unitTypeName
                    };
                    // Not-found status is taken from the group's first module, which may be an
                    // internal one, rather than checked on every module.
                    if (moduleGroup.First().ModuleStatus == ModuleStatus.NotFound)
                    {
                        // FindResource throws if the key cannot be resolved; "as" leaves the
                        // template null if the resource is not a DataTemplate.
                        groupTabItem.HeaderTemplate = FindResource("NotFoundTabHeaderTemplate") as DataTemplate;
                        // Only one not-found group tab is kept, so a later not-found group
                        // replaces an earlier one, and only the last is added.
                        notFoundGroupTabItem = groupTabItem;
                    }
                    else
                    {
                        groupTabItem.Header = header;
                        extantGroupTabItems.Add(groupTabItem);
                    }
                }
            }

            // OrderBy uses the default string comparer and is stable, and null tags (groups with
            // no definition) sort first.
            foreach (var groupTabItem in internalGroupTabItems.OrderBy(t => t.Tag as string))
            {
                TabControl.Items.Add(groupTabItem);
            }

            foreach (var groupTabItem in extantGroupTabItems.OrderBy(t => t.Tag as string))
            {
                TabControl.Items.Add(groupTabItem);
            }

            if (notFoundGroupTabItem != null)
            {
                TabControl.Items.Add(notFoundGroupTabItem);
            }

            // Queued at DataBind priority instead of being set at once, so the selection is
            // applied after this rebuild returns and other queued higher-priority work has run.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                TabControl.SelectedIndex = selectedTabIndex;
            }), DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Builds a header such as "12345 - F/W 02.15", adding a four-digit revision for selected
        /// unit types. Only CanModule instances have firmware data, so other modules show just the
        /// serial number.
        /// </summary>
        private string GetModuleTabHeader(CanBaseModule module)
        {
            string tabHeader = $"{module.SerialNumber}";
            if (module is CanModule canModule)
            {
                // The whole part is ExtraData[0] and the hundredths are ExtraData[1]. For example,
                // 2 and 15 give 15 / 100 + 2 = 2.15, formatted as "02.15" with the current
                // culture's decimal separator. Indexes 0 to 3 must exist.
                double firmwareVersion = Convert.ToDouble(canModule.ExtraData[1]) / 100 + canModule.ExtraData[0];
                // The revision is ExtraData[2] as the high byte and ExtraData[3] as the low byte.
                // For example, 1 and 4 give 256 | 4 = 260, which the format below prints as
                // ".0260".
                int revision = Convert.ToInt16(canModule.ExtraData[2]) << 8 | canModule.ExtraData[3];
                tabHeader = string.Format("{0} - F/W {1:00.00}", tabHeader, firmwareVersion);
                // The revision is computed for every CanModule but appears only for these five
                // unit types, as in "12345 - F/W 02.15.0260".
                if (module.UnitType == 36 ||
                    module.UnitType == 40 ||
                    module.UnitType == 41 ||
                    module.UnitType == 43 ||
                    module.UnitType == 58)
                {
                    tabHeader = string.Format("{0}.{1:0000}", tabHeader, revision);
                }
            }
            return tabHeader;
        }

        /// <summary>
        /// Chooses an editor by unit type and falls back to a channel table. A null module always
        /// gets a ChannelTable with a null EditedModule, which the fixed channel tabs rely on.
        /// </summary>
        private static Control GetModuleEditor(CanBaseModule module)
        {
            Control moduleEditor = null;
            if (module != null)
            {
                // These four unit types get an MfdControl and type 30 gets a VBoxManagerControl.
                // Both receive the module through DataContext rather than through EditedModule.
                if (module.UnitType == 7 ||
                    module.UnitType == 18 ||
                    module.UnitType == 20 ||
                    module.UnitType == 44)
                {
                    moduleEditor = new MfdControl();
                    moduleEditor.DataContext = module;
                }
                else if (module.UnitType == 30)
                {
                    moduleEditor = new VBoxManagerControl();
                    moduleEditor.DataContext = module;
                }
            }

            // Covers a null module and every unit type not listed above.
            if (moduleEditor == null)
            {
                moduleEditor = new ChannelTable { EditedModule = module };
            }

            return moduleEditor;
        }

        /// <summary>
        /// Removes the first tab whose Tag is the same object as tabId. Cast&lt;TabItem&gt; assumes
        /// every item is a TabItem, which holds because this class adds only TabItems.
        /// </summary>
        private void RemoveTab(object tabId)
        {
            var tabItem = TabControl.Items.Cast<TabItem>().FirstOrDefault(t => t.Tag == tabId);
            if (tabItem != null)
            {
                TabControl.Items.Remove(tabItem);
            }
        }

        /// <summary>
        /// Returns -1 when no tab has that tag, which callers turn into insertion index 0.
        /// </summary>
        private int GetTabIndex(object tabId)
        {
            var tabItem = TabControl.Items.Cast<TabItem>().FirstOrDefault(t => t.Tag == tabId);
            if (tabItem != null)
            {
                return TabControl.Items.IndexOf(tabItem);
            }

            return -1;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reapplies the saved index only on becoming visible, when tabs exist and none is
            // selected; an existing selection is left alone.
            if ((bool)e.NewValue && TabControl.Items.Count > 0 && TabControl.SelectedIndex < 0)
            {
                TabControl.SelectedIndex = selectedTabIndex;
            }
        }
    }
}
