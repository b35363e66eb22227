// Stand-in for Microsoft.Toolkit.Forms.UI.Controls.WebView (not served): the Windows Forms web view
// control, with no renderer. Navigate goes through the navigation events as the control does, the
// page itself stays blank.
using System;
using System.Windows.Forms;
using Microsoft.Toolkit.Win32.UI.Controls.Interop.WinRT;

namespace Microsoft.Toolkit.Forms.UI.Controls
{
    public class WebView : Control
    {
        public event EventHandler<WebViewControlNavigationStartingEventArgs> NavigationStarting;

        public event EventHandler<WebViewControlNavigationCompletedEventArgs> NavigationCompleted;

        /// <summary>The page shown, after a navigation that was not cancelled.</summary>
        public Uri Source { get; private set; }

        public void Navigate(string source)
        {
            var uri = new Uri(source);
            var starting = new WebViewControlNavigationStartingEventArgs(uri);
            NavigationStarting?.Invoke(this, starting);
            if (starting.Cancel)
            {
                return;
            }

            Source = uri;
            NavigationCompleted?.Invoke(this, new WebViewControlNavigationCompletedEventArgs(uri, true));
        }

        /// <summary>There is no script engine: no script runs and no result comes back.</summary>
        public string InvokeScript(string scriptName, params string[] arguments)
        {
            return null;
        }
    }
}
