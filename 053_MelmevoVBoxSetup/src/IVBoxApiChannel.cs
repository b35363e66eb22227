using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Ideally used to represent a GUI-related item based around VBox API channels.
    /// </summary>
    public interface IVBoxApiChannel : IApiChannel, ILiveData, IEditableObject
    {
        /// <summary>
        /// Read-only list of units the user can choose from for this channel.
        /// </summary>
        ReadOnlyCollection<string> AvailableUnits { get; }

        /// <summary>
        /// How the channel is used by advanced logging, CAN pass-through and output configure.
        /// </summary>
        AdvancedLoggingUsage AdvancedLoggingUsage { get; set; }

        CanPassThroughUsage CanPassThroughUsage { get; set; }

        OutputConfigureUsage OutputConfigureUsage { get; set; }

        /// <summary>
        /// Indicates whether the channel's offset may be rewritten.
        /// (Since some channels are reserved)
        /// </summary>
        bool CanEditOffset { get; }

        /// <summary>
        /// Indicates whether the channel may have an extended name assigned
        /// to it or not.
        /// (Since some channels are reserved)
        /// </summary>
        bool CanEditName { get; }

        /// <summary>
        /// Indicates whether the channel's scale may be rewritten or not.
        /// (Since some channels are reserved)
        /// </summary>
        bool CanEditScale { get; }

        /// <summary>
        /// Indicates whether the channel's units may be rewritten or not.
        /// (Since some channels are reserved)
        /// </summary>
        bool CanEditUnits { get; }

        /// <summary>
        /// Set once an edit is made; cleared only through ClearHasBeenEdited.
        /// </summary>
        bool HasBeenEdited { get; }

        /// <summary>
        /// If true, then the radio button is disable, and the logging isn't allowed.
        /// False means normal logging.
        /// </summary>
        bool IsLoggingDisabled { get; set; }

        /// <summary>
        /// True while an edit begun through IEditableObject is still in progress.
        /// </summary>
        bool IsEditing { get; }

        /// <summary>
        /// Does the checks to see if the channel information is configured correctly. This includes checking values are only edited when the VBox firmware supports them.
        /// (This allows us to delegate the responsibility to the channel, rather than searching for whether they are different from the ram file and module channel).
        /// </summary>
        bool IsConfiguredOk { get; }

        /// <summary>
        /// Resets the edited flag, for example after the settings have been written.
        /// </summary>
        void ClearHasBeenEdited();

        /// <summary>
        /// Lets outside code raise change notification for a named property.
        /// </summary>
        void RaisePropertyChanged(string propertyName);
    }
}
