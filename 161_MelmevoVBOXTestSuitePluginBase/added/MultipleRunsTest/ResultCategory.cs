using Melmevo.Core;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// A category that a test sorts its runs into (MultipleRunsTestViewModel's
    /// ResultCategoriesAvailable), shown as a tab above the results: its id and caption.
    /// </summary>
    public class ResultCategory
    {
        public ResultCategory(string id, ResourceMapper display)
        {
            Id = id;
            Display = display;
        }

        public string Id { get; }

        public ResourceMapper Display { get; }
    }
}
