/*
 * Wraps a satellite count in one byte and formats it using the shared display setting.
 */
namespace Melmevo.DataTypes
{
  public struct satellites
  {
    private byte data;
    public satellites(byte value)
    {
      data = value;
    }
    public static implicit operator satellites(byte value) => new satellites(value);
    public static implicit operator byte(satellites value) => value.data;
    /// <summary>
    /// Counts above 127 wrap negative, so 200 becomes -56.
    /// </summary>
    public static explicit operator sbyte(satellites value) => (sbyte)value.data;
    public override string ToString() => ToString(DisplayUnits.Current.Format);
    public string ToString(FormatOptions Options)
    {
      // Option 0 pads to three digits, so 7 prints "007".
      string format = (0 == Options) ? "000" : "0";
      return data.ToString(format);
    }
  }
}
