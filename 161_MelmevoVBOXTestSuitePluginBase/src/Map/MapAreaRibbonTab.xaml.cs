/*
 * Ribbon tab for the map view that, whenever its data context becomes a PluginViewModelBase,
 * replaces its gates group and its plugin-specific command group with the model's current ones.
 * Groups of those types already present are removed first, so repeated context changes leave one
 * of each at most.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Melmevo.Core;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestSetupRibbonGroups;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
	/// <summary>
	/// Interaction logic for MapAreaRibbonTab.xaml
	/// </summary>
	internal partial class MapAreaRibbonTab : RibbonTab
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MapAreaRibbonTab"/> class.
		/// </summary>
		public MapAreaRibbonTab()
		{
			this.InitializeComponent();
			this.DataContextChanged += MapAreaRibbonTab_DataContextChanged;
		}

		private void MapAreaRibbonTab_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (DataContext is PluginViewModelBase model)
			{
				var originalGatesTab = Items.Cast<RibbonGroup>().FirstOrDefault(c => c is GateRibbonGroup);
				if (originalGatesTab is not null)
				{
					Items.Remove(originalGatesTab);
				}

				var gates = model.GatesRibbonGroup;
				if (gates is not null && !model.HideGatesFromRibbon)
				{
					// Placed before the last group, so the tab's final group keeps its end
					// position; it is skipped when the model asks to hide gates.
					Items.Insert(Items.Count - 1, gates);
				}

				var originalPluginSpecificSessionCommands = Items.Cast<RibbonGroup>().FirstOrDefault(c => c is PluginSpecificRibbonGroup);
				if (originalPluginSpecificSessionCommands != null)
				{
					Items.Remove(originalPluginSpecificSessionCommands);
				}

				if (model.PluginSpecificCommandInfos != null)
				{
					// The Map value selects the commands for this tab; a null or empty group is
					// not added.
					var pluginSpecificSessionCommands = model.PluginSpecificRibbonGroup(ePluginCommandTab.Map);
					if (pluginSpecificSessionCommands is not null && pluginSpecificSessionCommands.Items.Count != 0)
					{
						// Placed two from the end after the gates step, e.g. groups A,B,C become
						// A,B,Gates,C and then A,B,Plugin,Gates,C.
						Items.Insert(Items.Count - 2, pluginSpecificSessionCommands);
					}
				}
			}
		}
	}
}
