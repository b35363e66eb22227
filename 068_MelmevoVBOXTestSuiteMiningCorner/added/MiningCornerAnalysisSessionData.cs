using System.Runtime.Serialization;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
    /// <summary>
    /// What the user gives for each session of the corner analysis: the haul truck's empty weight,
    /// from which a run is counted loaded (its weight more than 10 % above it) or unloaded, and the
    /// vehicle's identity for the report.
    /// </summary>
    [DataContract]
    public class MiningCornerAnalysisSessionData : SessionDataBase
    {
        [DataMember]
        private double? emptyVehicleWeight;
        [DataMember]
        private string vehicleId;
        [DataMember]
        private string vehicleSpecification;
        [DataMember]
        private string vehicleType;
        [DataMember]
        private string fleet;

        /// <summary>The vehicle's identity, specification, type and fleet, as the report prints them.</summary>
        public string VehicleId
        {
            get => vehicleId;
            set { vehicleId = value; RaisePropertyChanged(nameof(VehicleId)); }
        }

        public string VehicleSpecification
        {
            get => vehicleSpecification;
            set { vehicleSpecification = value; RaisePropertyChanged(nameof(VehicleSpecification)); }
        }

        public string VehicleType
        {
            get => vehicleType;
            set { vehicleType = value; RaisePropertyChanged(nameof(VehicleType)); }
        }

        public string Fleet
        {
            get => fleet;
            set { fleet = value; RaisePropertyChanged(nameof(Fleet)); }
        }

        /// <summary>The empty weight of the vehicle; none when the user gave none (every run is then unloaded).</summary>
        public double? EmptyVehicleWeight
        {
            get => emptyVehicleWeight;
            set
            {
                emptyVehicleWeight = value;
                RaisePropertyChanged(nameof(EmptyVehicleWeight));
            }
        }
    }
}
