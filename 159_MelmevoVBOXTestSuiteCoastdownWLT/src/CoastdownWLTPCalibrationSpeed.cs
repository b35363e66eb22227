/*
 * Holds one calibration target speed for data contract serialization, where only the private field
 * is stored, and raises a property-change notification each time the public property is set.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.CoastdownWLTPTest
{
   [DataContract]
   public class CoastDownWLTPCalibrationSpeed : INotifyPropertyChanged
   {
      [DataMember]
      private double targetSpeed;

      public double TargetSpeed
      {
         get
         {
            return targetSpeed;
         }
         set
         {
            targetSpeed = value;
            PropertyChanged.Raise(this, "TargetSpeed");
         }
      }

      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// Runs after deserialization, when the field has been filled directly without going through
      /// the setter, so no change notification is raised at that point.
      /// </summary>
      [OnDeserialized]
      private void OnDataContractDeserialized(StreamingContext context)
      {
         Initialise();
      }

      private void Initialise()
      {
      }
   }
}
