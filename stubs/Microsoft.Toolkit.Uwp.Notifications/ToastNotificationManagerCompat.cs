// Stand-in for Microsoft.Toolkit.Uwp.Notifications' ToastNotificationManagerCompat: the system raises OnActivated
// when the user clicks a toast; the trace-log toasts of this stand-in are never clicked.
using System.Collections.Generic;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    public delegate void OnActivated(ToastNotificationActivatedEventArgsCompat e);

    public static class ToastNotificationManagerCompat
    {
        public static event OnActivated OnActivated;
    }

    public class ToastNotificationActivatedEventArgsCompat
    {
        public string Argument { get; internal set; }

        public IDictionary<string, object> UserInput { get; internal set; } = new Dictionary<string, object>();
    }
}
