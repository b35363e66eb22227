/*
 * Treats two channels as equal when their GetKey values match, so sets and dictionaries
 * deduplicate channels by key rather than by reference.
 */
using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.FileRoutines;

namespace Melmevo.SessionManager
{
    public class MelmevoChannelComparer : IEqualityComparer<MelmevoChannel>
    {
        public bool Equals(MelmevoChannel x, MelmevoChannel y)
        {
            return x.GetKey() == y.GetKey();
        }

        public int GetHashCode(MelmevoChannel obj)
        {
            return obj.GetKey().GetHashCode();
        }
    }
}
