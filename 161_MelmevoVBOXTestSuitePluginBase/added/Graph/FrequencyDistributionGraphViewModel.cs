using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Melmevo.Core;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    /// <summary>
    /// The bar chart of one frequency distribution of a multiple-runs test: one series of bars
    /// per run, each bar the frequency of the channel's values in one class (its caption). The
    /// chart (FrequencyDistributionGraph) gives the zoom commands, the mouse mode and the delegates
    /// that add a series to it and take one away.
    /// </summary>
    public class FrequencyDistributionGraphViewModel : INotifyPropertyChanged
    {
        private readonly MultipleRunsTestViewModel parent;
        private readonly FrequencyDistributionSetting setting;

        public FrequencyDistributionGraphViewModel(MultipleRunsTestViewModel parent, FrequencyDistributionSetting setting)
        {
            this.parent = parent;
            this.setting = setting;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public FrequencyDistributionSetting Setting => setting;

        /// <summary>The series shown, in their order.</summary>
        public List<FrequencyDistributionBarChartSeries> XYData { get; } = new List<FrequencyDistributionBarChartSeries>();

        public string XAxisUnit => setting.ConditionChannel?.Caption;

        public string YAxisUnit => setting.Mode.LocalisedString();

        public MelmevoCommand ZoomInCommand { get; set; }

        public MelmevoCommand ZoomOutCommand { get; set; }

        public MelmevoCommand ZoomResetCommand { get; set; }

        public Action<eMouseLeftButtonGraphToolMode> SetMode { get; set; }

        public Action<FrequencyDistributionBarChartSeries> AddBarGraphData { get; set; }

        public Action<FrequencyDistributionBarChartSeries> RemoveBarGraphData { get; set; }

        /// <summary>
        /// A session was loaded (its runs' distributions are added as series) or removed (its
        /// series are taken away); a null session stands for all of them.
        /// </summary>
        internal void SessionLoadedOrRemoved(bool loaded, bool rescanning, string sessionKey, List<ChannelInfo> smoothLevelChangedChannels)
        {
            foreach (var series in XYData.Where(c => sessionKey == null || c.SessionKey == sessionKey).ToList())
            {
                XYData.Remove(series);
                RemoveBarGraphData?.Invoke(series);
            }
            if (!loaded)
            {
                return;
            }
            foreach (var grid in parent.ResultGrids.Where(c => sessionKey == null || c.SessionKey == sessionKey))
            {
                if (grid.FrequencyDistributionResults == null)
                {
                    continue;
                }
                foreach (var result in grid.FrequencyDistributionResults.Where(c => c.FrequrncyDistributionSetting.Id == setting.Id))
                {
                    var series = new FrequencyDistributionBarChartSeries
                    {
                        SessionKey = grid.SessionKey,
                        FrequencyResultKey = result.GraphSeriesKey,
                        Order = XYData.Count,
                        Colour = result.Color,
                        Items = result.FrequencyResults.Select((item, i) => new FrequencyDistributionBarChartItem
                        {
                            Caption = item.Caption,
                            Frequency = item.FrequencyValue,
                            SortOrderForCaption = i,
                        }).ToList(),
                    };
                    XYData.Add(series);
                    AddBarGraphData?.Invoke(series);
                }
            }
        }
    }
}
