namespace Melmevo.VBox.Setup
{
    using System.Windows.Input;

    /// <summary>
    /// This is the interface which allows system statistics on the ADAS to be shown to the user
    /// </summary>
    public interface IAdasSurvey
    {
        /// <summary>
        /// Gets the caption associated with this Vehicle.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Gets the command that is executed when the OK button is clicked.
        /// </summary>
        ICommand OK { get; }

        /// <summary>
        /// Gets the command that is executed when the Cancel button is clicked.
        /// </summary>
        ICommand Cancel { get; }

        /// <summary>
        /// Gets the command that is executed when the Load button is clicked.
        /// </summary>
        ICommand LoadSettings { get; }

        /// <summary>
        /// Gets the command that is executed when the Save button is clicked.
        /// </summary>
        ICommand SaveSettings { get; }

        /// <summary>
        /// Gets a value indicating whether Gets whether RTK is supported on the current unit.
        /// </summary>
        bool IsRtkSupported { get; }

        /// <summary>
        /// Gets a value indicating whether the RTK status is ok. (used to determine whether to show the warning triangle).
        /// </summary>
        bool IsRtkStatusOk { get; }

        /// <summary>
        /// Gets a value indicating whether is load supported. Used by sprint ADAS and Pro ADAS.
        /// </summary>
        bool IsLoadSupported { get; }

        /// <summary>
        /// Gets a value indicating whether is save supported. Used by sprint ADAS and Pro ADAS.
        /// </summary>
        bool IsSaveSupported { get; }
    }
}
