using System.Collections.Generic;
using System.ComponentModel;

namespace Melmevo.DataTypes.Win
{
    /// <summary>
    /// A <see cref="BindingList{T}"/> that takes many items at once and tells its observers once
    /// (a reset) instead of once per item.
    /// </summary>
    public class FastBindingList<T> : BindingList<T>
    {
        public FastBindingList(IList<T> list)
            : base(list)
        {
        }

        public void AddRange(IEnumerable<T> items)
        {
            bool raise = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            try
            {
                foreach (T item in items)
                {
                    Add(item);
                }
            }
            finally
            {
                RaiseListChangedEvents = raise;
            }
            if (raise)
            {
                ResetBindings();
            }
        }
    }
}
