using System;

namespace Melmevo.LabSat
{
    /// <summary>
    /// An ongoing record or replay operation.
    /// </summary>
    public interface ILabSatAction
    {
        /// <summary>
        /// Gets the mode.
        /// </summary>
        LabSatMode Mode { get; }

        /// <summary>
        /// Gets the scenario.
        /// </summary>
        IScenario Scenario { get; }

        /// <summary>
        /// Gets a value indicating whether this operation is running.
        /// </summary>
        bool IsAlive { get; }

        /// <summary>
        /// Gets the record/replay progress, as a percentage.
        /// </summary>
        /// <returns>The completion percentage.</returns>
        int Progress { get; }

        /// <summary>
        /// Gets a value indicating whether this operation is paused.
        /// </summary>
        bool Paused { get; }

        /// <summary>
        /// Gets a value indicating whether an error has occurred.
        /// </summary>
        bool Error { get; }

        /// <summary>
        /// Gets the exception code.
        /// </summary>
        System.Exception Exception { get; }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        string ErrorMessage { get; }

        /// <summary>
        /// Sets up the hardware ready to start the operation.
        /// </summary>
        void GetReady();

        /// <summary>
        /// Starts the operation. Should be called after <see cref="GetReady"/>.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the operation. The operation cannot be restarted after this.
        /// </summary>
        void Stop();

        /// <summary>
        /// Pauses the operation.
        /// </summary>
        void Pause();

        /// <summary>
        /// Unpauses the operation.
        /// </summary>
        void Unpause();

        /// <summary>
        /// Gets or sets the data mode.
        /// </summary>
        ChannelMode ChannelMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Channel A is enabled.
        /// </summary>
        /// <value>The state of Channel A.</value>
        bool ChannelAEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Channel B is enabled.
        /// </summary>
        bool ChannelBEnabled { get; set; }

        /// <summary>
        /// Occurs when the record/replay operation has completed.
        /// </summary>
        event EventHandler Completed;
    }
}
