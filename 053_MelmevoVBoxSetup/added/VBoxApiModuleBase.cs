using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A module of a unit that is set up through the unit's API: its channels and what is logged
    /// and sent.
    /// </summary>
    public abstract class VBoxApiModuleBase : BasePropertyChanged
    {
    }

    /// <summary>
    /// An API module with no settings of its own beyond its channels.
    /// </summary>
    public class DefaultVBoxApiModule : VBoxApiModuleBase
    {
    }

    /// <summary>
    /// An API module that the user can calibrate.
    /// </summary>
    public abstract class VboxApiModuleWithCalibration : VBoxApiModuleBase
    {
    }
}
