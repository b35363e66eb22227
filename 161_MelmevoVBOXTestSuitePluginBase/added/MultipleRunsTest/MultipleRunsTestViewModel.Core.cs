using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Melmevo.Charts;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase.Graph;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public abstract partial class MultipleRunsTestViewModel
    {
        /// <summary>Draws the active graph again (the runs shown or their colours changed).</summary>
        internal void RefreshActiveGraph()
        {
            (ActiveMainGraphVM ?? GraphVM)?.DrawFull();
        }

        /// <summary>
        /// The validation regions of the plug-in's tests, by key: the test setups that are
        /// validation regions, named by their id.
        /// </summary>
        public virtual Dictionary<string, string> GetValidationRegions()
        {
            var regions = new Dictionary<string, string>();
            foreach (TestSetup setup in TestSetups.Values.SelectMany(c => c).OfType<TestSetup>().Where(c => c.ValidationRegion && c.Id != null))
            {
                regions[setup.Id] = setup.Id;
            }
            return regions;
        }
    }

    public abstract partial class MultiPartMultipleRunsTestViewModel<TestRunResultClass, TestRunPartResultClass, TestRunLineResultClass>
    {
        /// <summary>The times (UTC including day) at which reset lines were drawn on the graphs.</summary>
        private readonly List<double> resetUtcTimes = new List<double>();
    }
}

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public abstract partial class PluginViewModelBase
    {
        /// <summary>The samples of the plug-in's in-memory sessions, by session key.</summary>
        public Dictionary<string, SamplesInternalStorageOrganiser> SessionSamples { get; } = new Dictionary<string, SamplesInternalStorageOrganiser>();

        /// <summary>The time of the record being processed, with its day (seconds since the start of the first day).</summary>
        public double CurrentUTCTimeIncludingDay => CurrentUTCTime + (CurrentDay * 86400d);

        /// <summary>Marks a value of a channel on the x axis of the plug-in's graphs.</summary>
        protected internal XAxisEventMark AddXAxisEventMarks(string eventMarkerId, string sessionKey, MelmevoChannel xaxisChannel, double xaxisValueInBaseUnit, string label = null, bool alwaysShowLabel = false, bool tieEventMarkColourWithDataseriesColor = false, ImageSource icontoDisplayInsteadofLabel = null, Action<ThresholdLineIconClickedEventArgs> iconClickCallBack = null)
        {
            return GetService().AddXAxisEventMarks(this, eventMarkerId, sessionKey, xaxisChannel, xaxisValueInBaseUnit, label, alwaysShowLabel, tieEventMarkColourWithDataseriesColor, icontoDisplayInsteadofLabel, iconClickCallBack);
        }

        /// <summary>Removes the mark at a time from the plug-in's graphs.</summary>
        protected internal void RemoveXAxisEventMark(TimeSeconds eventTime)
        {
            GetService().RemoveXAxisEventMark(this, eventTime);
        }
    }
}
