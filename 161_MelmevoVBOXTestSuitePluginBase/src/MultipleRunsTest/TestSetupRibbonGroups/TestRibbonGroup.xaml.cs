/*
 * Adds extra items from the view model to a ribbon group's export menu and keeps their headers in
 * the current UI culture. The first time the DataContext becomes a PluginViewModelBase with
 * additional export items, a separator and one menu item per entry are appended. Each item is
 * bound to the view model's shared export command, with the entry's key as the parameter. Each
 * item is kept together with its info and resource manager. OnUICultureChanged is registered with
 * the weak messenger at that same moment, and it re-reads the headers whenever a culture change
 * message arrives.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using CommunityToolkit.Mvvm.Messaging;
using Infralution.Localization.Wpf;
using Melmevo.VBOXTestSuite.PluginBase.Messages;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestSetupRibbonGroups
{
    /// <summary>
    /// Interaction logic for TestRibbonGroup.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "SA1600:ElementsMustBeDocumented", Justification = "Temp")]
    public partial class TestRibbonGroup : RibbonGroup
    {
        /// <summary>
        /// Stays null until the items are built; once it is set, the items are never added again.
        /// </summary>
        private List<(RibbonMenuItem MenuItem, ExportMenuItemInfo RibbonMenuInfo, ResourceManager ResourceManager)> _additionalExportItems;

        public TestRibbonGroup()
        {
            InitializeComponent();

            this.DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_additionalExportItems != null)
            {
                return;
            }

            // Set up the additional export menus. This is called repeatedly whenever the DataContext is changed and we
            // only need to do this once.
            if (e.NewValue is PluginViewModelBase viewModel && viewModel.AdditionalExportMenuItems != null)
            {
                _additionalExportItems = new List<(RibbonMenuItem MenuItem, ExportMenuItemInfo RibbonMenuInfo, ResourceManager ResourceManager)>();

                // The separator sets the added entries apart from any items already in the menu.
                ExportMenuButton.Items.Add(new RibbonSeparator());

                foreach (var exportMenuItemInfo in viewModel.AdditionalExportMenuItems)
                {
                    // The header text comes from the entry's named resx in the assembly of its
                    // resource type.
                    var resourceManager = new ResourceManager(exportMenuItemInfo.ResxName, exportMenuItemInfo.ResourceType.Assembly);

                    var item = new RibbonMenuItem
                    {
                        Header = resourceManager.GetString(exportMenuItemInfo.ResourceKey, CultureManager.UICulture),
                        Command = viewModel.AdditionalExportCommand,
                        CommandParameter = exportMenuItemInfo.Key
                    };

                    // The resource manager is stored so headers can be looked up again later
                    // without building it anew.
                    _additionalExportItems.Add((item, exportMenuItemInfo, resourceManager));

                    ExportMenuButton.Items.Add(item);
                }

                // Register this for UI culture change notifications. We don't need to unregister this message.
                WeakReferenceMessenger.Default.Register<UICultureChangedMessage>(this, OnUICultureChanged);
            }
        }

        private void OnUICultureChanged(object recipient, UICultureChangedMessage message)
        {
            if (_additionalExportItems == null)
            {
                return;
            }

            foreach (var (menuItem, exportMenuInfo, resourceManager) in _additionalExportItems)
            {
                // Only the header text changes; the command and parameter stay as they were.
                menuItem.Header = resourceManager.GetString(exportMenuInfo.ResourceKey, CultureManager.UICulture);
            }
        }
    }
}
