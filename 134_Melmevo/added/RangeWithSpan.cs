using System.Collections.Generic;

namespace Melmevo.DataTypes
{
  /// <summary>
  /// A range from Start to End of values such as times, whose difference is of another type
  /// (a span): End - Start gives the Width.
  /// </summary>
  public readonly struct Range<T, TSpan>
  {
    private static readonly Comparer<T> Order = Comparer<T>.Default;

    public Range(T start, T end)
    {
      Start = start;
      End = end;
    }

    public Range(T start, TSpan width)
    {
      Start = start;
      End = (T)((dynamic)start + width);
    }

    public T Start { get; }

    public T End { get; }

    public TSpan Width => (TSpan)((dynamic)End - Start);

    public bool Contains(T value) => Order.Compare(value, Start) >= 0 && Order.Compare(value, End) <= 0;

    public override string ToString() => $"[{Start}, {End}]";
  }
}
