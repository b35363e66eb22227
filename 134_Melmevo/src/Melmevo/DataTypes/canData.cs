using System;
using System.Text;
using Melmevo.Global;

namespace Melmevo.DataTypes
{
   /// <summary>
   /// A scaled CAN signal value. Its text form always carries a sign.
   /// </summary>
   public struct canData
   {
      private double data;

      #region constructor
      public canData(double value)
      {
         this.data = value;
      }
      #endregion

      #region switch operators
      public static implicit operator canData(double value)
      {
         return new canData(value);
      }
      public static implicit operator double(canData value)
      {
         return value.data;
      }
      #endregion

      /// <summary>
      /// Creates a string representation of the CAN Signal, using format options specified (Display or CSV)
      /// </summary>
      /// <param name="Options">Whether to display or use CSV</param>
      /// <returns>String value of the CAN Signal, using the format options specified</returns>
      public string ToString(FormatOptions Options)
      {
         StringBuilder returnValue = new StringBuilder();
         // Adds a '+' to zero and positive values. Negatives keep the '-' from formatting.
         if (data >= 0)
            returnValue.Append('+');
         string format;
         // CSV uses scientific notation with five decimals, so 1234.5 becomes "+1.23450E+03".
         // Display uses the format built from CANDecimalPlaces.
         if (Options == FormatOptions.CSV)
            format = "0.00000E+00";
         else
            format = DisplayUnits.Current.CANFormatforDisplay;

         returnValue.Append(data.ToString(format));
         return returnValue.ToString();
      }

      /// <summary>
      /// Creates a string representation of the CAN Signal, using format options specified (Display or CSV)
      /// </summary>
      /// <param name="format">The type of format needed</param>
      /// <returns>String value of the CAN Signal, using the format options specified</returns>
      public string ToString(string format)
      {
         // Uses the caller's format string, with the same sign rule as the other overload.
         StringBuilder returnValue = new StringBuilder();
         if (data >= 0)
            returnValue.Append('+');

         returnValue.Append(data.ToString(format));
         return returnValue.ToString();
      }
    
      /// <summary>
      /// Creates a string representation of the CAN Signal, using default format options
      /// </summary>
      /// <returns>String value of the CAN Signal, using the default format options</returns>
      public override string ToString()
      {
         return ToString(DisplayUnits.Current.Format);
      }
   }
}
