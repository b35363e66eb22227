/*
 * Turns each typed value into a plain byte, double, bool or int by casting it, with one overload
 * per source type. Overload resolution on the argument's type picks which target comes back.
 */
namespace Melmevo.DataTypes
{
  public static class Converters
  {
    /// <summary>
    /// Uses the implicit byte operator on satellites, so the count is returned unchanged with no
    /// scaling or range check.
    /// </summary>
    public static byte MelmevoListToByteList(satellites value)                  
    { return (byte)value; }
    /// <summary>
    /// Each double overload works only through the conversion its source type declares. The second
    /// cast to double changes nothing.
    /// </summary>
    public static double MelmevoListToDoubleList(time value)                    
    { return (double)(double)value; }
    public static double MelmevoListToDoubleList(speed value)                   
    { return (double)(double)value; }
    public static double MelmevoListToDoubleList(latitude value)                
    { return (double)(double)value; }
    public static double MelmevoListToDoubleList(longitude value)               
    { return (double)(double)value; }
    public static double MelmevoListToDoubleList(heading value)                 
    { return (double)(double)value; }
    public static double MelmevoListToDoubleList(distance value)                
    { return (double)(double)value; }
    public static double MelmevoListToDoubleList(Acceleration value)            
    { return (double)(double)value; }
    public static double MelmevoListToDoubleList(memoryUsed value)              
    { return (double)(double)value;}
    public static double MelmevoListToDoubleList(canData value)
    { return (double)(double)value; }
    public static double MelmevoListToDoubleList(triggerEventTime value)           
    { return (double)(double)value; }
    public static bool MelmevoListToBooleanList(status value)                   
    { return (bool)value; }
    public static int MelmevoListToInt32List(solutionType value)   
    { return (int)value; }
  }
}
