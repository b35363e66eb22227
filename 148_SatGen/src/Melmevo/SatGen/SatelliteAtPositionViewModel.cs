using Melmevo.SatGen.Core;
using Melmevo.Utilities;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Row for one satellite at a position. Sky data is read from the observation, while the user's
    /// selection and attenuation are stored in the timeline change.
    /// </summary>
    public class SatelliteAtPositionViewModel : BaseViewModel
    {
        internal readonly SatelliteTimelineChange timelineChange;
        private readonly SatelliteObservation _observation;

        public SatelliteAtPositionViewModel(SatelliteTimelineChange satelliteTimelineChange, SatelliteObservation satelliteObservation)
        {
            timelineChange = satelliteTimelineChange;
            _observation = satelliteObservation;
        }

        #region Properties

        public int Prn => timelineChange.Prn;
        public double Azimuth => _observation.Azimuth;
        public double Elevation => _observation.Elevation;
        public bool IsAscending => _observation.IsAscending;
        public bool IsVisible => _observation.IsVisible;

        public int Health => _observation.Health;

        /// <summary>Gets or sets whether this satellite will be seen by the receiver, this is <see langword="true"/> if the satellite
        /// has been selected and will be visible; otherwise this is <see langword="false"/>.</summary>
        public bool Selected
        {
            get => timelineChange.Selected;

            set
            {
                timelineChange.Selected = value;
                OnPropertyChangedUI(nameof(Selected));
                // AttenuationText depends on Selected, so both are raised.
                OnPropertyChangedUI(nameof(AttenuationText));
            }
        }

        /// <summary>Gets or sets the attenuation for the calculated vacuum signal</summary>
        public double Attenuation
        {
            get => timelineChange.Attenuation;

            set
            {
                timelineChange.Attenuation = value;
                OnPropertyChangedUI(nameof(Attenuation));
                OnPropertyChangedUI(nameof(AttenuationText));
            }
        }

        /// <summary>
        /// Shows "-" when not selected. When selected, 3.5 gives "3.5 dB", formatted with the
        /// current culture.
        /// </summary>
        public string AttenuationText => Selected ? $"{Attenuation} dB" : "-";

        #endregion

        /// <summary>
        /// Writes both values without raising property changes, so callers must refresh the
        /// bindings themselves.
        /// </summary>
        public void Update(bool selected, double attenuation)
        {
            timelineChange.Selected = selected;
            timelineChange.Attenuation = attenuation;
        }
    }
}
