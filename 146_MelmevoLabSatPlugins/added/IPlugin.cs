namespace Melmevo.LabSat.Plugins
{
    /// <summary>
    /// A plug-in as the LabSat program lists it: exported through MEF as IPlugin, with optional
    /// settings, record and replay views.
    /// </summary>
    public interface IPlugin
    {
        string Name { get; }

        string Version { get; }

        bool Enabled { get; set; }

        bool HasSettings { get; }

        object Settings { get; }

        bool SupportsRecord { get; }

        object Record { get; }

        bool RecordExpanded { get; set; }

        bool SupportsReplay { get; }

        object Replay { get; }

        bool ReplayExpanded { get; set; }

        void Enable();

        void Disable();
    }
}
