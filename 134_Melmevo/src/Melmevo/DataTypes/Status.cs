/*
 * Wraps an on/off flag as a bool with implicit conversions both ways; ToString returns the On
 * resource string for true and the Off resource string for false.
 */
using Melmevo.DataTypes.Properties;
namespace Melmevo.DataTypes
{
   public struct status
   {
      private bool data;
      #region constructor
      public status(bool value)
      {
         this.data = value;
      }
      #endregion

      #region switch operators
      public static implicit operator status(bool value)
      {
         return new status(value);
      }
      public static implicit operator bool(status value)
      {
         return value.data;
      }
      #endregion
      public override string ToString()
      {
         return this.data != true ? Resources.Off : Resources.On;
      }
   }
}
