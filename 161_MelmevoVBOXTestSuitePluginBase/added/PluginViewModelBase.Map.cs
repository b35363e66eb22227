using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Media;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestSetupRibbonGroups;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// What the map, video and dashboard areas ask of the plug-in: its ribbon groups (gates, time
    /// events, its own commands for a tab), extra context-menu items of the graph and map, the
    /// vehicle outlines of the online session, and the refreshes that follow a redraw or a
    /// smoothing change.
    /// </summary>
    public abstract partial class PluginViewModelBase
    {
        private GateRibbonGroup gatesRibbonGroup;
        private TimeEventsRibbonGroup timeEventsRibbonGroup;

        /// <summary>The plug-in's gates group (one, moved between the tabs that show it).</summary>
        public GateRibbonGroup GatesRibbonGroup => gatesRibbonGroup ??= new GateRibbonGroup { DataContext = this };

        /// <summary>The plug-in's time events group (one, moved between the tabs that show it).</summary>
        public TimeEventsRibbonGroup TimeEventsRibbonGroup => timeEventsRibbonGroup ??= new TimeEventsRibbonGroup { DataContext = this };

        /// <summary>
        /// A group with a button for each of the plug-in's own commands on the tab; a button tells
        /// the plug-in's service which command was pressed.
        /// </summary>
        public PluginSpecificRibbonGroup PluginSpecificRibbonGroup(ePluginCommandTab tab)
        {
            var group = new PluginSpecificRibbonGroup { DataContext = this };
            foreach (var info in (PluginSpecificCommandInfos ?? Enumerable.Empty<PluginSpecificCommandInfo>()).Where(c => c.CommandTab == tab))
            {
                var button = new RibbonButton
                {
                    Label = info.Caption,
                    ToolTipTitle = info.ToolTip,
                    SmallImageSource = ToImage(info.SmallImage),
                    LargeImageSource = ToImage(info.LargeImage),
                };
                string key = info.Key;
                button.IsEnabled = GetService()?.CanEnablePluginSpecificCommand(this, key) ?? true;
                button.Click += (sender, e) => GetService()?.OnPressingPluginSpecificCommand(this, key);
                group.Items.Add(button);
            }

            return group;
        }

        /// <summary>The vehicle outlines (and colours) of the online session by vehicle ("main" for the session's own vehicle).</summary>
        public Dictionary<string, (List<VehiclePoint> vehiclePoints, Color? vehicleColour)> CurrentOnlineVehicleDimension => CurrentOnlineSessionData?.GetVehicleDrawingDetails();

        /// <summary>The map area was made (it is made when first shown): what binds to it is told.</summary>
        public void MapVMChanged()
        {
            RaisePropertyChanged(nameof(MapVM));
            RaisePropertyChanged(nameof(HasMap));
        }

        private static ImageSource ToImage(string image)
        {
            return string.IsNullOrEmpty(image) ? null : new System.Windows.Media.Imaging.BitmapImage(new System.Uri(image, System.UriKind.RelativeOrAbsolute));
        }
    }
}
