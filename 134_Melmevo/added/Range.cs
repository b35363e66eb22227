using System.Collections.Generic;

namespace Melmevo.DataTypes
{
  /// <summary>
  /// A closed range of values from Min to Max. The default value is the empty range, which merges
  /// into any other and contains nothing.
  /// </summary>
  public readonly struct Range<T>
  {
    private static readonly Comparer<T> Order = Comparer<T>.Default;
    private readonly bool hasValue;

    public Range(T min, T max)
    {
      Min = min;
      Max = max;
      hasValue = true;
    }

    public static Range<T> Empty => default;

    public T Min { get; }

    public T Max { get; }

    public bool IsEmpty => !hasValue;

    /// <summary>Max - Min.</summary>
    public T Width => (T)((dynamic)Max - Min);

    /// <summary>The value half way between Min and Max.</summary>
    public T Center => (T)((dynamic)Min + ((dynamic)Max - Min) / 2);

    public bool Contains(T value) => hasValue && Order.Compare(value, Min) >= 0 && Order.Compare(value, Max) <= 0;

    /// <summary>The value limited to the range (unchanged when the range is empty).</summary>
    public T Cap(T value)
    {
      if (!hasValue)
        return value;
      if (Order.Compare(value, Min) < 0)
        return Min;
      return Order.Compare(value, Max) > 0 ? Max : value;
    }

    /// <summary>The smallest range holding both ranges.</summary>
    public Range<T> Merge(Range<T> other)
    {
      if (!other.hasValue)
        return this;
      if (!hasValue)
        return other;
      return new Range<T>(Order.Compare(other.Min, Min) < 0 ? other.Min : Min, Order.Compare(other.Max, Max) > 0 ? other.Max : Max);
    }

    public bool IntersectsWith(Range<T> other) =>
      hasValue && other.hasValue && Order.Compare(Min, other.Max) <= 0 && Order.Compare(other.Min, Max) <= 0;

    /// <summary>True when <paramref name="other"/> lies wholly inside this range.</summary>
    public bool Contains(Range<T> other) => hasValue && other.hasValue && Contains(other.Min) && Contains(other.Max);

    /// <summary>The smallest range holding both (see <see cref="Merge"/>).</summary>
    public static Range<T> operator +(Range<T> a, Range<T> b) => a.Merge(b);

    /// <summary>
    /// A range given as fractions of <paramref name="absolute"/> (0 its Min, 1 its Max) in the
    /// values of <paramref name="absolute"/>: [0.25, 0.5] of [0, 100] is [25, 50].
    /// </summary>
    public static Range<T> operator *(Range<T> normalized, Range<T> absolute)
    {
      if (!normalized.hasValue || !absolute.hasValue)
        return Empty;
      dynamic width = absolute.Width;
      return new Range<T>((T)(absolute.Min + normalized.Min * width), (T)(absolute.Min + normalized.Max * width));
    }

    public static bool operator ==(Range<T> a, Range<T> b) => a.Equals(b);

    public static bool operator !=(Range<T> a, Range<T> b) => !a.Equals(b);

    public bool Equals(Range<T> other) =>
      hasValue == other.hasValue && (!hasValue || (EqualityComparer<T>.Default.Equals(Min, other.Min) && EqualityComparer<T>.Default.Equals(Max, other.Max)));

    public override bool Equals(object obj) => obj is Range<T> other && Equals(other);

    public override int GetHashCode() => hasValue ? EqualityComparer<T>.Default.GetHashCode(Min) * 31 + EqualityComparer<T>.Default.GetHashCode(Max) : 0;

    public override string ToString() => hasValue ? $"[{Min}, {Max}]" : "[]";
  }
}
