using System;

namespace Melmevo.LabSat.Plugins.Messages {
    public class Message { }

    /// <summary>
    /// Record and replay share these base classes so that one handler can react to either one
    /// starting or stopping.
    /// </summary>
    public class RecordStarted : ActionStarted { }
    public class RecordStopped : ActionStopped { }

    public class ReplayStarted : ActionStarted { }
    public class ReplayStopped : ActionStopped { }

    public class ActionStarted : Message { }
    public class ActionStopped : Message { }

    public class ModeChanged : Message {
        public ModeChanged(UiMode mode) {
            Mode = mode;
        }
        public UiMode Mode { get; set; }
    }

    public class SerialPortOpened : Message { }

    public class ScenarioLoaded : Message {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScenarioLoaded"/> class.
        /// </summary>
        /// <param name="currentScenario">The current scenario.</param>
        public ScenarioLoaded(IScenario currentScenario) {
            this.Scenario = currentScenario;
        }

        /// <summary>
        /// Gets the current scenario.
        /// </summary>
        /// <value>
        /// The current scenario.
        /// </value>
        public IScenario Scenario { get; set; }
    }

    public class ApplicationClosed : Message { }

    public class ScenarioProgress : Message {
        /// <summary>
        /// Not set by any constructor, so it stays at zero unless assigned after construction.
        /// </summary>
        public TimeSpan Progress { get; set; }
    }
}
