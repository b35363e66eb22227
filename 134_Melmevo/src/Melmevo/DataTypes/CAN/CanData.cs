using System;

namespace Melmevo.DataTypes.CAN
{
   /// <summary>
   /// Adds a name, units, scaling and a value range to the raw bit layout.
   /// </summary>
   [Serializable]
   public class CANData : RawCAN
   {
      /// <summary>
      /// The name used to identify the CAN Signal when when used as a Data Source
      /// </summary>
      private string name = string.Empty;
      /// <summary>
      /// Gets or sets the name of the CAN Signal.
      /// </summary>
      /// <value>The name of the CAN Signal</value>
      public string Name
      {
         get { return this.name; }
         set
         {
            if (this.name != value)
            {
               this.name = value;
               this.OnNotify("Name");
            }
         }
      }
      /// <summary>
      /// The unit name associated with the CAN Signal
      /// </summary>
      private string units = string.Empty;
      /// <summary>
      /// Gets or sets the unit used to represent the CAN Signal.
      /// </summary>
      /// <value>The name of the unit used to represent the CAN Signal.</value>
      public string Units
      {
         get { return this.units; }
         set
         {
            if (this.units != value)
            {
               this.units = value;
               this.OnNotify("Units");
            }
         }
      }
      /// <summary>
      /// Scale factor value used to convert CAN value to inherent unit for CAN Signal
      /// </summary>
      private double scale = 1;
      /// <summary>
      /// Gets or sets the scale value of the CAN Signal.
      /// </summary>
      /// <value>The Scale of the CAN Signal.</value>
      public double Scale
      {
         get { return this.scale; }
         set
         {
            if (this.scale != value)
            {
               this.scale = value;
               this.OnNotify("Scale");
            }
         }
      }
      /// <summary>
      /// Offset value used in conjuntion with scale to convert CAN Raw value to a meaningfull value
      /// in terms of the signal.
      /// PhysicalValue = Scale*(RawValue+Offset)
      /// </summary>
      private double offset = 0;
      /// <summary>
      /// Gets or sets the Offset of the CAN Signal.
      /// </summary>
      /// <value>An offset to the raw value to aid conversion to a meaningful signal value.</value>
      public double Offset
      {
         get { return this.offset; }
         set
         {
            if (this.offset != value)
            {
               this.offset = value;
               this.OnNotify("Offset");
            }
         }
      }
      /// <summary>
      /// Minimum and Maximum both start at 0. Neither setter checks its value against the other
      /// one.
      /// </summary>
      private double minimum = 0;
      /// <summary>
      /// Gets or sets the minimum of the CAN Signal.
      /// </summary>
      /// <value>The minimum possible value of the CAN Signal (after conversion which uses the scale and offset fields).</value>
      public double Minimum
      {
         get { return this.minimum; }
         set
         {
            if (this.minimum != value)
            {
               this.minimum = value;
               this.OnNotify("Minimum");
            }
         }
      }
      private double maximum = 0;
      /// <summary>
      /// Gets or sets the maximum of the CAN Signal.
      /// </summary>
      /// <value>The maximum possible value of the CAN Signal (after conversion which uses the scale and offset fields).</value>
      public double Maximum
      {
         get { return this.maximum; }
         set
         {
            if (this.maximum != value)
            {
               this.maximum = value;
               this.OnNotify("Maximum");
            }
         }
      }

      /// <summary>
      /// Copies the values from this instance to the specified signal.
      /// </summary>
      /// <param name="signal">The signal to copy too.</param>
      public void Clone(CANData signal)
      {
         // This is an overload, not an override. A CANData passed through a RawCAN-typed reference
         // reaches the base method, which copies only the layout fields. Here the layout fields
         // are copied first.
         base.Clone(signal);

         signal.Name = this.Name;
         signal.Units = this.Units;
         signal.Scale = this.Scale;
         signal.Offset = this.Offset;
         signal.Minimum = this.Minimum;
         signal.Maximum = this.Maximum;
      }

      /// <summary>
      /// Compares the values the values held by this instance to the specified signals.
      /// </summary>
      /// <param name="signal">The signal to compare with.</param>
      public bool Equals(CANData signal)
      {
         // Compares the layout fields first, then compares Name and Units by string value. A null
         // signal throws NullReferenceException.
         return base.Equals(signal)
                && this.Name == signal.Name
                && this.Units == signal.Units
                && this.Scale == signal.Scale
                && this.Offset == signal.Offset
                && this.Minimum == signal.Minimum
                && this.Maximum == signal.Maximum;
      }

      /// <summary>
      /// Clears this instance values to their default values.
      /// </summary>
      public override void Clear()
      {
         // Resets the layout fields first. Scale goes back to 1 and the other fields go back to
         // their initial values.
         base.Clear();
         this.Name = string.Empty;
         this.Units = string.Empty;
         this.Scale = 1;
         this.Offset = 0;
         this.Minimum = 0;
         this.Maximum = 0;

      }
   }
}
