namespace Melmevo.DataTypes
{
  /// <summary>
  /// UTC time of a sample as the logger stores it, held as a double.
  /// </summary>
  public struct time
  {
    private double data;
    public time(double value)
    {
      data = value;
    }
    public static implicit operator time(double value) => new time(value);
    public static implicit operator double(time value) => value.data;
    public override string ToString() => data.ToString();
  }
}
