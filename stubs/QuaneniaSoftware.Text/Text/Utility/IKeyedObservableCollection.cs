// Stand-in for the QuaneniaSoftware text framework's IKeyedObservableCollection: a list of keyed objects, found by key.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Utility
{
    public interface IKeyedObservableCollection<T> : IObservableCollection<T> where T : IKeyedObject
    {
        T this[string key] { get; }
        bool Contains(string key);
        int IndexOf(string key);
    }
}
