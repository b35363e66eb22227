using System;
using Melmevo.DataTypes.Properties;
namespace Melmevo.DataTypes
{
   /// <summary>
   /// Holds the receiver's solution type code. -1 shows No Data, and any code outside -1 to 5 shows
   /// Unknown.
   /// </summary>
   public struct solutionType
   {
      private int data;

      #region constructor
      public solutionType(int value)
      {
         this.data = value;
      }
      #endregion

      #region switch operators
      public static implicit operator solutionType(int value)
      {
         return new solutionType(value);
      }

      public static implicit operator int(solutionType value)
      {
         return value.data;
      }
      #endregion

      /// <summary>
      /// Displays the Solution Type for the GPS receiver, if applicable.
      /// </summary>
      /// <returns>a string providing a description of the Solution Type: 
      /// "No Data; "No Solution" (data = 0); "Stand Alone" (data = 1); "Code Differential" (data = 2); "RTK Float" (data = 3).</returns>
      public override string ToString()
      {
         string SolType;
         switch (data)
         {
            case -1:
               SolType = Resources.NoData;
               break;
            case 0:
               SolType = Resources.NoSolution;
               break;
            case 1:
               SolType = Resources.StandAlone;
               break;
            case 2:
               SolType = Resources.CodeDiff;
               break;
            case 3:
               SolType = Resources.RTKFloat;
               break;
            case 4:
               SolType = Resources.RTKFixed;
               break;
            case 5:
               SolType = Resources.FixedPos;
               break;
            default:
               SolType = Resources.Unknown;
               break;
         }
         return SolType;
      }
   }

   /// <summary>
   /// A trigger time that holds either seconds or raw counts, depending on the unit type passed to
   /// ToString.
   /// </summary>
   public struct triggerEventTime
   {
      private double data;

      public triggerEventTime(double value)
      {
         this.data = value;
      }

      public static implicit operator triggerEventTime(double value)
      {
         return new triggerEventTime(value);
      }

      public static implicit operator double(triggerEventTime value)
      {
         return value.data;
      }

      // IMPORTANT: Need to know the sample rate in order to properly convert the counts
      public string ToString(int? unitType, double sampleRateHz, triggerEventTimeFormat Format)
      {
         // A Format value other than seconds or counts returns this empty string.
         string retString = "";
         // used for calculating for the count input type
         double countSeconds = 0;

         // type casting from nullable to normal int
         int unitType31;
         // A null unitType becomes 0 here, but it is rejected below before the value is used.
         unitType31 = unitType.GetValueOrDefault();

         // check if null
         if (unitType != null)
         {
            // first bunch of unit types are not based on count
            switch(unitType31)
            {
               // These unit types already hold seconds. Asking for counts on them throws
               // ArgumentException.
               case 22:
               case 36:
               case 39:
               case 41:
               case 48:
               case 50:
               case 58:
               case 60:
                  switch (Format)
                  {
                     case triggerEventTimeFormat.seconds:
                        retString = data.ToString("0.00000");
                        break;
                     case triggerEventTimeFormat.counts:
                        throw new System.ArgumentException("triggerEventTime.ToString(): Invalid Format specified for unitType");                     
                  }
                  break;
               // all of the rest which use count
               default: 
                  // All other unit types hold counts, and seconds = counts / 11570 / sampleRateHz.
                  // For example, 115700 counts at 10 Hz gives "1.00000".
                  switch(Format)
                  {
                     case triggerEventTimeFormat.seconds:
                        // Checked explicitly because a double divided by zero gives Infinity
                        // rather than throwing.
                        if (sampleRateHz == 0)
                        {
                           throw new System.DivideByZeroException("triggerEventTime.ToString(): sampleRateHz = 0");
                        }
                        else
                        {
                           countSeconds = data/11570.0/sampleRateHz;
                           retString = countSeconds.ToString("0.00000");
                        }
                        break;
                     case triggerEventTimeFormat.counts:
                        // Pads counts to five digits and rounds any fraction, so 42.6 becomes
                        // "00043".
                        retString = data.ToString("00000");
                        break;
                  }
                  break;
            }
         }
         else
         {
            throw new System.ArgumentNullException("triggerEventTime.ToString(): unitType = null");
         }
         
         return retString;
      }
   }
}
