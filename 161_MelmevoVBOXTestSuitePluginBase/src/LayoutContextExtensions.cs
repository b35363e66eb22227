/*
 * Treats a LayoutContext as a content area unless it is a splitter, Container or None.
 */
namespace Melmevo.VBOXTestSuite.PluginBase
{
	public static class LayoutContextExtensions
	{
		public static bool IsContentArea(this LayoutContext ctx) => ctx != LayoutContext.HorizontalSplitter
					&& ctx != LayoutContext.VerticalSplitter
					&& ctx != LayoutContext.Container
					&& ctx != LayoutContext.None;
	}
}
