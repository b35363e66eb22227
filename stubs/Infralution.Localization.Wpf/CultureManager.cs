// Stand-in for Infralution.Localization.Wpf (not served): keeps the program's UI culture and tells
// listeners when it changes.
using System;
using System.Globalization;
using System.Threading;

namespace Infralution.Localization.Wpf
{
    public static class CultureManager
    {
        private static CultureInfo uiCulture;

        /// <summary>Raised after the UI culture has changed.</summary>
        public static event EventHandler UICultureChanged;

        /// <summary>The culture the UI shows; setting it also sets the current thread's UI culture.</summary>
        public static CultureInfo UICulture
        {
            get => uiCulture ?? Thread.CurrentThread.CurrentUICulture;
            set
            {
                if (value == null || Equals(value, UICulture))
                {
                    return;
                }

                uiCulture = value;
                Thread.CurrentThread.CurrentUICulture = value;
                UICultureChanged?.Invoke(null, EventArgs.Empty);
            }
        }
    }
}
