/*
 * Wraps a heading as a double that converts implicitly to and from double, and formats it with one
 * decimal place; CSV output also pads the whole part to three digits.
 */
using Melmevo.Global;

namespace Melmevo.DataTypes
{
   public struct heading
   {
      private double data;

 	   #region constructor
	   public heading(double value)
      {
         this.data = value;
      }
      #endregion

      #region switch operators
      public static implicit operator heading(double value)
      {
         return new heading(value);
      }
      public static implicit operator double(heading value)
      {
         return value.data;
      }
      #endregion


      public string ToString(FormatOptions Options)
      {
         string format;

         // For example 5.2 gives "005.2" for CSV and "5.2" otherwise; the parameterless ToString
         // takes the option from DisplayUnits.Current.Format.
         if (Options == FormatOptions.CSV)
            format = "000.0";
         else
            format = "0.0";

         return this.data.ToString(format);
      }

      public override string ToString()
      {
         return ToString(DisplayUnits.Current.Format);
      }
   }
}
