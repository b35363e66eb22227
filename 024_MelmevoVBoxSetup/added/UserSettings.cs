namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The user's choices for ModuleSetup.
    /// </summary>
    public class UserSettings
    {
        /// <summary>Connect to a unit as soon as its port appears.</summary>
        public bool AutoConnect { get; set; }
    }
}
