/*
 * Reports Ethernet presence and pending changes, and applies updated Ethernet settings.
 */
namespace Melmevo.VBox.Setup
{
    public interface IEthernet
    {
        bool HasEthernet { get; }

        bool EthernetSettingsHaveChanged { get; }

        void UpdateEthernetSettings();

    }
}
