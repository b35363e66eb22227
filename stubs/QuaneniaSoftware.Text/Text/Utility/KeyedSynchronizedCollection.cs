// Stand-in for the QuaneniaSoftware text framework's KeyedSynchronizedCollection: a synchronized list of keyed objects, found by key.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Utility
{
    public class KeyedSynchronizedCollection<T> : SimpleSynchronizedCollection<T>, IKeyedObservableCollection<T> where T : IKeyedObject
    {
        public T this[string key]
        {
            get
            {
                int index = this.IndexOf(key);
                return index >= 0 ? this[index] : default(T);
            }
        }

        public bool Contains(string key) { return this.IndexOf(key) >= 0; }

        public int IndexOf(string key)
        {
            int index = 0;
            foreach (T item in this)
            {
                if (item != null && item.Key == key)
                    return index;
                index++;
            }
            return -1;
        }
    }
}
