// Stand-in for the QuaneniaSoftware text framework's CollectionChangeEventArgs: the item a collection change was about.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Utility
{
    public class CollectionChangeEventArgs<T> : EventArgs
    {
        public CollectionChangeEventArgs(int index, T item)
        {
            this.Index = index;
            this.Item = item;
        }

        public int Index { get; private set; }
        public T Item { get; private set; }
    }
}
