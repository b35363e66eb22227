// Stand-in for Microsoft.Toolkit.Uwp.Notifications' ToastDuration: how long a toast stays on screen.
namespace Microsoft.Toolkit.Uwp.Notifications
{
    public enum ToastDuration
    {
        Short,
        Long
    }
}
