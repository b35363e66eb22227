using System;
using Melmevo.SatGen.Core;
using Newtonsoft.Json;
using Xunit;

namespace Melmevo.Tests.SatGen
{
    /// <summary>
    /// The imported trajectory as a scenario file stores it (SatGen.Core's ImportedTrajectoryData), written and read
    /// with type names as the scenario service does.
    /// </summary>
    public class ImportedTrajectoryDataTests
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects };

        [Fact]
        public void AdditionalParametersReadBackOnlyAsOrbitalParameters()
        {
            var parameters = new OrbitalTrajectoryParameters(false, 763, 97.4, new DateTime(2020, 2, 1), 2020, 32, OrbitalTrajectoryEpochMode.DateTime, 0.001519, 7250.647, 0, OrbitalTrajectoryMetricMode.SemiMajorAxis, 13.5204, 0, OrbitalTrajectoryLongitudeOfAscendingNodeMode.Epoch, 25.0143, 335.0916);
            string json = JsonConvert.SerializeObject(new ImportedTrajectoryData(ImportedTrajectoryData.ImportedDataType.OrbitalTrajectory, "orbit", false, parameters), Settings);

            var read = JsonConvert.DeserializeObject<ImportedTrajectoryData>(json, Settings);
            Assert.Equal(97.4, Assert.IsType<OrbitalTrajectoryParameters>(read.AdditionalParameters).Inclination);

            // A file whose additional parameters name another type is refused rather than read as that type.
            string otherType = json.Replace(typeof(OrbitalTrajectoryParameters).FullName + ", Melmevo.SatGen.Core", "System.Collections.Hashtable, mscorlib");
            Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<ImportedTrajectoryData>(otherType, Settings));
        }
    }
}
