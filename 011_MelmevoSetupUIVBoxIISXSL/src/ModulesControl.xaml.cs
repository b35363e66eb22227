/*
 * Builds and maintains the tab strip of a WPF control that shows one editor per module or channel
 * set. Five dependency properties are bound in the constructor to paths under the DataContext's
 * Module object. Each property's change callback moves the CollectionChanged subscription from the
 * old collection to the new one and then rebuilds tabs. A change to either module list rebuilds
 * every tab through GenerateTabs, while a change to the standard, internal A/D or VCI channels
 * replaces only that tab, which is found by its string Tag. Editors come from GetModuleEditor,
 * which picks a control by unit type, and the last selected tab index is kept in a field and
 * reapplied after rebuilds and when the control becomes visible.
 */
namespace Melmevo.SetupUI.VBoxII_SXSL
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;
  using System.Windows.Threading;
  using Melmevo.Core;
  using Melmevo.Setup.ModulesBase;
  using Melmevo.VBox.Setup;
  using Melmevo.SetupUI.VBoxII_SXSL.Properties;

  /// <summary>
  /// Interaction logic for ModulesControl.xaml
  /// </summary>
  public partial class ModulesControl : System.Windows.Controls.UserControl
  {
    /// <summary>
    /// AdasModules and Modules share one change callback, so replacing either collection rebuilds
    /// every tab.
    /// </summary>
    public static readonly DependencyProperty AdasModulesProperty = DependencyProperty.Register("AdasModules", typeof(ObservableCollection<CanBaseModule>), typeof(ModulesControl), new FrameworkPropertyMetadata((ObservableCollection<CanBaseModule>)null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnModulesPropertyChanged)));
    public static readonly DependencyProperty ModulesProperty = DependencyProperty.Register("Modules", typeof(ObservableCollection<CanBaseModule>), typeof(ModulesControl), new FrameworkPropertyMetadata((ObservableCollection<CanBaseModule>)null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnModulesPropertyChanged)));
    /// <summary>
    /// Unlike the two module lists, these three properties each rebuild only their own tab when
    /// they change.
    /// </summary>
    public static readonly DependencyProperty StandardChannelsProperty = DependencyProperty.Register("StandardChannels", typeof(StandardVBoxChannels), typeof(ModulesControl), new FrameworkPropertyMetadata((StandardVBoxChannels)null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnStandardChannelsPropertyChanged)));
    public static readonly DependencyProperty InternalADChannelsProperty = DependencyProperty.Register("InternalADChannels", typeof(InternalAnalogueToDigital), typeof(ModulesControl), new FrameworkPropertyMetadata((InternalAnalogueToDigital)null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnInternalADPropertyChanged)));
    public static readonly DependencyProperty VciChannelsProperty = DependencyProperty.Register("VciChannels", typeof(VbMicroVci), typeof(ModulesControl), new FrameworkPropertyMetadata((VbMicroVci)null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnVciChannelsPropertyChanged)));
    private const string standardChannelsTabId = "Standard";
    private const string internalADChannelsTabId = "InternalAD";
    private const string vciChannelsTabId = "InternalVci";
    /// <summary>
    /// Tab index to reselect after a rebuild and when the control becomes visible; the default 0
    /// selects the first tab, which GenerateTabs makes the Standard tab.
    /// </summary>
    private int selectedTabIndex = 0;

    public ModulesControl()
    {
      this.InitializeComponent();
      // The bindings set no Source, so each path resolves against the control's DataContext; if a
      // path cannot be resolved, the property keeps its null default.
      Binding adasModulesBinding = new Binding("Module.Adas.Modules");
      this.SetBinding(ModulesControl.AdasModulesProperty, (BindingBase)adasModulesBinding);
      Binding modulesBinding = new Binding("Module.CanModules.Modules");
      this.SetBinding(ModulesControl.ModulesProperty, (BindingBase)modulesBinding);
      Binding standardChannelsBinding = new Binding("Module.StandardChannels");
      this.SetBinding(ModulesControl.StandardChannelsProperty, (BindingBase)standardChannelsBinding);
      Binding internalADBinding = new Binding("Module.InternalAnalogueToDigital");
      this.SetBinding(ModulesControl.InternalADChannelsProperty, (BindingBase)internalADBinding);
      Binding vciChannelsBinding = new Binding("Module.Vci");
      this.SetBinding(ModulesControl.VciChannelsProperty, (BindingBase)vciChannelsBinding);
      this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.OnIsVisibleChanged);
    }

    [Description("List of ADAS Modules")]
    [Category("Data")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ObservableCollection<CanBaseModule> AdasModules
    {
      get
      {
        return (ObservableCollection<CanBaseModule>)this.GetValue(ModulesControl.AdasModulesProperty);
      }
      set
      {
        this.SetValue(ModulesControl.AdasModulesProperty, (object)value);
      }
    }

    [Description("List of CAN Modules")]
    [Category("Data")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ObservableCollection<CanBaseModule> Modules
    {
      get
      {
        return (ObservableCollection<CanBaseModule>)this.GetValue(ModulesControl.ModulesProperty);
      }
      set
      {
        this.SetValue(ModulesControl.ModulesProperty, (object)value);
      }
    }

    /// <summary>
    /// Unsubscribing the old collection stops a replaced list from still rebuilding this control.
    /// The rebuild runs even when the new value is null, which leaves no module tabs for that list.
    /// </summary>
    private static void OnModulesPropertyChanged(
      DependencyObject dependencyObject,
      DependencyPropertyChangedEventArgs e)
    {
      ObservableCollection<CanBaseModule> oldValue = e.OldValue as ObservableCollection<CanBaseModule>;
      ObservableCollection<CanBaseModule> newValue = e.NewValue as ObservableCollection<CanBaseModule>;
      if (!(dependencyObject is ModulesControl modulesControl))
        return;
      if (oldValue != null)
        oldValue.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(modulesControl.OnModulesCollectionChanged);
      if (newValue != null)
        newValue.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(modulesControl.OnModulesCollectionChanged);
      modulesControl.GenerateTabs();
    }

    /// <summary>
    /// Any add, remove, replace or reset in either module list rebuilds all tabs, not just the
    /// affected group.
    /// </summary>
    private void OnModulesCollectionChanged(
      object sender,
      System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      this.GenerateTabs();
    }

    [Description("Standard CAN channels")]
    [Category("Data")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public StandardVBoxChannels StandardChannels
    {
      get
      {
        return (StandardVBoxChannels)this.GetValue(ModulesControl.StandardChannelsProperty);
      }
      set
      {
        this.SetValue(ModulesControl.StandardChannelsProperty, (object)value);
      }
    }

    private static void OnStandardChannelsPropertyChanged(
      DependencyObject dependencyObject,
      DependencyPropertyChangedEventArgs e)
    {
      // Only the Channels collection of the object is watched, so in this control only the
      // property being replaced or its Channels collection changing rebuilds the tab.
      if (!(dependencyObject is ModulesControl modulesControl))
        return;
      StandardVBoxChannels oldValue = e.OldValue as StandardVBoxChannels;
      if (oldValue != null && oldValue.Channels != null)
        oldValue.Channels.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(modulesControl.OnStandardChannelsCollectionChanged);
      StandardVBoxChannels newValue = e.NewValue as StandardVBoxChannels;
      if (newValue != null && newValue.Channels != null)
        newValue.Channels.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(modulesControl.OnStandardChannelsCollectionChanged);
      // Runs even when the new value is null; the Standard tab is still recreated in that case.
      modulesControl.CreateStandardChannelsTab();
    }

    private void OnStandardChannelsCollectionChanged(
      object sender,
      System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      this.CreateStandardChannelsTab();
    }

    [Description("Internal A/D channels")]
    [Category("Data")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public InternalAnalogueToDigital InternalADChannels
    {
      get
      {
        return (InternalAnalogueToDigital)this.GetValue(ModulesControl.InternalADChannelsProperty);
      }
      set
      {
        this.SetValue(ModulesControl.InternalADChannelsProperty, (object)value);
      }
    }

    private static void OnInternalADPropertyChanged(
      DependencyObject dependencyObject,
      DependencyPropertyChangedEventArgs e)
    {
      if (!(dependencyObject is ModulesControl modulesControl))
        return;
      InternalAnalogueToDigital oldValue = e.OldValue as InternalAnalogueToDigital;
      if (oldValue != null && oldValue.Channels != null)
        oldValue.Channels.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(modulesControl.OnInternalADCollectionChanged);
      if (e.NewValue is InternalAnalogueToDigital newValue && newValue.Channels != null)
        newValue.Channels.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(modulesControl.OnInternalADCollectionChanged);
      modulesControl.CreateInternalADTab();
    }

    private void OnInternalADCollectionChanged(
      object sender,
      System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      this.CreateInternalADTab();
    }

    [Description("VCI channels for VBOX Micro")]
    [Category("Data")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public VbMicroVci VciChannels
    {
      get
      {
        return (VbMicroVci)this.GetValue(ModulesControl.VciChannelsProperty);
      }
      set
      {
        this.SetValue(ModulesControl.VciChannelsProperty, (object)value);
      }
    }

    private static void OnVciChannelsPropertyChanged(
      DependencyObject dependencyObject,
      DependencyPropertyChangedEventArgs e)
    {
      if (!(dependencyObject is ModulesControl modulesControl))
        return;
      VbMicroVci oldValue = e.OldValue as VbMicroVci;
      if (oldValue != null && oldValue.Channels != null)
        oldValue.Channels.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(modulesControl.OnVciChannelsCollectionChanged);
      if (e.NewValue is VbMicroVci newValue && newValue.Channels != null)
        newValue.Channels.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(modulesControl.OnVciChannelsCollectionChanged);
      modulesControl.CreateVciTab();
    }

    private void OnVciChannelsCollectionChanged(
      object sender,
      System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      this.CreateVciTab();
    }

    /// <summary>
    /// The Standard tab is created even when StandardChannels is null and is always inserted at
    /// index 0. GetModuleEditor(null) falls through to a new ChannelTable, so the pattern check
    /// passes, and its null EditedModule is then replaced.
    /// </summary>
    private void CreateStandardChannelsTab()
    {
      // RemoveTab compares Tag by reference; identical C# string literals are interned, so this
      // "Standard" matches the Tag set below.
      this.RemoveTab((object)"Standard");
      UnitTypeTabPage unitTypeTabPage = new UnitTypeTabPage();
      unitTypeTabPage.Title = Properties.Resources.StandardChannels;
      // A single editor is shown, so the page's inner TabControl is hidden and its TablessControl
      // hosts the editor directly.
      unitTypeTabPage.TabControl.Visibility = Visibility.Hidden;
      unitTypeTabPage.TablessControl.Visibility = Visibility.Visible;
      if (!(ModulesControl.GetModuleEditor((CanBaseModule)null) is ChannelTable moduleEditor))
        return;
      moduleEditor.EditedModule = this.StandardChannels;
      unitTypeTabPage.TablessControl.Content = (object)moduleEditor;
      TabItem newItem = new TabItem();
      newItem.Tag = (object)"Standard";
      newItem.Header = (object)Properties.Resources.Standard;
      newItem.Content = (object)unitTypeTabPage;
      this.TabControl.Items.Insert(0, (object)newItem);
    }

    private void CreateInternalADTab()
    {
      this.RemoveTab((object)"InternalAD");
      // Unlike the Standard tab, this tab is removed and not recreated when the property is null.
      if (this.InternalADChannels == null)
        return;
      UnitTypeTabPage unitTypeTabPage = new UnitTypeTabPage();
      unitTypeTabPage.Title = Properties.Resources.InternalADConverter;
      unitTypeTabPage.TabControl.Visibility = Visibility.Hidden;
      unitTypeTabPage.TablessControl.Visibility = Visibility.Visible;
      if (!(ModulesControl.GetModuleEditor((CanBaseModule)null) is ChannelTable moduleEditor))
        return;
      moduleEditor.EditedModule = this.InternalADChannels;
      unitTypeTabPage.TablessControl.Content = (object)moduleEditor;
      TabItem tabItem = new TabItem();
      tabItem.Tag = (object)"InternalAD";
      tabItem.Header = (object)Properties.Resources.InternalAD;
      tabItem.Content = (object)unitTypeTabPage;
      // Goes directly after the Standard tab; GetTabIndex returns -1 when Standard is absent,
      // giving index 0. With Standard at 0, the tab lands at 1.
      this.TabControl.Items.Insert(this.GetTabIndex((object)"Standard") + 1, (object)tabItem);
    }

    private void CreateVciTab()
    {
      this.RemoveTab((object)"InternalVci");
      if (this.VciChannels == null)
        return;
      UnitTypeTabPage unitTypeTabPage = new UnitTypeTabPage();
      unitTypeTabPage.Title = Properties.Resources.CanVci;
      unitTypeTabPage.TabControl.Visibility = Visibility.Hidden;
      unitTypeTabPage.TablessControl.Visibility = Visibility.Visible;
      if (!(ModulesControl.GetModuleEditor((CanBaseModule)null) is ChannelTable moduleEditor))
        return;
      moduleEditor.EditedModule = this.VciChannels;
      unitTypeTabPage.TablessControl.Content = (object)moduleEditor;
      TabItem tabItem = new TabItem();
      tabItem.Tag = (object)"InternalVci";
      tabItem.Header = (object)Properties.Resources.CanVci;
      tabItem.Content = (object)unitTypeTabPage;
      int tabIndex = this.GetTabIndex((object)"Standard");
      // Also inserted directly after Standard. GenerateTabs creates VCI first and A/D second, so
      // A/D pushes VCI back to give Standard, A/D, VCI; a later VCI-only rebuild puts VCI before
      // A/D instead.
      this.TabControl.Items.Insert(tabIndex + 1, (object)tabItem);
    }

    /// <summary>
    /// Produces at most one outer tab, tagged "ADAS", holding one inner tab per ADAS module; a null
    /// or empty list gives an empty list.
    /// </summary>
    private void CreateAdasTab(out List<TabItem> adasTabs)
    {
      adasTabs = new List<TabItem>();
      if (this.AdasModules == null || this.AdasModules.Count == 0)
        return;
      UnitTypeTabPage unitTypeTabPage = new UnitTypeTabPage();
      unitTypeTabPage.Title = "ADAS";
      string tag = null;
      object header = null;
      // The typed foreach casts each element to AdasModule, so any other module type in this
      // collection throws InvalidCastException.
      foreach (AdasModule adasModule in this.AdasModules)
      {
        tag = "ADAS";
        header = (object)tag;
        unitTypeTabPage.TabControl.Items.Add((object)new TabItem()
        {
          Header = (object)adasModule.Name,
          Content = (object)ModulesControl.GetModuleEditor((CanBaseModule)adasModule)
        });
      }
      adasTabs.Add(new TabItem()
      {
        Content = (object)unitTypeTabPage,
        Tag = (object)tag,
        Header = header
      });
    }

    /// <summary>
    /// Groups the Modules list by unit type, separately for internal and external modules, and
    /// builds one outer tab per group whose page holds an inner tab per module of that group.
    /// </summary>
    private void CreateModuleTabs(
      out List<TabItem> internalModuleTabs,
      out List<TabItem> externalModuleTabs,
      out TabItem notFoundTab)
    {
      notFoundTab = (TabItem)null;
      internalModuleTabs = new List<TabItem>();
      externalModuleTabs = new List<TabItem>();
      if (this.Modules == null)
        return;
      List<CanBaseModule> internalModuleGroups = new List<CanBaseModule>();
      List<CanBaseModule> externalModuleGroups = new List<CanBaseModule>();
      foreach (CanBaseModule module in (Collection<CanBaseModule>)this.Modules)
      {
        bool isNewGroup = true;
        // Modules of unit type 30 get no tab from this method.
        if (module.UnitType != (byte)30)
        {
          // Null when no definition has this unit type; the default case and the external branch
          // below allow for that.
          ModuleDefinition moduleDefinition = Melmevo.Core.Modules.List.FirstOrDefault<ModuleDefinition>(md => (int)md.UnitType == (int)module.UnitType);
          if (module.IsInternalModule)
          {
            string internalTag;
            object internalHeader;
            string internalTitle;
            switch (module.UnitType)
            {
              case 27:
                // A group is new only for the first internal module of its unit type; later
                // modules of that type were already added to that group's page.
                isNewGroup = internalModuleGroups.FirstOrDefault<CanBaseModule>(m => (int) m.UnitType == (int) module.UnitType) == null;
                internalTag = "Internal " + moduleDefinition.MelmevoName;
                internalHeader = (object) "Internal Slip Module";
                internalTitle = "Internal " + moduleDefinition.UserFriendlyName;
                break;
              case 11:
              case 35:
                isNewGroup = internalModuleGroups.FirstOrDefault<CanBaseModule>(m => (int) m.UnitType == (int) module.UnitType) == null;
                // Unit types 11 and 35 share tag, header and title but form separate groups, so
                // having both yields two tabs with the same "Internal VCI" header.
                internalTag = "Internal VCI";
                internalHeader = (object) "Internal VCI";
                internalTitle = "Internal Vehicle CAN Interface";
                break;
              case 85:
                isNewGroup = internalModuleGroups.FirstOrDefault<CanBaseModule>(m => (int) m.UnitType == (int) module.UnitType) == null;
                internalTag = string.Format("{0} {1}", (object) Properties.Resources.Internal, (object) moduleDefinition.MelmevoName);
                internalHeader = (object) "ADAS 1";
                internalTitle = moduleDefinition.UserFriendlyName;
                break;
              case 87:
                isNewGroup = internalModuleGroups.FirstOrDefault<CanBaseModule>(m => (int) m.UnitType == (int) module.UnitType) == null;
                internalTag = string.Format("{0} {1}", (object) Properties.Resources.Internal, (object) moduleDefinition.MelmevoName);
                internalHeader = (object) "ADAS 2";
                internalTitle = moduleDefinition.UserFriendlyName;
                break;
              default:
                isNewGroup = internalModuleGroups.FirstOrDefault<CanBaseModule>(m => (int) m.UnitType == (int) module.UnitType) == null;
                internalTag = string.Format("{0} {1}", (object) Properties.Resources.Internal, (object) moduleDefinition?.MelmevoName);
                internalHeader = (object) internalTag;
                internalTitle = internalTag;
                break;
            }
            // The page for a group is filled in one pass from the whole Modules list, so the
            // modules that follow in the outer loop only mark the group as already seen.
            if (isNewGroup)
            {
              internalModuleGroups.Add(module);
              UnitTypeTabPage unitTypeTabPage = new UnitTypeTabPage();
              unitTypeTabPage.Title = internalTitle;
              // The typed foreach casts each matching module to CanModule.
              foreach (CanModule internalModule in this.Modules.Where<CanBaseModule>(m => (int) m.UnitType == (int) module.UnitType && m.IsInternalModule))
              {
                // For unit type 101, only modules whose SubType equals that of the group's first
                // module get an inner tab; for every other type, all internal modules of the type
                // are listed.
                if (internalModule.UnitType != (byte) 101 || (int) internalModule.SubType == (int) module.SubType)
                  unitTypeTabPage.TabControl.Items.Add((object) new TabItem()
                  {
                    Header = (object) this.GetModuleTabHeader((CanBaseModule) internalModule),
                    Content = (object) ModulesControl.GetModuleEditor((CanBaseModule) internalModule)
                  });
              }
              internalModuleTabs.Add(new TabItem()
              {
                Header = internalHeader,
                Content = (object) unitTypeTabPage,
                Tag = (object) internalTag
              });
            }
          }
          if (!module.IsInternalModule)
          {
            string tag;
            object header;
            string title;
            if (moduleDefinition != null)
            {
              // External modules are grouped by unit type the same way, and their tag and title
              // come from the shared display-name helper.
              isNewGroup = externalModuleGroups.FirstOrDefault<CanBaseModule>(m => (int) m.UnitType == (int) module.UnitType) == null;
              Melmevo.VBox.Setup.MelmevoModule.GetExternalModuleDisplayName(moduleDefinition, out tag, out title);
              header = (object) tag;
            }
            else
            {
              // With no definition, isNewGroup keeps its initial true, so each such module makes
              // its own tab listing every external module of its unit type, with null tag, header
              // and title.
              tag = (string) null;
              header = null;
              title = (string) null;
            }
            if (isNewGroup)
            {
              externalModuleGroups.Add(module);
              UnitTypeTabPage unitTypeTabPage = new UnitTypeTabPage();
              unitTypeTabPage.Title = title;
              foreach (CanBaseModule externalModule in this.Modules.Where<CanBaseModule>(m => (int) m.UnitType == (int) module.UnitType && !m.IsInternalModule))
                unitTypeTabPage.TabControl.Items.Add((object) new TabItem()
                {
                  Header = (object) this.GetModuleTabHeader(externalModule),
                  Content = (object) ModulesControl.GetModuleEditor(externalModule)
                });
              TabItem moduleTab = new TabItem();
              moduleTab.Content = (object) unitTypeTabPage;
              moduleTab.Tag = (object) tag;
              // The status of the group's first module decides the outcome. A not-found group gets
              // its header from the template resource instead of Header, and it is not added to
              // the external list; if several groups are not found, notFoundTab keeps only the
              // last one. FindResource throws if the template key cannot be found.
              if (module.ModuleStatus == ModuleStatus.NotFound)
              {
                moduleTab.HeaderTemplate = this.FindResource((object) "NotFoundTabHeaderTemplate") as DataTemplate;
                notFoundTab = moduleTab;
              }
              else
              {
                moduleTab.Header = header;
                externalModuleTabs.Add(moduleTab);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Rebuilds every tab from scratch. The order is Standard first, then internal AD, then VCI,
    /// then internal groups, external groups and ADAS, each sorted by tag, with the not-found tab
    /// always last.
    /// </summary>
    private void GenerateTabs()
    {
      // The current selection is saved only when Modules is null; otherwise selectedTabIndex keeps
      // its earlier value.
      if (this.TabControl.Items.Count > 0 && this.TabControl.SelectedIndex >= 0 && this.Modules == null)
        this.selectedTabIndex = this.TabControl.SelectedIndex;
      // Clearing first means the Remove calls inside the Create methods find nothing, and the
      // fixed tabs are rebuilt from an empty strip.
      this.TabControl.Items.Clear();
      this.CreateStandardChannelsTab();
      this.CreateVciTab();
      this.CreateInternalADTab();
      this.CreateModuleTabs(out List<TabItem> internalModuleTabs, out List<TabItem> externalModuleTabs, out TabItem notFoundTab);
      this.CreateAdasTab(out List<TabItem> adasTabs);
      // OrderBy is stable and uses the default string comparer, which puts null tags first; tags
      // "B" and "A" end up as A, then B, after the fixed tabs.
      foreach (TabItem tabItem in internalModuleTabs.OrderBy<TabItem, string>(t => t.Tag as string))
        this.TabControl.Items.Add((object)tabItem);
      foreach (TabItem tabItem in externalModuleTabs.OrderBy<TabItem, string>(t => t.Tag as string))
        this.TabControl.Items.Add((object)tabItem);
      foreach (TabItem tabItem in adasTabs.OrderBy<TabItem, string>(t => t.Tag as string))
        this.TabControl.Items.Add((object)tabItem);
      if (notFoundTab != null)
        this.TabControl.Items.Add((object)notFoundTab);
      // The selection is queued at DataBind priority, so it is applied only after this rebuild has
      // returned. The index refers to a position in the new tab list, so it can land on a
      // different tab if the tabs changed.
      this.Dispatcher.BeginInvoke((Delegate)new Action(() => this.TabControl.SelectedIndex = this.selectedTabIndex), DispatcherPriority.DataBind, new object[0]);
    }

    /// <summary>
    /// Builds a header from the serial number, or from a resource text for unit type 1, plus a
    /// firmware version when the module carries at least four ExtraData entries.
    /// </summary>
    private string GetModuleTabHeader(CanBaseModule module)
    {
      string str;
      switch (module.UnitType)
      {
        case 1:
          str = Properties.Resources.VBOX;
          break;
        default:
          str = module.SerialNumber.ToString();
          break;
      }
      if (module is CanModule canModule && (canModule.ExtraData?.Count ?? 0) >= 4)
      {
        // Entry 0 is the whole part and entry 1 hundredths: ExtraData {2, 15, …} gives 2.15,
        // formatted "00.00" as "02.15".
        double num = (double)Convert.ToDouble((object)canModule.ExtraData[1]) / 100.0 + (double)canModule.ExtraData[0];
        // Entries 2 and 3 form a 16-bit value: {…, 0, 7} gives 7, and {…, 1, 2} gives 258.
        int sub = (int)Convert.ToInt16((object)canModule.ExtraData[2]) << 8 | (int)canModule.ExtraData[3];
        str = string.Format(string.Format("{0} - F/W {1:00.00}", (object)str, (object)num));
        // Only these unit types add the four-digit value, for example "12345 - F/W 02.15.0007".
        if (module.UnitType == (byte)36 || module.UnitType == (byte)40 || (module.UnitType == (byte)41 || module.UnitType == (byte)43) || module.UnitType == (byte)58)
          str = string.Format("{0}.{1:0000}", (object)str, (object)sub);
      }
      return str;
    }

    /// <summary>
    /// Unit types 7, 18, 64 and 44 get an MfdControl and unit type 30 gets a VBoxManagerControl,
    /// both with the module as DataContext; every other case, including null and AdasModule, gets a
    /// ChannelTable editing the module.
    /// </summary>
    private static System.Windows.Controls.Control GetModuleEditor(CanBaseModule module)
    {
      Control control = null;
      if (module != null && !(module is AdasModule))
      {
        if (module.UnitType == (byte)7 || module.UnitType == (byte)18 || (module.UnitType == (byte)64 || module.UnitType == (byte)44))
        {
          control = (Control)new Melmevo.SetupUI.VBoxII_SXSL.MfdControl();
          control.DataContext = (object)module;
        }
        else if (module.UnitType == (byte)30)
        {
          control = (Control)new Melmevo.SetupUI.VBoxII_SXSL.VBoxManagerControl();
          control.DataContext = (object)module;
        }
      }
      // Fallback for null, ADAS and unlisted unit types; for null the caller sets EditedModule
      // afterwards.
      if (control == null)
      {
        ChannelTable channelTable = new ChannelTable();
        channelTable.EditedModule = (BaseModule)module;
        control = (Control)channelTable;
      }
      return control;
    }

    /// <summary>
    /// Removes only the first tab whose Tag is the same object as tabId. Cast throws if the strip
    /// holds any item that is not a TabItem.
    /// </summary>
    private void RemoveTab(object tabId)
    {
      TabItem tabItem = this.TabControl.Items.Cast<TabItem>().FirstOrDefault<TabItem>(t => t.Tag == tabId);
      if (tabItem == null)
        return;
      this.TabControl.Items.Remove((object)tabItem);
    }

    /// <summary>
    /// Returns -1 when no tab has this Tag, which callers turn into insertion index 0.
    /// </summary>
    private int GetTabIndex(object tabId)
    {
      TabItem tabItem = this.TabControl.Items.Cast<TabItem>().FirstOrDefault<TabItem>(t => t.Tag == tabId);
      return tabItem != null ? this.TabControl.Items.IndexOf((object)tabItem) : -1;
    }

    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Acts only when the control becomes visible, has tabs, and has no current selection; in
      // that case the saved index is reapplied.
      if (!(bool)e.NewValue || this.TabControl.Items.Count <= 0 || this.TabControl.SelectedIndex >= 0)
        return;
      this.TabControl.SelectedIndex = this.selectedTabIndex;
    }
  }
}
