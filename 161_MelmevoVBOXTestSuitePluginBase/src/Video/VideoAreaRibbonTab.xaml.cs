/*
 * Rebuilds the video ribbon tab's plugin-dependent groups each time its data context becomes a
 * PluginViewModelBase. Any time events group and plugin-specific group already present are removed
 * first, then the view model's versions are inserted just before the tab's last two items when the
 * view model calls for them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Markup;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestSetupRibbonGroups;

namespace Melmevo.VBOXTestSuite.PluginBase.Video
{
    /// <summary>
    /// Interaction logic for VideoAreaRibbonTab.xaml
    /// </summary>
    internal partial class VideoAreaRibbonTab : RibbonTab
    {
        public VideoAreaRibbonTab()
        {
            InitializeComponent();
            this.DataContextChanged += VideoAreaRibbonTab_DataContextChanged;      
        }

        private void VideoAreaRibbonTab_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var dataContext = this.DataContext as PluginViewModelBase;
            if (dataContext != null)
            {
                //clean up any existing Time Ribbon before reinitialization
                var timeRibbonGroup = this.Items?.Cast<RibbonGroup>().FirstOrDefault(c => c is TimeEventsRibbonGroup);
                if (timeRibbonGroup != null)
                {
                    this.Items.Remove(timeRibbonGroup);
                }

                // A time events group is shown if the plugin supports generic time events or has
                // at least one time event to capture.
                if (dataContext.SupportsGenericTimeEvents || (dataContext.TimeEventsToBeCaptured != null && dataContext.TimeEventsToBeCaptured.ToList().Count != 0))
                {
                    if(dataContext.TimeEventsRibbonGroup != null)
                        this.Items.Insert(this.Items.Count - 2, dataContext.TimeEventsRibbonGroup);
                }

                //clean up any existing plugin group ribbon
                var pluginRibbonGroup = this.Items?.Cast<RibbonGroup>().FirstOrDefault(c => c is PluginSpecificRibbonGroup);
                if (pluginRibbonGroup != null)
                {
                    this.Items.Remove(pluginRibbonGroup);
                }

                if (dataContext.PluginSpecificCommandInfos != null)
                {
                    // Empty plugin-specific groups are not added; the group is inserted at Count -
                    // 2 after any time events group, giving [A, B, T, P, C, D] in the example
                    // above.
                    var pluginSpecificRibbonGroup = dataContext.PluginSpecificRibbonGroup(ePluginCommandTab.Video);
                    if (pluginSpecificRibbonGroup != null && pluginSpecificRibbonGroup.Items.Count != 0)
                        this.Items.Insert(this.Items.Count - 2, pluginSpecificRibbonGroup);
                }
            }
        }
    }

    
}
