using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Melmevo.VBOXTestSuite.PluginBase.Graph;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class LayoutContainer
    {
        /// <summary>A layout made from the grid for the first time (no saved layout to apply).</summary>
        public LayoutContainer(Grid containergrid) : this(containergrid, true)
        {
        }

        /// <summary>Lays out the whole grid again, nested containers included.</summary>
        public void ReArrangeElements()
        {
            ReArrangeElements(true);
        }
    }

    /// <summary>The layout's attached values read from the element itself.</summary>
    public static class LayoutElementExtensions
    {
        public static LayoutContext GetContext(this UIElement element)
        {
            return LayoutManager.GetContext(element);
        }

        public static LayoutContext GetPreviousContext(this UIElement element)
        {
            return LayoutManager.GetPreviousContext(element);
        }

        public static bool GetVisibleByDefault(this UIElement element)
        {
            return LayoutManager.GetVisibleByDefault(element);
        }
    }

    public abstract partial class PluginViewModelBase
    {
        public bool IsGraphLayoutVisible { get; set; }

        public bool IsDashboardLayoutVisible { get; set; }

        /// <summary>
        /// A pane of the layout was shown or hidden: the plug-in's flag of that context follows it,
        /// so that the host shows the ribbon tab of the pane only while the pane is visible.
        /// </summary>
        internal void LayoutContentVisibilityChangedMain(LayoutContext context, bool visible)
        {
            switch (context)
            {
                case LayoutContext.Graph:
                    IsGraphLayoutVisible = visible;
                    RaisePropertyChanged(nameof(IsGraphLayoutVisible));
                    break;
                case LayoutContext.Map:
                    IsMapLayoutVisible = visible;
                    RaisePropertyChanged(nameof(IsMapLayoutVisible));
                    break;
                case LayoutContext.Video:
                    IsVideoLayoutVisible = visible;
                    RaisePropertyChanged(nameof(IsVideoLayoutVisible));
                    break;
                case LayoutContext.Dashboard:
                    IsDashboardLayoutVisible = visible;
                    RaisePropertyChanged(nameof(IsDashboardLayoutVisible));
                    break;
            }
        }

        /// <summary>Closes the zoom toolbars of the plug-in's graphs (the mouse has left the graph pane).</summary>
        internal void MakeGraphToolBarInvisible()
        {
            if (GraphVMCollection == null)
            {
                return;
            }
            foreach (GraphAreaViewModel graph in GraphVMCollection.Where(g => g != null))
            {
                graph.ZoomToolBarVisible = false;
            }
        }
    }
}
