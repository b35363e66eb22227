/*
 * Describes a coastdown speed band by its start and end speed, serialized through the two private
 * fields, with a change notification from each setter. The band's identity is a text key built
 * from both speeds, while the display form converts them into the configured speed unit and
 * rounding. Equality compares the two stored speeds exactly.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;

using Melmevo.DataSource;
using Melmevo.Utilities;

using static Melmevo.DataSource.FormatOptions;

using SpeedConstants = Melmevo.DataSource.SpeedConstants;

namespace Melmevo.VBOXTestSuite.CoastdownWLTPTest
{
   [DataContract]
   public class CoastdownWLTPCondition : INotifyPropertyChanged
   {
      #region FIELDS
      [DataMember]
      private double startSpeed;
      [DataMember]
      private double endSpeed;
      #endregion

      #region PROPERTIES

      public string Id => CategoryID;

      public double StartSpeed
      {
         get => startSpeed;
         set
         {
            startSpeed = value;
            PropertyChanged.Raise(this, "StartSpeed");
         }
      }

      public double EndSpeed
      {
         get => endSpeed;
         set
         {
            endSpeed = value;
            PropertyChanged.Raise(this, "EndSpeed");
         }
      }

      /// <summary>
      /// Invariant culture keeps the key the same across locales, so 80 and 20.5 give "80-20.5"
      /// rather than "80-20,5".
      /// </summary>
      public string CategoryID => startSpeed.ToString(CultureInfo.InvariantCulture) + "-" + endSpeed.ToString(CultureInfo.InvariantCulture);

      /// <summary>
      /// Both fields are kept in the default speed unit, so the conversion and rounding here affect
      /// only the displayed text, which is formatted in the current culture.
      /// </summary>
      public string CategoryDisplay => Math.Round(SpeedConstants.ConvertFromDefaultSpeedUnit(startSpeed, Instance.Speed.Units), Instance.Speed.DecimalPlaces).ToString() + 
                                       " - " + Math.Round(SpeedConstants.ConvertFromDefaultSpeedUnit(endSpeed, Instance.Speed.Units), Instance.Speed.DecimalPlaces).ToString();
      #endregion
      public override bool Equals(object obj)
      {
         CoastdownWLTPCondition item = obj as CoastdownWLTPCondition;

         if (item == null)
         {
            return false;
         }
         return (startSpeed == item.startSpeed && endSpeed == item.endSpeed);
      }

      public override int GetHashCode()
      {
         return (startSpeed.ToString() + endSpeed.ToString()).GetHashCode();
      }

      public event PropertyChangedEventHandler PropertyChanged;
   }
}
