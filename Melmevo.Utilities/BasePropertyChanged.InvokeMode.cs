using System.Threading;

namespace Melmevo.Utilities
{
    public partial class BasePropertyChanged
    {
        /// <summary>
        /// Raises <see cref="PropertyChanged"/> on the thread the object was made on (the UI thread): queued
        /// there without waiting for <see cref="InvokeMode.BeginInvoke"/> and its synonyms, else run there and
        /// waited for (directly when that thread had no synchronisation context or is the current one).
        /// </summary>
        protected void OnPropertyChangedUI(string propertyName, InvokeMode invokeMode)
        {
            SynchronizationContext target = this.createdOn;
            if (target != null && invokeMode == InvokeMode.BeginInvoke)
            {
                target.Post(_ => this.RaisePropertyChanged(propertyName), null);
            }
            else if (target == null || target == SynchronizationContext.Current)
            {
                this.RaisePropertyChanged(propertyName);
            }
            else
            {
                target.Send(_ => this.RaisePropertyChanged(propertyName), null);
            }
        }
    }
}
