using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;

/// <summary>
/// One constellation's satellites in the live output's satellite console: the satellites the
/// simulation currently sees, the output's signals and their levels, and whether the satellites'
/// attenuations are moved together.
/// </summary>
internal class SatelliteGroup : Melmevo.Utilities.Win.BasePropertyChanged
{
    private readonly Constellation constellation;
    private bool attenuationsLinked;

    public SatelliteGroup(Constellation constellation, IReadOnlyList<Satellite> visibleSatellites, IReadOnlyList<Signal> signals, ReadOnlyDictionary<SignalType, double[]> levels)
    {
        this.constellation = constellation;
        this.UpdateSatelliteLists(visibleSatellites, signals, levels, forceRefresh: true);
    }

    public ConstellationType ConstellationType => this.constellation.ConstellationType;

    /// <summary>
    /// The satellites the simulation currently sees, in the simulation's order.
    /// </summary>
    public BindingList<Satellite> Satellites { get; } = new BindingList<Satellite>();

    public IReadOnlyList<Signal> Signals { get; private set; }

    public ReadOnlyDictionary<SignalType, double[]> Levels { get; private set; }

    public bool AttenuationsLinked
    {
        get => this.attenuationsLinked;
        set
        {
            if (value == this.attenuationsLinked)
            {
                return;
            }

            this.attenuationsLinked = value;
            this.OnPropertyChanged();
        }
    }

    /// <summary>
    /// Takes the simulation's current satellites, signals and levels. The satellite list is rebuilt
    /// only when the visible satellites changed, or when <paramref name="forceRefresh"/> is set.
    /// </summary>
    public void UpdateSatelliteLists(IReadOnlyList<Satellite> visibleSatellites, IReadOnlyList<Signal> signals, ReadOnlyDictionary<SignalType, double[]> levels, bool forceRefresh)
    {
        this.Signals = signals;
        this.Levels = levels;
        IReadOnlyList<Satellite> visible = visibleSatellites ?? new Satellite[0];
        if (forceRefresh || !this.Satellites.SequenceEqual(visible))
        {
            this.Satellites.RaiseListChangedEvents = false;
            this.Satellites.Clear();
            foreach (Satellite satellite in visible)
            {
                this.Satellites.Add(satellite);
            }

            this.Satellites.RaiseListChangedEvents = true;
            this.Satellites.ResetBindings();
        }

        this.OnPropertyChanged(nameof(this.Signals));
        this.OnPropertyChanged(nameof(this.Levels));
    }
}
