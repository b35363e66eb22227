using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Hotkeys that panels register while they are shown (the waypoint panel's jumps to the neighbouring
    /// markers) and that are not saved with the user's settings.
    /// </summary>
    internal static class HotkeyManager
    {
        public static ObservableCollection<KeyBinding> NonPersistableHotkeys { get; } = new ObservableCollection<KeyBinding>();
    }
}
