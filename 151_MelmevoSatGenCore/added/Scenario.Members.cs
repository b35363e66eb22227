using Melmevo.Almanacs;

namespace Melmevo.SatGen.Core
{
    public sealed partial class Scenario
    {
        private Dictionary<ConstellationType, List<SatelliteData>> initialSatellites;

        /// <summary>
        /// The satellites the scenario starts with, by constellation (the timeline's first entry is seeded from
        /// them when they are given, else from the satellites visible at the simulation time).
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "InitialSatellites")]
        public Dictionary<ConstellationType, List<SatelliteData>> InitialSatellites
        {
            get => initialSatellites;
            set
            {
                initialSatellites = value;
                IsChanged = true;
                OnPropertyChanged(nameof(InitialSatellites));
            }
        }

        /// <summary>Whether the scenario has changes not saved (<see cref="IsChanged"/>).</summary>
        public bool IsDirty => IsChanged;

        /// <summary>The kind of the imported trajectory (Unknown when none is imported).</summary>
        public ImportedTrajectoryData.ImportedDataType TrajectoryType
            => ImportedTrajectoryData?.DataType ?? ImportedTrajectoryData.ImportedDataType.Unknown;

        /// <summary>The file the trajectory was imported from (empty when none is imported).</summary>
        public string TrajectoryFilePath => ImportedTrajectoryData?.FilePath ?? string.Empty;

        /// <summary>The UTC date and time the scenario starts (<see cref="SimulationTime"/>).</summary>
        public DateTime StartDateTime => SimulationTime;

        /// <summary>Adds the almanac file to the constellation's history of almanac files.</summary>
        public void AddAlmanacFileToHistory(ConstellationType constellationType, string almanacPath)
            => AddToAlmanacHistory(constellationType, almanacPath);

        /// <summary>
        /// Sets (or, with null, clears) the constellation's almanac; the constellation simulates with it. Returns
        /// whether an almanac is set.
        /// </summary>
        public bool SetAlmanac(ConstellationType constellationType, Almanac almanac)
        {
            using (almanacSyncLock.Lock())
            {
                almanacs[constellationType] = almanac;
                if (Constellations.TryGetValue(constellationType, out Constellation constellation))
                {
                    constellation.Almanac = almanac;
                }
            }

            if (almanac != null)
            {
                AddToAlmanacHistory(constellationType, almanac.FilePath);
            }

            IsChanged = true;
            OnPropertyChanged(nameof(Almanacs));
            return almanac != null;
        }
    }
}
