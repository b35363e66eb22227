// A key to group items by one value (the resolver groups imported names by their text).
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Internal
{
    internal struct GroupKey<T> : IEquatable<GroupKey<T>>
    {
        public GroupKey(T value)
        {
            this.Value = value;
        }

        public T Value { get; }

        public bool Equals(GroupKey<T> other) => EqualityComparer<T>.Default.Equals(this.Value, other.Value);

        public override bool Equals(object obj) => obj is GroupKey<T> other && this.Equals(other);

        public override int GetHashCode() => (this.Value == null) ? 0 : EqualityComparer<T>.Default.GetHashCode(this.Value);
    }
}
