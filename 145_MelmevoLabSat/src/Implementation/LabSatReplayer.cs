using System.Linq;
using System.Threading;
using NLog;

namespace Melmevo.LabSat.Implementation
{
    /// <summary>
    /// Streams a scenario to one device. Setup configures channels with the write stream open, each
    /// DoWorkItem call pushes one block, and Teardown flushes and closes the stream.
    /// </summary>
    internal class LabSatReplayer : ActionBase
    {
        /// <summary>
        /// The logging interface
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gets the mode.
        /// </summary>
        /// <returns>The <see cref="LabSatMode"/>.</returns>
        public override LabSatMode Mode
        {
            get { return LabSatMode.Replay; }
        }

        /// <summary>
        /// Gets or sets the LabSat.
        /// </summary>
        /// <value>The LabSat.</value>
        public override ILabSat LabSat
        {
            get
            {
                return base.LabSat;
            }

            set
            {
                // Non-replay devices are rejected before they are stored. A null value throws
                // NullReferenceException here.
                if (!value.Replay)
                {
                    throw new System.InvalidOperationException("LabSat does not support replay");
                }

                base.LabSat = value;
            }
        }

        /// <summary>
        /// Gets the progress, as a percentage.
        /// </summary>
        /// <returns>A percentage, within the range 0 - 100.</returns>
        public override int Progress
        {
            get
            {
                // Multiplying before dividing keeps integer precision, e.g. 512 of 2048 bytes
                // gives 25. A zero Size throws DivideByZeroException.
                return (int)((this.Scenario.CurrentBytes * 100) / this.Scenario.Size);
            }
        }

        /// <summary>
        /// Gets or sets the Quantization.
        /// </summary>
        /// <value>The Quantization.</value>
        public byte Quantization { get; set; }

        /// <summary>
        /// Gets or sets the scenario.
        /// </summary>
        /// <value>The scenario.</value>
        public override IScenario Scenario
        {
            get
            {
                return base.Scenario;
            }

            set
            {
                base.Scenario = value;

                // Only LabSat 2 scenarios carry channel mode and quantization. Other scenarios
                // leave these settings as they were.
                ILabSat2Scenario labSat2Scenario = this.Scenario as ILabSat2Scenario;

                if (labSat2Scenario != null)
                {
                    this.ChannelMode = labSat2Scenario.ChannelMode;
                    // A channel counts as enabled when the scenario lists that channel's 1-bit
                    // mode.
                    this.ChannelAEnabled = labSat2Scenario.ChannelModeOptions.Contains(ChannelMode.A1);
                    this.ChannelBEnabled = labSat2Scenario.ChannelModeOptions.Contains(ChannelMode.B1);

                    this.Quantization = labSat2Scenario.RecorderUserConfiguration.Quantization;
                    ILabSat2 labSat2 = this.LabSat as ILabSat2;
                    if (labSat2 != null)
                    {
                        // This writes the scenario's quantization to the device's user
                        // configuration.
                        labSat2.UserConfiguration.Quantization = this.Quantization;
                        labSat2.UserConfiguration.Save(); // To reset quantization
                    }
                }
            }
        }

        /// <summary>
        /// Called at the start of the replay, to initialize the scenario etc.
        /// </summary>
        protected override void Setup()
        {
            // Open the stream, but don't start it - it's much faster
            // to fill the buffer before we start
            this.LabSat.OpenWriteStream();

            ILabSat2 labSat2 = this.LabSat as ILabSat2;
            if (labSat2 != null)
            {
                // Set all channels to hold off before running, to avoid losing scenario
                labSat2.ChannelAEnabled = this.ChannelAEnabled;
                labSat2.ChannelBEnabled = this.ChannelBEnabled;

                labSat2.ClearBuffer();

                ILabSat2Scenario labSat2Scenario = this.Scenario as ILabSat2Scenario;
                if (labSat2Scenario != null)
                {
                    // if the types have the same bit depth, then it doesn't matter if it's A to B
                    if (this.ChannelMode == labSat2Scenario.ChannelMode
                                || (this.ChannelMode == ChannelMode.A1 && labSat2Scenario.ChannelMode == ChannelMode.A2)
                                || (this.ChannelMode == ChannelMode.B1 && labSat2Scenario.ChannelMode == ChannelMode.B2)
                                || (this.ChannelMode == ChannelMode.A1 && labSat2Scenario.ChannelMode == ChannelMode.A1DIO)
                                || (this.ChannelMode == ChannelMode.B1 && labSat2Scenario.ChannelMode == ChannelMode.B1DIO))
                    {
                        // Configuration is written only on a mode change, so an unchanged mode
                        // keeps the device's current quantization.
                        if (this.ChannelMode != labSat2.ChannelMode)
                        {
                            labSat2.ChannelMode = this.ChannelMode;
                            labSat2.UserConfiguration.Quantization = this.Quantization;
                            labSat2.UserConfiguration.Save();
                        }
                    }
                    else
                    {
                        // if the scenario has channel A and B data, but we can't handle it, then force an AB1 replay
                        if (labSat2Scenario.ChannelMode == ChannelMode.AB1 && labSat2.ChannelMode != ChannelMode.AB1)
                        {
                            labSat2.ChannelMode = ChannelMode.AB1;
                            labSat2.UserConfiguration.Save();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called to do the next /available/ replay work item.
        /// </summary>
        protected override void DoWorkItem()
        {
            // Read the scenario data from file
            int returned;

            // The size of 81840 shorts must match the end check below. Any shorter read is taken
            // as the end of the scenario.
            nint readPointer = this.Scenario.ReadShorts(81840, out returned);

            if (returned > 0)
            {
                try
                {
                    this.LabSat.WriteShorts(readPointer, returned);
                }
                catch (HardwareException exception)
                {
                    this.Error = true;

                    // A zero code keeps the error and its message. Any other code is treated as a
                    // lost connection and retried.
                    if (exception.Code == 0)
                    {
                        this.ErrorMessage = exception.Message;
                    }
                    else
                    {
                        // The watchdog is reset before each attempt so that a slow ReInit is not
                        // seen as a stall. The loop ends only on success or when the action is
                        // stopped.
                        this.ResetWatchdog(this.ReconnectTimeout);
                        while (this.ContinueAction && !this.LabSat.ReInit())
                        {
                            this.ResetWatchdog(this.ReconnectTimeout);
                            Thread.Sleep(ActionBase.ReconnectSleepTimeout);
                        }

                        if (this.ContinueAction)
                        {
                            this.ResetWatchdog();
                            
                            // If we had to reconnect, then reopen the data stream
                            this.LabSat.OpenWriteStream();
                            this.ResetWatchdog();

                            // Rewrite the shorts that were lost
                            this.LabSat.WriteShorts(readPointer, returned);
                            this.ResetWatchdog();

                            // Error flags are cleared only after the lost block has been
                            // rewritten.
                            this.Error = false;
                            this.ErrorMessage = string.Empty;
                        }
                    }
                }
            }

            // This also runs after a failed write, so a short final block ends the action either
            // way.
            if (returned < 81840)
            {
                this.ContinueAction = false;
                Logger.Warn("Returned was less than requested");
            }
        }

        /// <summary>
        /// Releases resources, after a replay has completed.
        /// </summary>
        protected override void Teardown()
        {
            ILabSat2 labSat2 = this.LabSat as ILabSat2;

            if (labSat2 != null)
            {
                // Set all channels to flush and end correctly
                labSat2.ChannelAEnabled = false;
                labSat2.ChannelBEnabled = false;
            }
            else
            {
                // Write some zeros to flush the buffer
                for (int i = 0; i < 2000; i++)
                {
                    this.LabSat.WriteShorts(new short[1024]);
                }
            }

            // The scenario closes before the device stream.
            this.Scenario.Close();
            this.LabSat.CloseStream();
        }
    }
}
