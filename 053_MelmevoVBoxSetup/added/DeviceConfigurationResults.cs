namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The outcome of configuring a module from a settings file's module entry (the VBOX 4
    /// module's ConfigureRsfModule, 091): the module was found among the unit's modules and
    /// configured, or no module of the entry's type and serial number was found.
    /// </summary>
    public enum DeviceConfigurationResults
    {
        Configured,
        NoModuleFound,
    }
}
