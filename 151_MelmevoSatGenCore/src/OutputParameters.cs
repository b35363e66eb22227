/*
 * Holds the output settings for a scenario: two real-time LabSat device targets and NMEA file and
 * serial targets. Most user options are read from and written straight to
 * ViewModelLocator.Settings, saved at once, and announced with OnPropertyChanged, so the values
 * persist across instances. The two real-time classes find connected devices, resolve each one to
 * a serial number, and keep a per-device serial cache in settings. They then publish a list the
 * user can pick from. ApplyExistingSettings carries discovered devices and selection over from
 * another instance of the same class, on top of what the base class copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Melmevo.Gnss.LabSat;
using Melmevo.Gnss.SatGen;
using Melmevo.Utilities;

namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// Real-time output to LabSat RT units found over USB, where each device is keyed by a ulong
    /// USB id and the selection is stored as that id.
    /// </summary>
    public class LabSatRealTimeOutputParameters : BaseLabSatRealTimeOutputParameters
    {
        /// <summary>
        /// Set synchronously by UpdateConnectedDevices from the number of USB ids found, before any
        /// serial lookup runs.
        /// </summary>
        private int fConnectedLabSatRTCount = 0;
        /// <summary>
        /// Maps USB id to a serial string, or to the unknown-device text; it is replaced as a whole
        /// rather than edited, so bound views get a change notification.
        /// </summary>
        private Dictionary<ulong, string> fAvailableSerialNumbers = new Dictionary<ulong, string>();
        /// <summary>
        /// Re-entry guard: true from the start of a scan until the background task's finally block,
        /// so calls in that window return without scanning.
        /// </summary>
        private bool fIsUpdatingConnectedDevices;
        private IEnumerable<LabSat2RTOutputReferenceClock> fAvailableOutputReferenceClocks;

        /// <summary>
        /// Creates an instance of the <see cref="LabSatRealTimeOutputParameters"/> class.
        /// </summary>
        public LabSatRealTimeOutputParameters(Scenario scenario) : base(scenario) 
        {
            // Offers every value of the clock enum, taken once when the object is built.
            AvailableOutputReferenceClocks = Enum.GetValues(typeof(LabSat2RTOutputReferenceClock)).Cast<LabSat2RTOutputReferenceClock>().ToList();
        }

        public IEnumerable<LabSat2RTOutputReferenceClock> AvailableOutputReferenceClocks
        {
            get
            {
                return fAvailableOutputReferenceClocks;
            }
            protected set
            {
                fAvailableOutputReferenceClocks = value;
            }
        }

        /// <summary>
        /// Gets or sets the output reference clock for the LabSat RT
        /// </summary>
        public LabSat2RTOutputReferenceClock OutputReferenceClock
        {
            // Backed by settings, so every instance shares one value, and each assignment triggers
            // a Save.
            get { return ViewModelLocator.Settings.LabSat2RTOutputReferenceClock; }
            set
            {
                ViewModelLocator.Settings.LabSat2RTOutputReferenceClock = value;
                ViewModelLocator.Settings.Save();
                this.OnPropertyChanged(nameof(OutputReferenceClock));
            }
        }

        /// <summary>
        /// Gets the number of LabSat RTs connected
        /// </summary>
        public int ConnectedLabSatRTCount
        {
            get
            {
                return this.fConnectedLabSatRTCount;
            }

            private set
            {
                this.fConnectedLabSatRTCount = value;
                this.OnPropertyChanged(nameof(this.ConnectedLabSatRTCount));
            }
        }

        /// <summary>
        /// Gets the serial numbers of the LabSat RTs connected
        /// </summary>
        public Dictionary<ulong, string> AvailableSerialNumbers
        {
            get
            {
                return this.fAvailableSerialNumbers;
            }

            private set
            {
                this.fAvailableSerialNumbers = value;
                this.OnPropertyChanged(nameof(this.AvailableSerialNumbers));
            }
        }

        /// <summary>
        /// Gets or sets the selected serial number
        /// </summary>
        public ulong SerialNumber
        {
            // A value of 0 is written when a scan finds no devices; otherwise a scan keeps the
            // stored id if that device is still present.
            get { return ViewModelLocator.Settings.LabSatRTSerialNumber; }
            set
            {
                ViewModelLocator.Settings.LabSatRTSerialNumber = value;
                ViewModelLocator.Settings.Save();
                this.OnPropertyChanged(nameof(this.SerialNumber));
            }
        }

        /// <summary>
        /// Method for searching, caching and getting device serial numbers asynchronously.
        /// </summary>
        public void UpdateConnectedDevices()
        {
            // A second call during a running scan is dropped silently rather than queued.
            if (this.fIsUpdatingConnectedDevices)
            {
                return;
            }

            this.fIsUpdatingConnectedDevices = true;
            // The USB id array is also the source of the dictionary keys used below.
            var connectedUsbIds = LabSat2RTOutput.GetUsbIds();
            this.ConnectedLabSatRTCount = connectedUsbIds.Length;
            if (this.ConnectedLabSatRTCount > 0)
            {
                // Serial lookup runs on a thread-pool task that the method does not return, so
                // callers cannot await its completion.
                Task.Run(() =>
                {
                    // A private copy is edited so the settings dictionary stays unchanged unless
                    // the whole loop succeeds; the copy is written back on the success path only.
                    var cachedSerialsDictionaryCopy = ViewModelLocator.Settings.CachedLabSatRTSerialsDictionary.ToDictionary(entry => entry.Key, entry => entry.Value);
                    var serialsDictionary = new Dictionary<ulong, string>();
                    try
                    {
                        for (int i = 0; i < connectedUsbIds.Length; i++)
                        {
                            //Check cache for serial number
                            string serialNumber;
                            // Cached ids skip the device query; only uncached devices are asked
                            // for their serial.
                            if (!cachedSerialsDictionaryCopy.TryGetValue(connectedUsbIds[i], out serialNumber))
                            {
                                // The element is passed by ref, so whatever id GetSerialNumber
                                // leaves in the array is the key used in the lines below.
                                serialNumber = LabSat2RTOutput.GetSerialNumber(ref connectedUsbIds[i]);
                            }
                            // Cached values are validated too; an invalid serial is shown as
                            // unknown and is not cached, so that device is queried again on the
                            // next scan.
                            if (IsSerialNumberValid(serialNumber))
                            {
                                // Dictionary.Add throws if an id repeats, which jumps to the catch
                                // and skips the cache write-back.
                                serialsDictionary.Add(connectedUsbIds[i], serialNumber);
                                cachedSerialsDictionaryCopy[connectedUsbIds[i]] = serialNumber;
                            }
                            else
                            {
                                serialsDictionary.Add(connectedUsbIds[i], StringData.AdditionalOutput_UnknownDeviceSerialNumber);
                            }
                        }
                        // Reached only when every device was processed, so a failed scan leaves
                        // the stored cache as it was.
                        ViewModelLocator.Settings.CachedLabSatRTSerialsDictionary = cachedSerialsDictionaryCopy;
                        ViewModelLocator.Settings.Save();
                    }
                    catch (Exception exception)
                    {
                        // After logging, control falls into finally, so the devices collected
                        // before the failure are still published.
                        RLLogger.GetLogger().LogException(exception, true);
                    }
                    finally
                    {
                        // Publishing is done in finally, so the list is refreshed on both success
                        // and failure.
                        var applicationService = ViewModelLocator.Get<IApplicationService>();
                        // The property updates are handed to the application service's Invoke
                        // rather than set directly from the pool thread.
                        applicationService.Invoke(() =>
                        {
                            // Rebuilt in order of serial text, so the unknown-device entries sort
                            // among real serials by their display string.
                            this.AvailableSerialNumbers = serialsDictionary.OrderBy(x => x.Value).ToDictionary(entry => entry.Key, entry => entry.Value);
                            // Keeps the current selection when its id is among the keys. For
                            // example, with keys {5, 9} and SerialNumber 9, All is false and the
                            // method returns. With SerialNumber 7, All is true and the selection
                            // moves to the first key.
                            if (!this.AvailableSerialNumbers.All(x => this.SerialNumber != x.Key))
                            {
                                return;
                            }

                            // On an empty dictionary FirstOrDefault yields a default pair, so the
                            // selection becomes 0.
                            this.SerialNumber = this.AvailableSerialNumbers.FirstOrDefault().Key;
                        });
                        // Cleared last, whether or not the scan threw, so the next call can scan
                        // again.
                        this.fIsUpdatingConnectedDevices = false;
                    }
                });
            }
            else
            {
                // With no devices attached the stored selection is reset to 0 and saved through
                // the SerialNumber setter.
                this.SerialNumber = 0;
                this.fIsUpdatingConnectedDevices = false;
            }
        }

        /// <summary>
        /// Method for validating a serial number.
        /// </summary>
        /// <returns> Returns true if the serial number is valid. </returns>
        public static bool IsSerialNumberValid(string serialNumber)
        {
            // Null or empty input is rejected before the regex runs, so Regex.IsMatch never
            // receives null.
            return !string.IsNullOrEmpty(serialNumber) && Regex.IsMatch(serialNumber, RegexStrings.LabSatRTSerialNumberRegEx);
        }

        public override void ApplyExistingSettings(OutputParameters outputParameters)
        {
            // Base settings are always copied; the device state below is copied only when the
            // source is the same class.
            base.ApplyExistingSettings(outputParameters);

            if (outputParameters is LabSatRealTimeOutputParameters labSat2RTOutputParameters)
            {
                ConnectedLabSatRTCount = labSat2RTOutputParameters.ConnectedLabSatRTCount;
                // Assigns the source's dictionary reference, so both instances share one
                // dictionary object.
                AvailableSerialNumbers = labSat2RTOutputParameters.AvailableSerialNumbers;
            }
        }
    }

    /// <summary>
    /// Real-time output to LabSat 4 RT units found over the network, where each device is
    /// identified by IP address and serial number.
    /// </summary>
    public class LabSat4RealTimeOutputParameters : BaseLabSatRealTimeOutputParameters
    {
        private List<LabSat4RTOutputDevice> fAvailableLabSat4RTs = new List<LabSat4RTOutputDevice>();
        /// <summary>
        /// Null when nothing is selected; a null selection is never persisted.
        /// </summary>
        private LabSat4RTOutputDevice fSelectedLabSat4RT = null;
        /// <summary>
        /// Set by SelectLabSat4RT on failure and copied by ApplyExistingSettings; a successful
        /// selection does not clear it.
        /// </summary>
        private string fErrorMessage = null;
        private IEnumerable<LabSat4RTOutputReferenceClock> fAvailableOutputReferenceClocks;

        public LabSat4RealTimeOutputParameters(Scenario scenario) : base(scenario)
        {
            // Offers every value of the LabSat 4 clock enum, taken once when the object is built.
            AvailableOutputReferenceClocks = Enum.GetValues(typeof(LabSat4RTOutputReferenceClock)).Cast<LabSat4RTOutputReferenceClock>().ToList();
        }

        public IEnumerable<LabSat4RTOutputReferenceClock> AvailableOutputReferenceClocks
        {
            get
            {
                return fAvailableOutputReferenceClocks;
            }
            protected set
            {
                fAvailableOutputReferenceClocks = value;
            }
        }

        /// <summary>
        /// Gets or sets the output reference clock for the LabSat RT
        /// </summary>
        public LabSat4RTOutputReferenceClock OutputReferenceClock
        {
            get { return ViewModelLocator.Settings.LabSat4RTOutputReferenceClock; }
            set
            {
                ViewModelLocator.Settings.LabSat4RTOutputReferenceClock = value;
                ViewModelLocator.Settings.Save();
                this.OnPropertyChanged(nameof(OutputReferenceClock));
            }
        }

        /// <summary>
        /// List of devices to select from
        /// </summary>
        public List<LabSat4RTOutputDevice> AvailableLabSat4RTs
        {
            get => fAvailableLabSat4RTs;
            private set
            {
                fAvailableLabSat4RTs = value;
                OnPropertyChanged(nameof(AvailableLabSat4RTs));
            }
        }

        /// <summary>
        /// Gets and sets the LabSat4 RT that is currently being used
        /// </summary>
        public LabSat4RTOutputDevice SelectedLabSat4RT
        {
            get => fSelectedLabSat4RT;
            set
            {
                fSelectedLabSat4RT = value;
                OnPropertyChanged(nameof(SelectedLabSat4RT));

                // Clearing the selection leaves the stored IP in settings untouched.
                if (fSelectedLabSat4RT == null)
                {
                    return;
                }

                // Only the IP address is persisted; serial and ready state are rediscovered each
                // time.
                ViewModelLocator.Settings.LabSat4RTIPAddress = fSelectedLabSat4RT.IPAddress;
                ViewModelLocator.Settings.Save();
            }
        }

        /// <summary>
        /// Gets and sets the <see cref="LabSat4RealTimeOutputParameters.UsePPSDelay"/> state
        /// </summary>
        public bool UsePPSDelay
        {
            get { return ViewModelLocator.Settings.LabSat4RTUsePPSDelay; }
            set
            {
                ViewModelLocator.Settings.LabSat4RTUsePPSDelay = value;
                ViewModelLocator.Settings.Save();
                OnPropertyChanged(nameof(UsePPSDelay));
            }
        }

        /// <summary>
        /// Gets and sets the <see cref="LabSat4RealTimeOutputParameters.PPSDelayNanoseconds"/>
        /// </summary>
        public double PPSDelayNanoseconds
        {
            // Passed through to settings unchanged; no range check is made here.
            get { return ViewModelLocator.Settings.LabSat4RTPPSDelay; }
            set
            {
                ViewModelLocator.Settings.LabSat4RTPPSDelay = value;
                ViewModelLocator.Settings.Save();
                OnPropertyChanged(nameof(PPSDelayNanoseconds));
            }
        }

        /// <summary>
        /// Gets and sets the error message
        /// </summary>
        public string ErrorMessage
        {
            get => fErrorMessage;
            set
            {
                fErrorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// Searches for devices and populates <see cref="AvailableLabSat4RTs"/>
        /// </summary>
        public async Task UpdateConnectedDevices()
        {
            // Each found entry is a tuple read positionally below as (IP address, serial, ready).
            var foundDevices = await LabSat4RTOutput.FindDevices();
            var newDevices = new List<LabSat4RTOutputDevice>();
            if (foundDevices.Length > 0)
            {
                // Copy of the settings cache, keyed by IP address, edited during the loop and
                // assigned back on success.
                var cache = new Dictionary<string, string>(ViewModelLocator.Settings.CachedLabSat4RTDictionary);
                try
                {
                    for (int i = 0; i < foundDevices.Length; i++)
                    {
                        string serialNumber = foundDevices[i].Item2;
                        string ipAddress = foundDevices[i].Item1;
                        bool isReady = foundDevices[i].Item3;
                        if (IsSerialNumberValid(serialNumber))
                        {
                            newDevices.Add(new LabSat4RTOutputDevice(serialNumber, ipAddress, isReady));
                            // Keyed by IP, so a new serial found at a known address replaces the
                            // old one.
                            cache[ipAddress] = serialNumber;
                        }
                        else
                        {
                            // Devices with an invalid serial stay listed under the unknown-device
                            // text but are not cached.
                            newDevices.Add(new LabSat4RTOutputDevice(StringData.AdditionalOutput_UnknownDeviceSerialNumber, ipAddress, isReady));
                        }
                    }   
                    ViewModelLocator.Settings.CachedLabSat4RTDictionary = cache;
                }
                catch (Exception exception)
                {
                    RLLogger.GetLogger().LogException(exception, true);
                    // The cache is used as a fallback only when the failure struck before any
                    // device was added. Cached entries are listed as not ready because their state
                    // was not queried.
                    if(newDevices.Count == 0)
                    {
                        //Resort to cache
                        newDevices = cache.Select(x => new LabSat4RTOutputDevice(x.Value, x.Key, false)).ToList();
                    }
                }
            }
            else
            {
                // No devices found yields an empty list, which still replaces the old one and
                // notifies.
                newDevices = new List<LabSat4RTOutputDevice>();
            }

            // Always replaces the list, even with an empty one; the current selection is not
            // changed here.
            AvailableLabSat4RTs = newDevices;
        }

        /// <summary>
        /// Searches for a LabSat 4 at a specific network address.
        /// </summary>
        /// <param name="ipAddress">The IP address to check for a LabSat 4.</param>
        /// <returns>Whether or not the IP address was valid.</returns>
        public async Task<bool> SelectLabSat4RT(string ipAddress)
        {
            bool result = false, isDeviceReady = false;
            string serialNumber = null;
            string errorMessage = null;
            // TryParse checks the address syntax only; whether a device answers is found out by
            // GetStatus.
            if(System.Net.IPAddress.TryParse(ipAddress, out var _))
            {
                try
                {
                    (serialNumber, isDeviceReady) = await LabSat4RTOutput.GetStatus(ipAddress);
                    // An empty serial from a device that answered is reported as a non-LabSat
                    // device rather than an exception.
                    if (string.IsNullOrEmpty(serialNumber))
                    {
                        errorMessage = StringData.SatGen_LabSat4RT_Search_NonLabSatDevice;
                    }
                    else
                    {
                        result = true;
                    }
                }
                catch (Exception e)
                {
                    RLLogger.GetLogger().LogException(e, true);
                    // The exception message itself becomes the user-visible error.
                    errorMessage = e.Message;
                }
            }
            else
            {
                errorMessage = StringData.SatGen_LabSat4RT_Search_InvalidIPAddress;
            }

            if (result)
            {
                //IP Address is valid
                var device = AvailableLabSat4RTs.FirstOrDefault(x => x.SerialNumber == serialNumber);
                if (device != null)
                {
                    SelectedLabSat4RT = device;
                }
                else
                {
                    // A device not yet listed is selected but not added to AvailableLabSat4RTs.
                    SelectedLabSat4RT = new LabSat4RTOutputDevice(serialNumber, ipAddress, isDeviceReady);
                }
            }
            else
            {
                // Any failure clears the selection and sets the error message.
                SelectedLabSat4RT = null;
                ErrorMessage = errorMessage;
            }

            return result;
        }

        /// <summary>
        /// Method for validating a serial number.
        /// </summary>
        /// <returns> Returns true if the serial number is valid. </returns>
        public static bool IsSerialNumberValid(string serialNumber)
        {
            // Same null guard as the RT check, but matched against the LabSat 4 serial pattern.
            return !string.IsNullOrEmpty(serialNumber) && Regex.IsMatch(serialNumber, RegexStrings.LabSat4RTSerialNumberRegEx);
        }

        public override void ApplyExistingSettings(OutputParameters outputParameters)
        {
            base.ApplyExistingSettings(outputParameters);

            if (outputParameters is LabSat4RealTimeOutputParameters rt4Params)
            {
                // Shares the source's list reference rather than copying it.
                AvailableLabSat4RTs = rt4Params.AvailableLabSat4RTs;
                // The source's selection wins when present; otherwise this instance keeps its own.
                if (rt4Params.SelectedLabSat4RT != null)
                {
                    SelectedLabSat4RT = rt4Params.SelectedLabSat4RT;
                }
                // Falls back to the first listed device, or null when the list is empty.
                if (SelectedLabSat4RT == null)
                {
                    SelectedLabSat4RT = AvailableLabSat4RTs.FirstOrDefault();
                }

                // Copied even when null, so a stale error on this instance is replaced by the
                // source's state.
                ErrorMessage = rt4Params.ErrorMessage;
            }
        }
    }

    /// <summary>
    /// A container class for the data associated with a LabSat 4 RT.
    /// </summary>
    public class LabSat4RTOutputDevice : BaseModel
    {
        /// <summary>
        /// Set by the constructor without change notification; later changes go through the
        /// notifying setters.
        /// </summary>
        private string fSerialNumber;
        private string fIPAddress;
        private bool fIsReady;

        /// <summary>
        /// Initializes a new instance of the <see cref="LabSat4RTOutputDevice"/>.
        /// </summary>
        public LabSat4RTOutputDevice(string serialNumber, string ipAddress, bool isReady)
        {
            fSerialNumber = serialNumber;
            fIPAddress = ipAddress;
            fIsReady = isReady;
        }

        /// <summary>
        /// Gets or sets the serial number of the device.
        /// </summary>
        public string SerialNumber 
        { 
            get => fSerialNumber; 
            set
            {
                fSerialNumber = value;
                OnPropertyChanged(nameof(SerialNumber));
            }
        }

        /// <summary>
        /// Gets and sets the device IP address.
        /// </summary>
        public string IPAddress
        {
            get => fIPAddress;
            set
            {
                fIPAddress = value;
                OnPropertyChanged(nameof(IPAddress));
            }
        }

        /// <summary>
        /// Gets or sets whether or not the device is ready before starting a simulation.
        /// </summary>
        public bool IsReady
        {
            get => fIsReady;
            set
            {
                fIsReady = value;
                OnPropertyChanged(nameof(IsReady));
            }
        }
    }

    /// <summary>
    /// NMEA file output, whose two sentence toggles live in settings shared with the serial NMEA
    /// class.
    /// </summary>
    public class NMEAFileOutputParameters : OutputParameters
    {
        public NMEAFileOutputParameters(Scenario scenario) : base(scenario) { }

        /// <summary>
        /// Delegates all copying to the base class; the toggles need no copy because they live in
        /// settings.
        /// </summary>
        public NMEAFileOutputParameters(NMEAFileOutputParameters copy) : base(copy)
        {
        }
        #region Properties

        /// <summary>
        /// The same settings key as NMEASerialOutputParameters.OutputVTGInNMEA, so a change in one
        /// class is seen by the other.
        /// </summary>
        public bool OutputVTGInNMEA
        {
            get { return ViewModelLocator.Settings.OutputVTGInNMEA; }
            set 
            { 
                ViewModelLocator.Settings.OutputVTGInNMEA = value;
                ViewModelLocator.Settings.Save();
                this.OnPropertyChanged(nameof(OutputVTGInNMEA));
            }

        }

        public bool OutputRMCInNMEA
        {
            get { return ViewModelLocator.Settings.OutputRMCInNMEA; }
            set 
            { 
                ViewModelLocator.Settings.OutputRMCInNMEA = value;
                ViewModelLocator.Settings.Save();
                this.OnPropertyChanged(nameof(OutputRMCInNMEA));
            }
        }

        #endregion
    }

    public partial class NMEASerialOutputParameters : OutputParameters, ISerialPortOutputParameters
    {
        #region Fields
        /// <summary>
        /// Serial output state held on the instance rather than in settings, so unlike the toggles
        /// it is not persisted.
        /// </summary>
        private System.IO.Ports.SerialPort fSerialPort;
        private readonly double[] fAvailableOutputSpeeds;
        private double fOutputSpeed;
        private bool fRepeat;
        #endregion

        #region Properties

        /// <summary>
        /// These plain setters raise no change notification, so bound views are not told when they
        /// change.
        /// </summary>
        public System.IO.Ports.SerialPort SerialPort
        {
            get
            {
                return this.fSerialPort;
            }
            set
            {
                this.fSerialPort = value;
            }
        }

        public double[] AvailableOutputSpeeds
        {
            get
            {
                return this.fAvailableOutputSpeeds;
            }
        }

        public double OutputSpeed
        {
            get
            {
                return this.fOutputSpeed;
            }
            set
            {
                this.fOutputSpeed = value;
            }
        }

        public bool Repeat
        {
            get
            {
                return this.fRepeat;
            }
            set
            {
                this.fRepeat = value;
            }
        }


        /// <summary>
        /// Shares one settings key with the file class, so VTG output is switched on or off for
        /// both targets at once.
        /// </summary>
        public bool OutputVTGInNMEA
        {
            get { return ViewModelLocator.Settings.OutputVTGInNMEA; }
            set 
            {
                ViewModelLocator.Settings.OutputVTGInNMEA = value;
                ViewModelLocator.Settings.Save();
                this.OnPropertyChanged(nameof(OutputVTGInNMEA));
            }

        }

        /// <summary>
        /// Like the VTG toggle, this writes the setting shared with the file class and saves it at
        /// once.
        /// </summary>
        public bool OutputRMCInNMEA
        {
            get { return ViewModelLocator.Settings.OutputRMCInNMEA; }
            set 
            {
                ViewModelLocator.Settings.OutputRMCInNMEA = value;
                ViewModelLocator.Settings.Save();
                this.OnPropertyChanged(nameof(OutputRMCInNMEA));
            }
        }
        #endregion
    }
}
