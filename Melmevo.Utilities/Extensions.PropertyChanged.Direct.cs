using System.ComponentModel;

namespace Melmevo.Utilities
{
    public static partial class Extensions
    {
        /// <summary>
        /// Raises PropertyChanged for <paramref name="propertyName"/> at once, on the calling thread.
        /// </summary>
        public static void Raise(PropertyChangedEventHandler handler, object sender, string propertyName)
        {
            Raise(handler, sender, propertyName, false);
        }
    }
}
