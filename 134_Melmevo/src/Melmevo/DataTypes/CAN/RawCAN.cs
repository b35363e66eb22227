using System;
using System.ComponentModel;

namespace Melmevo.DataTypes.CAN
{
   /// <summary>
   /// Describes where one signal sits inside a CAN frame. Each setter raises PropertyChanged only
   /// when the value actually changes, so assigning the same value sends no notification.
   /// </summary>
   [Serializable]
   public class RawCAN : INotifyPropertyChanged
   {
      private uint identifier = 0;
      /// <summary>
      /// Gets or sets the identifier of the CAN Signal
      /// </summary>
      /// <value>The identifier.</value>
      public uint Identifier
      {
         get { return this.identifier; }
         set
         {
            if (this.identifier != value)
            {
               this.identifier = value;
               this.OnNotify("Identifier");
            }
         }
      }

      /// <summary>
      /// The start position in the CAN 8 byte data that this signal occupies
      /// </summary>
      private byte startBit = 0;
      /// <summary>
      /// Gets or sets the start bit of the CAN Signal
      /// </summary>
      /// <value>The start bit.</value>
      public byte StartBit
      {
         get { return this.startBit; }
         set
         {
            if (this.startBit != value)
            {
               this.startBit = value;
               this.OnNotify("StartBit");
            }
         }
      }

      /// <summary>
      /// The Number of bits that make up this signal (the length of the signal)
      /// </summary>
      private byte length = 0;
      /// <summary>
      /// Gets or sets the length of the CAN Signal
      /// </summary>
      /// <value>The length.</value>
      public byte Length
      {
         get { return this.length; }
         set
         {
            if (this.length != value)
            {
               this.length = value;
               this.OnNotify("Length");
            }
         }
      }

      /// <summary>
      /// Defaults to 8, the full frame length. Clear sets this value again.
      /// </summary>
      private byte dlc = 8;
      /// <summary>
      /// Gets or sets the DLC of the CAN Signal
      /// </summary>
      /// <value>The DLC.</value>
      public byte DLC
      {
         get { return this.dlc; }
         set
         {
            if (this.dlc != value)
            {
               this.dlc = value;
               this.OnNotify("DLC");
            }
         }
      }

      /// <summary>
      /// The planned endian for reading Intel or Motorola
      /// </summary>
      private Endians endian = Endians.Intel;
      /// <summary>
      /// Gets or sets the Endians of the CAN Signal
      /// </summary>
      /// <value>The Endian mode of the signal This can be Intel or Motorola</value>
      public Endians Endian
      {
         get { return this.endian; }
         set
         {
            if (this.endian != value)
            {
               this.endian = value;
               this.OnNotify("Endian");
            }
         }
      }

      /// <summary>
      /// You can have an extended or standard Identifier for a CAN Signal.    
      /// </summary>
      private IdFormats idFormat = IdFormats.Standard;
      /// <summary>
      /// Gets or sets the ID format of the CAN Signal
      /// </summary>
      /// <value>The id format of the signal This can be Standard or Extended</value>
      public IdFormats IdFormat
      {
         get { return this.idFormat; }
         set
         {
            if (this.idFormat != value)
            {
               this.idFormat = value;
               this.OnNotify("IdFormat");
            }
         }
      }

      /// <summary>
      /// Signals can be Signed or Unsigned
      /// </summary>
      private DataFormats dataFormat = DataFormats.Unsigned;
      /// <summary>
      /// Gets or sets the data format of the CAN Signal
      /// </summary>
      /// <value>The data format of the signal This can be Signed or Unsigned</value>
      public DataFormats DataFormat
      {
         get { return this.dataFormat; }
         set
         {
            if (this.dataFormat != value)
            {
               this.dataFormat = value;
               this.OnNotify("DataFormat");
            }
         }
      }

      /// <summary>
      /// Copies the values from this instance to the specified signal.
      /// </summary>
      /// <param name="signal">The signal to copy too.</param>
      public virtual void Clone(RawCAN signal)
      {
         // Copies through the target's setters, so the target raises one notification for each
         // field that differs.
         signal.Identifier = this.Identifier;
         signal.StartBit = this.StartBit;
         signal.Length = this.Length;
         signal.DLC = this.DLC;
         signal.Endian = this.Endian;
         signal.IdFormat = this.IdFormat;
         signal.DataFormat = this.DataFormat;
      }

      /// <summary>
      /// Compares the values the values held by this instance to the specified signals.
      /// </summary>
      /// <param name="signal">The signal to compare with.</param>
      public virtual bool Equals(RawCAN signal)
      {
         // This overloads object.Equals rather than overriding it, so it is chosen only when the
         // argument is typed as RawCAN or a subclass. A null signal throws NullReferenceException.
         return this.Identifier == signal.Identifier
             && this.StartBit == signal.StartBit
             && this.Length == signal.Length
             && this.DLC == signal.DLC
             && this.Endian == signal.Endian
             && this.IdFormat == signal.IdFormat
             && this.DataFormat == signal.DataFormat;
      }

      /// <summary>
      /// Clears this instance values to their default values.
      /// </summary>
      public virtual void Clear()
      {
         // Resets through the setters, so listeners hear about each field that changes. The values
         // match the field initialisers.
         this.Identifier = 0;
         this.StartBit = 0;
         this.Length = 0;
         this.DLC = 8;
         this.Endian = Endians.Intel;
         this.IdFormat = IdFormats.Standard;
         this.DataFormat = DataFormats.Unsigned;
      }
      /// <summary>
      /// Applying NonSerialized to the backing field keeps subscribers out of the serialized graph.
      /// As a result, a deserialized instance has no handlers attached.
      /// </summary>
      [field: NonSerialized]
      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// Protected so that derived signal types can raise notifications for their own properties.
      /// </summary>
      protected void OnNotify(string PropertyName)
      {
         if (this.PropertyChanged != null)
            this.PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
      }
   }
}
