using System.IO;
using System.Linq;
using Melmevo.Gnss;

internal partial class AlmanacViewModel
{
    /// <summary>
    /// Takes the constellation's almanac settings from a scenario that was loaded (or made new): its name and
    /// the scenario's almanac state.
    /// </summary>
    public void OnScenarioDeserialised(Melmevo.SatGen.Core.Scenario scenario)
    {
        this.DisplayName = this.constellationType.ToLongName();
        this.UpdateAlmanacInfo(scenario);
    }

    /// <summary>
    /// Reads the constellation's almanac mode, file, text and file history from the scenario and its loading
    /// state from the almanac service. A user-defined almanac without a file that exists is an error.
    /// </summary>
    public void UpdateAlmanacInfo(Melmevo.SatGen.Core.Scenario scenario)
    {
        if (scenario == null)
        {
            return;
        }

        this.AlmanacMode = scenario.AlmanacModes.TryGetValue(this.constellationType, out AlmanacMode mode) ? mode : default;
        this.AvailableAlmanacPaths = scenario.AlmanacHistory.TryGetValue(this.constellationType, out var history) ? history.ToList() : Enumerable.Empty<string>();
        this.AlmanacPath = scenario.AlmanacPaths.TryGetValue(this.constellationType, out string path) ? path : null;
        this.RawAlmanac = scenario.RawAlmanacs.TryGetValue(this.constellationType, out string raw) ? raw : null;
        this.IsLoadingAlmanac = this.almanacService.IsLoadingAlmanacs.TryGetValue(this.constellationType, out bool loading) && loading;
        this.HasError = this.AlmanacMode == AlmanacMode.UserDefined && (string.IsNullOrEmpty(this.AlmanacPath) || !File.Exists(this.AlmanacPath));
    }
}
