/*
 * Menu entry for adding a calculated column: its caption is the localised word for calculated plus
 * an ellipsis, and it is listed under the Columns group of the Test master group.
 */
using System.Collections.Generic;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

public class CalculatedColumnMenuItem : IChannelDropDownItem, IChannelOrganiserItem
{
	public CalculatedColumnMenuItem()
	{}

	public string Caption => PluginBase.Properties.Resources.Calculated + "...";

	string IChannelDropDownItem.Description => Caption;
	List<string> IChannelOrganiserItem.SearchTexts => new List<string>() { Caption };

    int IChannelOrganiserItem.GroupSortOrder => 1;
    string IChannelOrganiserItem.GroupCaption => PluginBase.Properties.Resources.Columns;

    int IChannelOrganiserItem.MasterGroupSortOrder => 500;
    string IChannelOrganiserItem.MasterGroupCaption => PluginBase.Properties.Resources.Test;
}
