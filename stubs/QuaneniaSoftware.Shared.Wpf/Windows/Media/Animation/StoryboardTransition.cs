// Stand-in for the QuaneniaSoftware.Shared.Wpf library (QuaneniaSoftware.Windows.Media.Animation):
// one of the transitions of a TransitionPresenter (see Transition).
namespace QuaneniaSoftware.Windows.Media.Animation
{
    public class StoryboardTransition : Transition
    {
    }
}
