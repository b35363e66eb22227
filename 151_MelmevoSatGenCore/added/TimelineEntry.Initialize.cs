namespace Melmevo.SatGen.Core;

public partial class TimelineEntry
{
    /// <summary>
    /// Readies an entry read from a scenario file: its changes keep the rule that <see cref="AddSatelliteChange"/>
    /// keeps, at most one change per constellation and PRN (the last one read wins, in the first one's place).
    /// </summary>
    public void Initialize()
    {
        var changes = this.satelliteChanges.ToList();
        this.satelliteChanges.Clear();
        foreach (var change in changes)
        {
            int index = this.satelliteChanges.FindIndex(x => x.ConstellationType == change.ConstellationType && x.Prn == change.Prn);
            if (index >= 0)
                this.satelliteChanges[index] = change;
            else
                this.satelliteChanges.Add(change);
        }
    }
}
