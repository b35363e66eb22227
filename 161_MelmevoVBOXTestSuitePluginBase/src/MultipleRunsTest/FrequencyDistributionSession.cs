/*
 * Wraps one session's info for the frequency distribution graph and holds the per-run results
 * added to it. Key, title and header width are read straight from the session info. Every result
 * counts as a non-aggregate region, and the average region list is always empty.
 */
using Melmevo.Charts;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.Graph;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public class FrequencyDistributionSession : IGraphSession, INotifyPropertyChanged
    {
        private PluginLevelSessionInfo session;
        private ObservableCollection<IGraphResult> results;

        private List<GraphDataSeries> graphDataSeriesList;

        public FrequencyDistributionSession(PluginLevelSessionInfo session)
        {
            this.session = session;
            this.results = new ObservableCollection<IGraphResult>();
        }

        public string SessionKey
        {
            get
            {
                return this.session.SessionKey;
            }
        }

        public string SessionTitle
        {
            get
            {
                return this.session.SessionTitle;
            }
        }

        public double SuggestedHeaderWidth
        {
            get
            {
                return this.session.SuggestedHeaderWidth;
            }
        }

        public ObservableCollection<IGraphResult> Regions => this.results;

        /// <summary>
        /// Builds a new list on each read, so changing the returned list does not affect Regions.
        /// </summary>
        public List<IGraphResult> NonAggregateRegions => this.Regions.Cast<IGraphResult>().ToList();

        /// <summary>
        /// Returns a fresh empty list on every call.
        /// </summary>
        public List<IGraphResult> AverageRegions => new List<IGraphResult>();

        public List<GraphDataSeries> GraphDataSeriesList
        {
            get => this.graphDataSeriesList;
            set
            {
                if (this.graphDataSeriesList != value)
                {
                    this.graphDataSeriesList = value;
                    this.PropertyChanged.Raise(this, nameof(this.GraphDataSeriesList));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Adding to the observable collection raises its collection-changed event for any bound
        /// views.
        /// </summary>
        internal void AddResult(FrequencyDistributionResult result)
        {
            this.results.Add(result);
        }
    }
}
