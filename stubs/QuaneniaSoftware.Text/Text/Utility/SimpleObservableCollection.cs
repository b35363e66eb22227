// Stand-in for the QuaneniaSoftware text framework's SimpleObservableCollection: a list that raises an event for each item added.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Utility
{
    public class SimpleObservableCollection<T> : System.Collections.ObjectModel.Collection<T>, IObservableCollection<T>
    {
        public event EventHandler<CollectionChangeEventArgs<T>> ItemAdded;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            EventHandler<CollectionChangeEventArgs<T>> handler = this.ItemAdded;
            if (handler != null)
                handler(this, new CollectionChangeEventArgs<T>(index, item));
        }
    }
}
