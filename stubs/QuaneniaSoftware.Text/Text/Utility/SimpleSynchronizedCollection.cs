// Stand-in for the QuaneniaSoftware text framework's SimpleSynchronizedCollection: a list guarded by a lock, with hooks before and after an item is added.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Utility
{
    public class SimpleSynchronizedCollection<T> : System.Collections.ObjectModel.Collection<T>, IObservableCollection<T>, ICollection<T>
    {
        private readonly object syncRoot = new object();

        public object SyncRoot { get { return this.syncRoot; } }

        public virtual bool IsReadOnly { get { return false; } }

        protected override void InsertItem(int index, T item)
        {
            this.CheckWritable();
            this.OnItemAdding(index, item);
            lock (this.syncRoot) base.InsertItem(index, item);
            this.OnItemAdded(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            this.CheckWritable();
            lock (this.syncRoot) base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this.CheckWritable();
            lock (this.syncRoot) base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            this.CheckWritable();
            lock (this.syncRoot) base.ClearItems();
        }

        protected virtual void OnItemAdding(int index, T newItem) { }
        protected virtual void OnItemAdded(int index, T newItem) { }

        private void CheckWritable()
        {
            if (this.IsReadOnly)
                throw new NotSupportedException("The collection is read-only.");
        }
    }
}
