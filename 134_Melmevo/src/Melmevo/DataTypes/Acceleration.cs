using System;
using System.Text;
using Melmevo.Global;

namespace Melmevo.DataTypes
{
   /// <summary>
   /// Wrapper class for the Acceleration values that is built into the library
   /// </summary>
   public struct Acceleration
   {
      /// <summary>
      /// Holds the acceleration in g. The unit conversions come from Global.Constants.
      /// </summary>
      private double data;

      #region constructor
      public Acceleration(double value)
      {
         this.data = value;
      }
      #endregion

      #region switch operators
      public static implicit operator Acceleration(double value)
      {
         return new Acceleration(value);
      }
      public static implicit operator double(Acceleration value)
      {
         return value.data;
      }
      #endregion

      /// <summary>
      /// Creates a string representation of the Acceleration using format options specified
      /// </summary>
      /// <param name="Format">The Acceleration format (feet per second squared, metres per second squared, G)></param>
      /// <param name="AlwaysSigned">Whether a plus sign is shown for values that are not negative</param>
      /// <returns>String value of the Acceleration value in the format specified</returns>
      public string ToString(AccelerationFormat Format, bool AlwaysSigned)
      {
         double convertedData;
         // G and any unlisted format are formatted as stored, without conversion.
         switch (Format)
         {
            case AccelerationFormat.feetPerSecondSquared:
               {
                  convertedData = Melmevo.Global.Constants.Acceleration.GtoFeetPerSecondSquared(data);
                  break;
               }
            case AccelerationFormat.metresPerSecondSquared:
               {
                  convertedData = Melmevo.Global.Constants.Acceleration.GtoMetresPerSecondSquared(data);
                  break;
               }
            default:
               convertedData = data;
               break;
         }
         StringBuilder returnValue = new StringBuilder();
         // The '+' appears only when AlwaysSigned is set. Negatives always show '-'.
         if (convertedData >= 0 && AlwaysSigned)
            returnValue.Append('+');

         // Always uses two decimals, in every unit and for both CSV and display. For example,
         // 0.456 g becomes "+0.46" when AlwaysSigned is set.
         returnValue.Append(convertedData.ToString("0.00"));
         return returnValue.ToString();
      }

      /// <summary>
      /// Creates a string representation of the Acceleration using default format options
      /// </summary>
      /// <returns>String value of the Acceleration value in the default format</returns>
      public string ToString(AccelerationFormat Format)
      {
         // Takes the sign choice from the user's AccelIsAlwaysSigned preference.
         return ToString(Format, DisplayUnits.Current.AccelIsAlwaysSigned);
      }

      /// <summary>
      /// Creates a string representation of the Acceleration using default format options
      /// </summary>
      /// <returns>String value of the Acceleration value in the default format</returns>
      public string ToString(bool AlwaysSigned)
      {
         return ToString(DisplayUnits.Current.Acceleration, AlwaysSigned);
      }

      /// <summary>
      /// Creates a string representation of the Acceleration using default format options
      /// </summary>
      /// <returns>String value of the Acceleration value in the default format</returns>
      public override string ToString()
      {
         return ToString(DisplayUnits.Current.Acceleration, DisplayUnits.Current.AccelIsAlwaysSigned);
      }
   }
}
