using System.Collections.Generic;
using System.Reflection;
using System.Text;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.Eeprom;
using Melmevo.Geodetics;
using Melmevo.VBox.Setup.Properties;
using Melmevo.WPF.Utilities;

namespace Melmevo.VBox.Setup;

/// <summary>
/// Base for modules that carry a satellite positioning engine; subclasses supply the engine and its
/// revision, and may override the version and extra-command hooks.
/// </summary>
public abstract class MelmevoGpsModule : MelmevoModule, IGpsEngine
{
    #region Protected Fields

    protected GpsEngine gps;
    protected Dgps dgps;

    #endregion Protected Fields

    #region Public Properties

    public abstract GpsEngine Gps { get; set; }

    public byte FirmwareRevision { get; internal set; }

    public byte HardwareRevision { get; internal set; }

    #endregion Public Properties

    #region Constructor

    protected MelmevoGpsModule(ModuleSetup moduleSetup) : this(moduleSetup, null)
    {
    }

    protected MelmevoGpsModule(ModuleSetup moduleSetup, Assembly assembly) : base(moduleSetup, assembly)
    {
    }

    #endregion Constructor

    #region Public Methods

    /// <summary>
    /// Gets any extra information needed for updating the GPS engine of a particular device. This is used to
    /// have backwards compatibility with older GPS revisions and retaining setup options that where there
    /// before any updates.
    /// </summary>
    /// <param name="gpsEngineNumber">The GPS engine that the information will update.</param>
    /// <returns>A list of string commands to be sent to the GPS engine as part of the GPS engine update.</returns>
    public virtual List<string> GetExtraGpsEngineInformation(GpsEngineNumber gpsEngineNumber) => null;

    /// <summary>
    /// Gets the hardware version of the GPS engine.
    /// </summary>
    /// <returns>A string stating the type of receiver and the version. If the engine can't be found empty string will be returned.</returns>
    public virtual string GetGpsHardwareVersion() => string.Empty;

    /// <summary>
    /// Gets the revision of the GPS engine.
    /// </summary>
    /// <param name="gpsRevision">String representation of the GPS engine version number.</param>
    /// <returns>The version number of the GPS engine.</returns>
    public abstract GpsEngineType GetGpsRevision(out string gpsRevision);

    #endregion Public Methods

    #region Protected Methods

    /// <summary>
    /// Restarts the communications of the given port.
    /// </summary>
    /// <param name="port">The port to restart.</param>
    /// <param name="showError">Whether to show an error if the comms aren't stopped.</param>
    protected void RestartSerialComms(ComPort port, bool showError = true)
    {
        // Only a port that is open and not already receiving is restarted; in any other state this
        // method does nothing.
        if (port.IsOpen && !port.IsReceivingComms)
        {
            // The error message is sent only when stopping fails and showError is true; the
            // quiet-protocol call below still runs even when stopping fails.
            if (!port.StopGPS(false, true) && showError)
            {
                StringBuilder sb = new();
                sb.AppendLine(BaseModulesResources.StartGpsEngineError);
                sb.Append(BaseModulesResources.ContactMelmevoIfProblemPersists);
                // The message goes out through the default messenger under the
                // "SlidingInformationMessage" token, so only a listener registered with that token
                // shows it.
                Messenger.Default.Send(new InformationMessage(sb.ToString(), BaseModulesResources.Information), "SlidingInformationMessage");
            }

            // This runs after the stop attempt, so the port is switched back to the standard
            // protocol whether or not the stop succeeded.
            port.SetQuiet_StandardProtocol(false, false, true);
        }
    }
    #endregion Protected Methods
}
