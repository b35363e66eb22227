/*
 * Records one satellite's selection and attenuation for a timeline. It is serialized with
 * Newtonsoft.Json using only the marked properties and is rebuilt through the primary constructor.
 */
using Newtonsoft.Json;
using Melmevo.Gnss;

namespace Melmevo.SatGen.Core;

[method: JsonConstructor]
[JsonObject(MemberSerialization.OptIn)]
public class SatelliteTimelineChange(ConstellationType constellationType, int prn, bool selected, double attenuation) : BaseModel
{
    #region Members
    private bool isSelected = selected;
    private double attenuation = attenuation;

    /// <summary>
    /// Constellation and PRN identify the satellite and cannot change after construction.
    /// </summary>
    private readonly ConstellationType constellationType = constellationType;
    private readonly int prn = prn;
    #endregion

    #region Public properties
    [JsonProperty(PropertyName = nameof(ConstellationType))]
    public ConstellationType ConstellationType
        => this.constellationType;

    [JsonProperty(PropertyName = nameof(Prn))]
    public int Prn
        => this.prn;

    [JsonProperty(PropertyName = nameof(Selected))]
    public bool Selected
    {
        get => this.isSelected;
        // Raises a change notification on every assignment, even when the value is the same.
        set
        {
            this.isSelected = value;
            OnPropertyChanged();
        }
    }

    [JsonProperty(PropertyName = nameof(Attenuation))]
    public double Attenuation
    {
        get => this.attenuation;
        set
        {
            this.attenuation = value;
            OnPropertyChanged();
        }
    }
    #endregion
}
