// Stand-in for the QuaneniaSoftware.Shared.Wpf library (QuaneniaSoftware.Windows.Media.Animation):
// the base of the transitions a TransitionPresenter plays between its old and new content. The
// stand-in plays none: the presenter shows the new content at once, whichever transition is set.
namespace QuaneniaSoftware.Windows.Media.Animation
{
    public abstract class Transition
    {
        /// <summary>Whether the new content is drawn above the old one while the transition runs.</summary>
        public bool IsToContentTopMost { get; set; }
    }
}
