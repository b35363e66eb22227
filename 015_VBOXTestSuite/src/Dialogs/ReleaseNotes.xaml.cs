/*
 * Shows release notes from a URL. A URL containing "file:" loads in the offline browser, and any
 * other URL loads in the online web view. After the first online page finishes loading, a script
 * changes every link that has a target attribute to _self. Later navigations in the online view
 * are then handed to Process.Start and cancelled inside the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace VBOXTestSuite.Dialogs
{
    /// <summary>
    /// Interaction logic for ReleaseNotes.xaml
    /// </summary>
    public partial class ReleaseNotes : UserControl
    {
        private string url;
        /// <summary>
        /// Guards the load step because WPF can raise Loaded more than once, for example when the
        /// control re-enters the visual tree.
        /// </summary>
        private bool loaded = false;

        public ReleaseNotes(string url)
        {
            this.url = url;
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!loaded)
            {
                // "file:" anywhere in the URL counts as local, not just at the start.
                if (!(url.IndexOf("file:") == -1)) // Its a local static html
                {
                    wbOnlineHost.Visibility = System.Windows.Visibility.Hidden;                  
                    wbOffline.Navigate(url);
                }
                else //Its a online dynamic one.
                {
                    wbOffline.Visibility = System.Windows.Visibility.Hidden;
                    wbOnline.NavigationCompleted += WbOnline_NavigationCompleted;
                    wbOnline.Navigate(url);                    
                }
                loaded = true;
            }
        }

        private void WbOnline_NavigationCompleted(object sender, Microsoft.Toolkit.Win32.UI.Controls.Interop.WinRT.WebViewControlNavigationCompletedEventArgs e)
        {
            // Unsubscribes first, so the script runs only after the initial page load.
            wbOnline.NavigationCompleted -= WbOnline_NavigationCompleted;
            // Links forced to _self navigate inside this view, where the NavigationStarting
            // handler below can catch them.
            wbOnline.InvokeScript("eval", new[]
            {
                    @"(function()
                {
                    var hyperlinks = document.getElementsByTagName('a');
                    for(var i = 0; i < hyperlinks.length; i++)
                    {
                        if(hyperlinks[i].getAttribute('target') != null)
                        {
                            hyperlinks[i].setAttribute('target', '_self');
                        }
                    }
                })()"
            });
            // Subscribed only now, so the initial navigation to the release notes page is not
            // redirected.
            wbOnline.NavigationStarting += WbOnline_NavigationStarting;
        }

        private void WbOnline_NavigationStarting(object sender, Microsoft.Toolkit.Win32.UI.Controls.Interop.WinRT.WebViewControlNavigationStartingEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            // Cancelling keeps the release notes page in the view while Process.Start handles the
            // link.
            e.Cancel = true;
        }
    }
}
