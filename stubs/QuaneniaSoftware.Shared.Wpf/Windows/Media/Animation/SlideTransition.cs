// Stand-in for the QuaneniaSoftware.Shared.Wpf library (QuaneniaSoftware.Windows.Media.Animation):
// one of the transitions of a TransitionPresenter (see Transition).
namespace QuaneniaSoftware.Windows.Media.Animation
{
    public class SlideTransition : Transition
    {
        /// <summary>Whether the old content is pushed out by the new one rather than covered.</summary>
        public bool IsFromContentPushed { get; set; }
    }
}
