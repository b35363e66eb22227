/*
 * Receives notice when a replacement transition starts and when a transition completes.
 */
namespace VBOXTestSuite.Dialogs.ChannelManager
{
    public interface ITransitionEventListener
    {
        void ReplacementTransitionStarted();
        void TransitionCompleted();
    }
}
