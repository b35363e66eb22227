using System;
using System.Text;
using Melmevo.Global;

namespace Melmevo.DataTypes
{
   /// <summary>
   /// Wrapper class for the Speed values that is built into the library
   /// </summary>
   public struct speed
   {
      /// <summary>
      /// Holds the speed in km/h. Each conversion below multiplies from this value, and the stored
      /// value itself is never changed.
      /// </summary>
      private double data;
      #region constructor
      public speed(double value)
      {
         this.data = value;
      }
      #endregion

      #region switch operators
      public static implicit operator speed(double value)
      {
         return new speed(value);
      }
      public static implicit operator double(speed value)
      {
         return value.data;
      }
      #endregion

      /// <summary>
      /// Converts the Speed to the specific Speed format and returns as a string
      /// </summary>
      /// <param name="Format">The speed format to convert to (MPH, Knots, Metres Per Second, Feet Per second)</param>
      /// <param name="allowNegativeSpeed">Allows conversion of a negative speed</param>
      /// <param name="Options">Defines whether the options should be in CVS format or displayed</param>
      /// <returns>String value of the converted speed in specific format</returns>
      public string ToString(SpeedFormat Format, AllowNegativeValue allowNegativeSpeed, FormatOptions Options)
      {
         // CSV output uses a fixed "000.000" so the column width does not depend on the user's
         // decimal setting: 5.5 km/h becomes "005.500". Display output uses the format built from
         // SelectedUnits.SpeedDecimalPlaces.
         string format = (Options == FormatOptions.CSV) ? "000.000" : DisplayUnits.Current.SpeedFormatforDisplay;

         return ToString(Format, allowNegativeSpeed, format);
      }


      /// <summary>
      /// Does the unit conversion, sign handling and formatting. Every public overload ends up
      /// here, either with a format string of its own or with the CSV or display choice.
      /// </summary>
      private string ToString(SpeedFormat Format, AllowNegativeValue allowNegativeSpeed, string format)
      {
         double tempData = data;

         // KMH and any other unlisted value have no case, so the stored km/h value is formatted as
         // it is. For example, 100 km/h gives 62.137 in MPH and 53.996 in Knots.
         switch (Format)
         {
            case SpeedFormat.MPH:
               {
                  tempData *= 0.621371192237334;
                  break;
               }
            case SpeedFormat.Knots:
               {
                  tempData *= 0.5399568034557235;
                  break;
               }
            case SpeedFormat.MetresPerSecond:
               {
                  // Converts with 1000 / 3600, so 36 km/h gives 10 m/s.
                  tempData *= 0.2777777777777778;
                  break;
               }
            case SpeedFormat.FeetPerSecond:
               {
                  tempData *= 0.9113444152814232;
                  break;
               }
         }

         StringBuilder returnValue = new StringBuilder();

         // With "no", negative speeds are clamped to zero. With "yes", a '+' is added to zero and
         // positive values, and negatives keep the '-' from formatting, so the sign always
         // appears.
         switch (allowNegativeSpeed)
         {
            case AllowNegativeValue.no:
               {
                  if (tempData < 0)
                     tempData = 0;
                  break;
               }
            case AllowNegativeValue.yes:
               {
                  if (tempData >= 0)
                     returnValue.Append('+');
                  break;
               }
         }

         returnValue.Append(tempData.ToString(format));

         return returnValue.ToString();
      }

      /// <summary>
      /// Converts the Speed to the specific Speed format and returns as a string
      /// </summary>
      /// <param name="Format">The speed format to convert to (MPH, Knots, Metres Per Second, Feet Per second)</param>
      /// <param name="Options">Defines whether the options should be in CVS format or displayed</param>
      /// <returns>String value of the converted speed in specific format</returns>
      public string ToString(SpeedFormat Format, FormatOptions Options)
      {
         return ToString(Format, AllowNegativeValue.no, Options);
      }
      /// <summary>
      /// Converts the Speed to the specific Speed format and returns as a string
      /// </summary>
      /// <param name="Format">The speed format to convert to (MPH, Knots, Metres Per Second, Feet Per second)</param>
      /// <returns>String value of the converted speed in specific format</returns>
      public string ToString(SpeedFormat Format)
      {
         // Takes CSV or display from the user's current Format preference.
         return ToString(Format, AllowNegativeValue.no, DisplayUnits.Current.Format);
      }

      /// <summary>
      /// Converts the Speed to the default Speed format and returns as a string
      /// </summary>
      /// <param name="allowNegativeSpeed">Allows conversion of a negative speed</param>
      /// <param name="Options">Defines whether the options should be in CVS format or displayed</param>
      /// <returns>String value of the converted speed in specific format</returns>
      public string ToString(AllowNegativeValue allowNegativeSpeed, FormatOptions Options)
      {
         return ToString(DisplayUnits.Current.Speed, allowNegativeSpeed, Options);
      }

      /// <summary>
      /// Converts the Speed to the default Speed format and returns as a string
      /// </summary>
      /// <param name="allowNegativeSpeed">Allows conversion of a negative speed</param>
      /// <returns>String value of the converted speed in specific format</returns>
      public string ToString(AllowNegativeValue allowNegativeSpeed)
      {
         return ToString(DisplayUnits.Current.Speed, allowNegativeSpeed, DisplayUnits.Current.Format);
      }

      /// <summary>
      /// Converts the Speed to the default Speed format and returns as a string
      /// </summary>
      /// <param name="Options">Defines whether the options should be in CVS format or displayed</param>
      /// <returns>String value of the converted speed in specific format</returns>
      public string ToString(FormatOptions Options)
      {
         return ToString(DisplayUnits.Current.Speed, AllowNegativeValue.no, Options);
      }

      /// <summary>
      /// Converts the Speed to the default Speed format, using the format string specified, and returns as a string
      /// </summary>
      /// <param name="format">The numeric format string to apply</param>
      /// <returns>String value of the converted speed in specific format</returns>
      public string ToString(string format)
      {
         // The caller's format string replaces both the CSV layout and the display layout, while
         // the unit still comes from the current preference.
         return ToString(DisplayUnits.Current.Speed, AllowNegativeValue.no, format);
      }

      /// <summary>
      /// Converts the Speed to the default Speed format and returns as a string
      /// </summary>
      /// <returns>String value of the converted speed in default specific format</returns>
      public override string ToString()
      {
         return ToString(DisplayUnits.Current.Speed, AllowNegativeValue.no, DisplayUnits.Current.Format);
      }
   }
}
