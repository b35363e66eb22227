using System.Collections.ObjectModel;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Utilities;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// The parameters of a simulation, handed to every signal generator and navigation message builder: the
    /// signals and constellations simulated, the time interval, the receiver's trajectory and the output the
    /// samples go to, with the options the caller sets (elevation mask, attenuation, atmosphere models, signal
    /// level mode, satellite count limits). The limits may change while the simulation runs, so changes are
    /// announced.
    /// </summary>
    public sealed partial class SimulationParams : BasePropertyChanged
    {
        private SatCountLimitMode satCountLimitMode;
        private int automaticSatCountLimit;

        public SimulationParams(SignalType[] signalTypes, IReadOnlyList<Constellation> constellations, in Range<GnssTime, GnssTimeSpan> interval, Trajectory trajectory, Output output)
        {
            SignalTypes = signalTypes ?? throw new ArgumentNullException(nameof(signalTypes));
            Constellations = constellations ?? throw new ArgumentNullException(nameof(constellations));
            Interval = interval;
            Trajectory = trajectory ?? throw new ArgumentNullException(nameof(trajectory));
            Output = output ?? throw new ArgumentNullException(nameof(output));

            // The signals of the catalogue that the simulation generates, and a level per signal (0 dB: the
            // nominal level, lowered by Attenuation where the generators apply it).
            Signals = Signal.AllSignals.Where(signal => signalTypes.Contains(signal.SignalType)).ToList();
            SignalLevels = new ReadOnlyDictionary<SignalType, double[]>(Signals.ToDictionary(signal => signal.SignalType, signal => new double[] { 0 }));

            SatCountLimits = Constellation.ConstellationTypes.ToDictionary(type => type, type => int.MaxValue);
        }

        public SignalType[] SignalTypes { get; }

        public IReadOnlyList<Signal> Signals { get; }

        public ReadOnlyDictionary<SignalType, double[]> SignalLevels { get; }

        public IReadOnlyList<Constellation> Constellations { get; }

        public Range<GnssTime, GnssTimeSpan> Interval { get; }

        public Trajectory Trajectory { get; }

        public Output Output { get; }

        /// <summary>The output as a live output (a LabSat playing in real time), or null for a file.</summary>
        public ILiveOutput LiveOutput => Output as ILiveOutput;

        /// <summary>The elevation mask in radians; null for the true horizon.</summary>
        public double? ElevationMask { get; set; }

        public double Attenuation { get; set; }

        public IonosphericModel IonosphericModel { get; set; }

        public TroposphericModel TroposphericModel { get; set; }

        public LeapSeconds LeapSeconds { get; set; }

        public SignalLevelMode SignalLevelMode { get; set; }

        public SimulationPriority SimulationPriority { get; set; } = SimulationPriority.Normal;

        /// <summary>How far ahead of real time a live output is fed, to make up for its latency.</summary>
        public double OutputAdvanceSeconds { get; set; }

        /// <summary>The simulated time generated at a time.</summary>
        public GnssTimeSpan SliceSpan { get; set; } = GnssTimeSpan.FromMilliSeconds(Simulation.MinimumSliceTimeMilliseconds);

        public SatCountLimitMode SatCountLimitMode
        {
            get => satCountLimitMode;
            set
            {
                if (value == satCountLimitMode)
                {
                    return;
                }

                satCountLimitMode = value;
                OnPropertyChanged(nameof(SatCountLimitMode));
            }
        }

        public int AutomaticSatCountLimit
        {
            get => automaticSatCountLimit;
            set
            {
                if (value == automaticSatCountLimit)
                {
                    return;
                }

                automaticSatCountLimit = value;
                OnPropertyChanged(nameof(AutomaticSatCountLimit));
            }
        }

        /// <summary>The most satellites of each constellation simulated together (manual mode).</summary>
        public Dictionary<ConstellationType, int> SatCountLimits { get; }
    }
}
