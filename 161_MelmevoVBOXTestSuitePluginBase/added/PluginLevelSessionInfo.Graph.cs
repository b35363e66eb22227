using System.Collections.Generic;
using System.Linq;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.PluginBase;

/// <summary>
/// What the graph asks of a plug-in's session when it counts the runs to draw: the session's test
/// runs, whether the user took it out by hand, whether it passes the plug-in's session/category
/// filter, and whether the session itself is selected as one region.
/// </summary>
public partial class PluginLevelSessionInfo
{
    /// <summary>The session's label in the plug-in's session list: its key.</summary>
    public string Label => this.SessionKey;

    /// <summary>The session's test runs: its regions that are no aggregate (average).</summary>
    public List<Region> Tests => this.NonAggregateRegions ?? new List<Region>();

    /// <summary>The user unchecked the session in the legend; it is then not drawn although selected by the plug-in.</summary>
    public bool ManuallyUnchecked { get; set; }

    /// <summary>The session is drawn as one region of its own (its runs are not drawn one by one).</summary>
    public bool SelectRegion { get; set; }

    /// <summary>
    /// True when the plug-in draws this session: a multiple-runs plug-in that draws only the
    /// session (and category) selected in its result grid draws it only when it is that session
    /// and has a run of that category; any other plug-in draws every session.
    /// </summary>
    public bool IsMatchFilterRegionCriteria
    {
        get
        {
            if (this.Parent is MultipleRunsTestViewModel mrt && (mrt.DrawChartAndMapOnlyForSelectedSession || mrt.DrawChartAndMapOnlyForSelectedSessionAndCategory))
            {
                string sessionFilter = mrt.SelectedGridSession?.SessionKey;
                if (sessionFilter != null && sessionFilter != this.SessionKey)
                {
                    return false;
                }

                string categoryFilter = mrt.DrawChartAndMapOnlyForSelectedSessionAndCategory ? mrt.SelectedGridSession?.SelectedCategory : null;
                return categoryFilter == null || (this.Regions != null && this.Regions.Any(r => r.Category == categoryFilter));
            }

            return true;
        }
    }
}
