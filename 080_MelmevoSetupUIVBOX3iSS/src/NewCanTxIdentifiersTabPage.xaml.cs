/*
 * Scrolls its scroll viewer back to the top the first time the viewer's visibility changes,
 * deferred to idle priority so pending layout and rendering run first.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iSS
{
  /// <summary>
  /// Interaction logic for NewCanTxIdentifiersTabPage.xaml
  /// </summary>
  public partial class NewCanTxIdentifiersTabPage : UserControl
  {
    public NewCanTxIdentifiersTabPage()
    {
      InitializeComponent();
      scroller.IsVisibleChanged += Scroller_IsVisibleChanged;
    }

    private void Scroller_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Unsubscribing makes this one-shot, so later visibility changes keep the user's scroll
      // position.
      scroller.IsVisibleChanged -= Scroller_IsVisibleChanged;
      Dispatcher.BeginInvoke((Action)(() => scroller.ScrollToTop()), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
    }
  }
}
