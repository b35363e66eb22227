/*
 * Holds the chosen output settings: file or display format, decimal places for speed and CAN
 * values, and the units for speed, time, distance, acceleration and latitude/longitude. Each
 * setter stores the new value and raises PropertyChanged with the property's name, so bound views
 * or listeners can react. The two decimal-place setters also rebuild a numeric format string kept
 * in an internal field. The speed and CAN formatters in this library read fields with these names
 * through DisplayUnits.Current.
 */
using System.ComponentModel;
using System.Text;
using Melmevo.Global;

namespace Melmevo.DataTypes
{
   public class SelectedUnits : INotifyPropertyChanged
   {
      private FormatOptions format = FormatOptions.VBO;
      /// <summary>
      /// Gets or sets the format to convert data to e.g VBO.
      /// </summary>
      /// <value>The format.</value>
      public FormatOptions Format
      {
         get { return this.format; }
         set
         {
            // An equal value is ignored, so PropertyChanged fires only on a real change; every
            // setter in this class follows this pattern.
            if (this.format != value)
            {
               this.format = value;
               this.OnNotify("Format");
            }
         }
      }

      private uint speedDecimalPlaces = 3;
      /// <summary>
      /// Gets or sets the number of decimal places to apply to a speed value.
      /// </summary>
      /// <value>The speed decimal places.</value>
      public uint SpeedDecimalPlaces
      {
         get { return this.speedDecimalPlaces; }
         set
         {
            if (this.speedDecimalPlaces != value)
            {
               StringBuilder stringBuilder;
               // The field is stored before the loop because the loop counts value down.
               this.speedDecimalPlaces = value;
               stringBuilder = new StringBuilder();
               stringBuilder.Append("0.0");
               // One extra "0" is added per place beyond the first: 3 gives "0.0" + "00" =
               // "0.000", 1 gives "0.0", and 0 also gives "0.0" because the loop never runs.
               while (value-- > 1) { stringBuilder.Append("0"); }
               SpeedFormatforDisplay = stringBuilder.ToString();
               this.OnNotify("SpeedDecimalPlaces");
            }
         }
      }
      /// <summary>
      /// Starts as "0.000" to match the default of three places; it changes only through the
      /// SpeedDecimalPlaces setter, so writing this field directly puts the two out of step.
      /// </summary>
      internal string SpeedFormatforDisplay = "0.000";

      private uint canDecimalPlaces = 3;
      /// <summary>
      /// Gets or sets the CAN decimal places to apply to a CAN value.
      /// </summary>
      /// <value>The CAN decimal places.</value>    
      public uint CANDecimalPlaces
      {
         get { return this.canDecimalPlaces; }
         set
         {
            if (this.canDecimalPlaces != value)
            {
               StringBuilder stringBuilder;
               this.canDecimalPlaces = value;
               stringBuilder = new StringBuilder();
               stringBuilder.Append("0.0");
               while (value-- > 1) { stringBuilder.Append("0"); }
               // Built the same way as the speed format, so 2 places gives "0.00".
               CANFormatforDisplay = stringBuilder.ToString();
               this.OnNotify("CANDecimalPlaces");
            }
         }
      }
      /// <summary>
      /// Starts as "0.000" to match the default of three CAN decimal places.
      /// </summary>
      internal string CANFormatforDisplay = "0.000";

      private SpeedFormat speed = SpeedFormat.KMH;
      public SpeedFormat Speed
      {
         get { return this.speed; }
         set
         {
            if (this.speed != value)
            {
               this.speed = value;
               this.OnNotify("Speed");
            }
         }
      }
      private TimeFormat time = TimeFormat.hhmmss;
      public TimeFormat Time
      {
         get { return this.time; }
         set
         {
            if (this.time != value)
            {
               this.time = value;
               this.OnNotify("Time");
            }
         }
      }
      private DistanceFormat distance = DistanceFormat.Metres;
      public DistanceFormat Distance
      {
         get { return this.distance; }
         set
         {
            if (this.distance != value)
            {
               this.distance = value;
               this.OnNotify("Distance");
            }
         }
      }
      private AccelerationFormat acceleration = AccelerationFormat.G;
      public AccelerationFormat Acceleration
      {
         get { return this.acceleration; }
         set
         {
            if (this.acceleration != value)
            {
               this.acceleration = value;
               this.OnNotify("Acceleration");
            }
         }
      }
      /// <summary>
      /// True by default, so accelerations show a plus sign for zero and positive values unless
      /// this is turned off.
      /// </summary>
      private bool accelIsAlwaysSigned = true;
      public bool AccelIsAlwaysSigned
      {
         get { return this.accelIsAlwaysSigned; }
         set
         {
            if (this.accelIsAlwaysSigned != value)
            {
               this.accelIsAlwaysSigned = value;
               this.OnNotify("AccelIsAlwaysSigned");
            }
         }
      }
      private LatLongFormat latLong = LatLongFormat.dddmm;
      public LatLongFormat LatLong
      {
         get { return this.latLong; }
         set
         {
            if (this.latLong != value)
            {
               this.latLong = value;
               this.OnNotify("LatLong");
            }
         }
      }

      #region INotifyPropertyChanged Members

      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// The null check skips raising the event when nothing has subscribed.
      /// </summary>
      private void OnNotify(string PropertyName)
      {
         if (this.PropertyChanged != null)
            this.PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
      }

      #endregion
   }
}
