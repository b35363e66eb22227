using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Melmevo.Utilities
{
    /// <summary>
    /// Base class for objects that tell bindings when one of their properties changes.
    /// </summary>
    public partial class BasePropertyChanged : INotifyPropertyChanged
    {
        /// <summary>The synchronisation context (the UI thread's) that was current when the object was made.</summary>
        private readonly SynchronizationContext createdOn = SynchronizationContext.Current;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the given property (the caller when omitted).
        /// </summary>
        public virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Same as <see cref="RaisePropertyChanged"/>.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> on the object's own (UI) thread when
        /// <paramref name="onUiThread"/> is true, else directly on the current thread.
        /// </summary>
        protected void OnPropertyChanged(string propertyName, bool onUiThread)
        {
            if (onUiThread)
            {
                this.OnPropertyChangedUI(propertyName);
            }
            else
            {
                this.RaisePropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the property the expression reads (() => Name).
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            this.RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> on the thread the object was made on (the UI thread), waiting
        /// for it; directly when that thread had no synchronisation context or is the current one.
        /// </summary>
        protected void OnPropertyChangedUI([CallerMemberName] string propertyName = null)
        {
            if (this.createdOn == null || this.createdOn == SynchronizationContext.Current)
            {
                this.RaisePropertyChanged(propertyName);
            }
            else
            {
                this.createdOn.Send(_ => this.RaisePropertyChanged(propertyName), null);
            }
        }
    }
}
