// Stand-in for the QuaneniaSoftware text framework's IObservableCollection: a list that tells of its changes.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Utility
{
    public interface IObservableCollection<T> : IList<T>
    {
    }
}
