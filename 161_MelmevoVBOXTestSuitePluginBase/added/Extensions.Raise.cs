using System.ComponentModel;
using System.Runtime.CompilerServices;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public static partial class Extensions
    {
        /// <summary>
        /// Raises PropertyChanged for <paramref name="propertyName"/> (the calling member when left out); with
        /// <paramref name="beginInvoke"/> it is queued on the UI thread instead.
        /// </summary>
        public static void Raise(PropertyChangedEventHandler handler, object sender, [CallerMemberName] string propertyName = null, bool beginInvoke = false)
        {
            PropertyChangedExtensions.Raise(handler, sender, propertyName, beginInvoke);
        }
    }
}
