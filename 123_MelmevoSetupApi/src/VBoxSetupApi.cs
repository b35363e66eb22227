/*
 * Exposes a COM-visible setup API that passes connection, module, firmware, battery and port
 * queries to one CommsRoutines instance created in the constructor. Sampling has two modes.
 * BeginParse stores a managed callback and hooks Comms_SampleEvent, while BeginParseCOM stores a
 * SampleEventHandler and hooks Comms_SampleEventCOM; both then start Comms.BeginParse. EndParse
 * unhooks both handlers before stopping parsing, so it works whichever mode was started.
 * LoadConfigurationFile reads the module's EEPROM, applies an RCF profile to it through a
 * module-specific loader and writes the result back.
 */
using Melmevo.FileRoutines;
using System.IO;
using System.Runtime.InteropServices;

namespace Melmevo.SetupApi
{
    /// <inheritdoc />
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(IEventsToCOM))]
    public class VBoxSetupApi : IVBoxSetupApi
    {
        /// <summary>
        /// Managed callback set by BeginParse; while it is null, Comms_SampleEvent drops samples.
        /// </summary>
        private System.Action<object, ISampleEventArgs> OnNewSample = null;

        /// <summary>
        /// Class constructor for the setup API.
        /// </summary>
        public VBoxSetupApi() 
        {
            // Every other member delegates to this instance, so it must exist before any call.
            this.Comms = new CommsRoutines();
        }

        private CommsRoutines Comms { get; set; }

        /// <inheritdoc />
        public bool Connect(string portName, out int serialNumber)
        {
            return this.Comms.Connect(portName, out serialNumber);
        }

        /// <inheritdoc />
        public bool Disconnect()
        {
            return this.Comms.Disconnect();
        }

        /// <inheritdoc />
        public bool GetConnectedModules(out int[] moduleSerialNumbers)
        {
            return this.Comms.GetConnectedModules(out moduleSerialNumbers);
        }

        /// <inheritdoc />
        public bool BeginParse(System.Action<object, ISampleEventArgs> onNewSample, out string[] channels, out int[] serialnumbers)
        {
            // The callback is replaced, not added to, so only the latest BeginParse caller
            // receives samples.
            this.OnNewSample = onNewSample;
            // Subscribed before Comms.BeginParse so that a sample raised as soon as parsing starts
            // already has a handler.
            this.Comms.SampleEvent += new CommsRoutines.SampleEventHandler(this.Comms_SampleEvent);
            return this.Comms.BeginParse(out channels, out serialnumbers);
        }

        /// <inheritdoc />
        public bool BeginParseCOM([MarshalAs(UnmanagedType.FunctionPtr)] SampleEventHandler sampleEvent, out string[] channels, out int[] serialnumbers)
        {
            // Assigning replaces every handler already on SampleEvent, including any added through
            // SetSampleCallback.
            this.SampleEvent = sampleEvent;
            this.Comms.SampleEvent += new CommsRoutines.SampleEventHandler(this.Comms_SampleEventCOM);
            return this.Comms.BeginParse(out channels, out serialnumbers);
        }

        /// <inheritdoc />
        public void EndParse()
        {
            // Removing a delegate built from the same target and method unsubscribes the earlier
            // one, and removing one never added does nothing, so both lines can run whichever mode
            // was used.
            this.Comms.SampleEvent -= new CommsRoutines.SampleEventHandler(this.Comms_SampleEvent);
            this.Comms.SampleEvent -= new CommsRoutines.SampleEventHandler(this.Comms_SampleEventCOM);
            this.Comms.EndParse();
        }

        /// <inheritdoc />
        public bool GetExternalBatteryVoltage(out float voltage)
        {
            // false selects the external reading; GetInternalBatteryVoltage passes true.
            return this.Comms.GetBatteryVoltage(false, out voltage);
        }

        /// <inheritdoc />
        public bool GetFirmwareVersion(out string version)
        {
            return this.Comms.GetFirmwareVersion(out version);
        }

        /// <inheritdoc />
        public bool GetInternalBatteryVoltage(out float voltage)
        {
            return this.Comms.GetBatteryVoltage(true, out voltage);
        }

        /// <inheritdoc />
        public string[] GetPortNames()
        {
            return this.Comms.GetPortNames();
        }

        /// <inheritdoc />
        public bool LoadConfigurationFile(string fileName, out string error)
        {
            // Stays false unless a loader ran and the EEPROM write succeeded; it is the return
            // value.
            bool sendOk = false;

            if (File.Exists(fileName))
            {
                // Cleared here, so when the module id has no loader or the write fails, the method
                // returns false with this cleared message.
                error = "";
                // moduleId selects the loader below and is used to read the EEPROM and load the
                // profile; boardIndex is passed only to the loader.
                if (Comms.GetSerialNumber(out byte moduleId, out int boardIndex))
                {
                    // The current EEPROM image is read first so the loader changes that image
                    // instead of building a new one.
                    if (Comms.ReadEeprom(moduleId, out byte[] eeprom))
                    {
                        var profile = RcfFile.Load(moduleId, fileName, RcfFile.AllSections);
                        // Status is a flags value; this test passes whenever the OK bit is set,
                        // whatever other bits are also set.
                        if ((profile.Status & RcfFile.FileStatus.OK) == RcfFile.FileStatus.OK)
                        {
                            switch (moduleId)
                            {
                                // Only module id 0x3C has a loader; any other id falls through
                                // with sendOk false, and nothing is written.
                                case 0x3C:
                                    sendOk = true;
                                    // eeprom is passed by ref, so the settings applied here are
                                    // what WriteEeprom sends.
                                    Melmevo.SetupApi.VB3i.LoadSettings(profile, Comms, boardIndex, ref eeprom);
                                    break;
                            }
                            // EEPROM update if everything ok so far.
                            if (sendOk)
                            {
                                // Send EEPROM to module.
                                if (Comms.WriteEeprom(eeprom))
                                {
                                    // Tell the module to reload.
                                    Comms.ReloadEeprom();
                                }
                                else
                                {
                                    // A failed write makes the method return false, and no reload
                                    // is requested.
                                    sendOk = false;
                                }
                            }
                        }
                        else
                        {
                            // The status flags are reported as their enum text.
                            error = profile.Status.ToString();
                        }
                    }
                    else
                    {
                        error = "Communications error.";
                    }
                }
                else
                {
                    error = "Communications error.";
                }
            }
            else
            {
                // No device access is attempted when the file is missing.
                error = "File does not exist.";
            }

            return sendOk;
        }

        /// <summary>
        /// When a new samples are available the samples are returned here.
        /// </summary>
        private void Comms_SampleEvent(object sender, SampleEventArgs e)
        {
            // The callback gets a fresh copy with its own Data array and this API object as
            // sender, so what it keeps does not share the array held in e.
            OnNewSample?.Invoke(this, new SampleEventArgs(e));
        }

        /// <summary>
        /// When a new samples are available the samples are returned here.
        /// </summary>
        public event SampleEventHandler SampleEvent;

        /// <summary>
        /// When a new samples are available the samples are returned here.
        /// </summary>
        private void Comms_SampleEventCOM(object sender, SampleEventArgs e)
        {
            // Unlike the managed path, the args object from Comms is passed on unchanged.
            this.SampleEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Interface to hook up a sample COM function.
        /// </summary>
        /// <param name="funcAddr"></param>
        public void SetSampleCallback([MarshalAs(UnmanagedType.FunctionPtr)] SampleEventHandler funcAddr)
        {
            // Adds to SampleEvent instead of replacing it; a later BeginParseCOM call overwrites
            // any handler added here.
            SampleEvent += funcAddr;
        }
    }
}
