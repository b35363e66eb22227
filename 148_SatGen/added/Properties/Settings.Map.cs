using System.Configuration;

namespace Melmevo.SatGen.Properties
{
    internal sealed partial class Settings
    {
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int RFMode
        {
            get => (int)this[nameof(RFMode)];
            set => this[nameof(RFMode)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool CenterOnCurrentLocation
        {
            get => (bool)this[nameof(CenterOnCurrentLocation)];
            set => this[nameof(CenterOnCurrentLocation)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool MapZoomToCurrentLocation
        {
            get => (bool)this[nameof(MapZoomToCurrentLocation)];
            set => this[nameof(MapZoomToCurrentLocation)] = value;
        }
    }
}
