/*
 * Code-behind for the channel manager window. Every key press advances a counter; pressing Home
 * chooses one of nine page transitions for PagePresenter by the counter modulo 9 and shows the
 * transition's type name in the window title. When a transition completes, the new content is
 * notified through ITransitionEventListener, which lets pages such as CanDataMapperView2 restore
 * their watermarks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VBOXTestSuite.Dialogs.ChannelManager;

public partial class ChannelManagerMainWindow
{
    #region Constructor
    public ChannelManagerMainWindow()
    {
        InitializeComponent();
        KeyDown += new KeyEventHandler(ChannelManagerMainWindow_KeyDown);
    }
    #endregion Constructor

    /// <summary>
    /// Incremented on every key press, not only on Home, so any key pressed in between changes
    /// which transition comes next.
    /// </summary>
    private int ctr = 0;

    private void ChannelManagerMainWindow_KeyDown(object sender, KeyEventArgs e)
    {
        var window = Window.GetWindow(this);
        ctr++;
        if (e.Key == Key.Home)
        {
            // Example: pressing Home first makes ctr 1, which picks BarWipeTransition. Pressing
            // Home again makes ctr 2, which picks FadedZoomTransition. Pressing another key and
            // then Home makes ctr 4, which picks BoxWipeTransition.
            switch (ctr % 9)
            {
                case 0:
                    PagePresenter.Transition = new QuaneniaSoftware.Windows.Media.Animation.BarnDoorWipeTransition() { IsToContentTopMost = true };

                    break;
                case 1:
                    PagePresenter.Transition = new QuaneniaSoftware.Windows.Media.Animation.BarWipeTransition() { IsToContentTopMost = true };

                    break;
                case 2:
                    PagePresenter.Transition = new QuaneniaSoftware.Windows.Media.Animation.FadedZoomTransition();
                    break;
                case 3:
                    PagePresenter.Transition = new QuaneniaSoftware.Windows.Media.Animation.FadeTransition() { IsToContentTopMost = true };

                    break;
                case 4:
                    PagePresenter.Transition = new QuaneniaSoftware.Windows.Media.Animation.BoxWipeTransition();
                    break;
                case 5:
                    PagePresenter.Transition = new QuaneniaSoftware.Windows.Media.Animation.FourBoxWipeTransition();
                    break;
                case 6:
                    PagePresenter.Transition = new QuaneniaSoftware.Windows.Media.Animation.SlideTransition() { IsFromContentPushed = true };
                    break;
                case 7:
                    PagePresenter.Transition = new QuaneniaSoftware.Windows.Media.Animation.StoryboardTransition();
                    break;
                case 8:
                    PagePresenter.Transition = new QuaneniaSoftware.Windows.Media.Animation.WedgeWipeTransition();
                    break;
            }
            // Shows the chosen type name, for example "WedgeWipeTransition", in the title of the
            // window that hosts this control.
            window.Title = PagePresenter.Transition.GetType().Name;
        }
    }

    private void PagePresenter_TransitionCompleted(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        // Content that does not implement ITransitionEventListener is ignored.
        if ((e.NewValue is ITransitionEventListener targeTransitionEventListener))
        {
            targeTransitionEventListener.TransitionCompleted();
        }
    }
}
