using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Melmevo.Core;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// A category that a test sorts its runs into (MultipleRunsTestViewModel's
    /// ResultCategoriesAvailable), shown as a tab above the results: its id and caption, and
    /// whether its region overlaps the next category's (a connector is drawn between the two).
    /// </summary>
    public class ResultCategory
    {
        public ResultCategory(string id, ResourceMapper display)
            : this(id, display, false)
        {
        }

        public ResultCategory(string id, ResourceMapper display, bool hasOverlappingRegionAtEnd)
        {
            Id = id;
            Display = display;
            HasOverlappingRegionAtEnd = hasOverlappingRegionAtEnd;
        }

        public string Id { get; }

        public ResourceMapper Display { get; }

        public bool HasOverlappingRegionAtEnd { get; }

        /// <summary>
        /// The tab shows the category's caption with the number of completed runs in it, e.g.
        /// "50 km/h (3)", and follows the results as runs come and go.
        /// </summary>
        public void UpdateCaptionBasedOnResultCount(ToggleButtonItem tab, ICollection results)
        {
            void Update()
            {
                int count = results?.OfType<TestRunResultBase>().Count(r => !r.IsAggregateRow && r.Category == Id) ?? 0;
                tab.Caption = count == 0 ? Display.Text : $"{Display.Text} ({count})";
            }

            Update();
            if (results is INotifyCollectionChanged observable)
            {
                observable.CollectionChanged += (_, _) => Update();
            }
        }
    }
}
