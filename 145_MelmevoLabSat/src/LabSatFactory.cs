/*
 * Discovers connected LabSat devices through a hardware abstraction layer and wraps each one in an
 * ILabSat built by a matching ILabSatType. At construction, every concrete ILabSatType class in
 * this assembly is created by reflection and given the shared layer. A scan takes a bitmask of
 * device indices, reads each present device's custom EEPROM, and lets the first type that accepts
 * those contents and returns an object build the LabSat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Melmevo.LabSat.Implementation;

namespace Melmevo.LabSat
{
    /// <summary>
    /// Factory for creation of LabSats
    /// </summary>
    public sealed class LabSatFactory : ILabSatFactory
    {
        #region Private Members
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created on the first read of Instance and reused after that.
        /// </summary>
        private static LabSatFactory _instance;
        private readonly IHardwareAbstractionLayer _hal;
        #endregion

        #region Constructors
        /// <summary>
        /// The singleton path always uses an AccesUsbDio16 as the hardware layer.
        /// </summary>
        private LabSatFactory() : this(new AccesUsbDio16()) { }

        /// <summary>
        /// Create with the given hardware abstraction layer 
        /// </summary>
        /// <param name="hal"></param>
        internal LabSatFactory(IHardwareAbstractionLayer hal)
        {
            _hal = hal;

            var type = typeof(ILabSatType);
            var types = GetType().Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && type.IsAssignableFrom(t));

            // Activator passes _hal as the only constructor argument, so each ILabSatType class
            // needs a constructor that accepts it.
            LabSatTypes = types.Select(t => (ILabSatType) Activator.CreateInstance(t, _hal)).ToList();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Singelton
        /// </summary>
        public static ILabSatFactory Instance
        {
            get { return _instance ?? (_instance = new LabSatFactory()); }
        }
        #endregion

        #region Public Methods
        #region ILabSatFactory Implementations

        /// <summary>
        /// Returns all connected LabSats
        /// </summary>
        /// <returns>Matching LabSats</returns>
        public ILabSat[] GetConnectedLabSats()
        {
            Logger.Trace("GetConnectedLabSats");

            ICollection<ILabSat> labSats = new List<ILabSat>();
            _hal.ClearDevices();
            var devices = _hal.GetDevices();

            for (uint i = 0; i < 32; i++)
            {
                // Each set bit marks a device index to probe. For example, a mask of 5 (binary
                // 101) tries indices 0 and 2.
                if ((devices & (1 << (int)i)) > 0)
                {
                    Logger.Trace("Trying device {0}", i);
                    ILabSat labSat;
                    if ((labSat = CreateLabSat(i)) != null)
                    {
                        labSats.Add(labSat);
                    }
                }
            }

            return labSats.ToArray();
        }

        public ILabSat GetFirstLabSat()
        {
            // Returns null when no LabSat is found.
            return this.GetConnectedLabSats().FirstOrDefault();
        }

        /// <summary>
        /// Tries to cast the given object to ILabSat2.
        /// </summary>
        /// <param name="labSat"></param>
        /// <returns>An ILabSat2 object or null</returns>
        public ILabSat2 GetLabSat2(object labSat)
        {
            // Returns null if labSat is null or does not implement ILabSat2.
            return labSat as ILabSat2;
        }
        #endregion
        #endregion

        #region Private Members
        internal IEnumerable<ILabSatType> LabSatTypes { get; set; }

        /// <summary>
        /// Creates a LabSat for a given index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        internal ILabSat CreateLabSat(uint index)
        {
            try
            {
                var dioEeprom = _hal.CustomEepromRead(index, 0, 512);

                // The EEPROM contents decide which types may build this device.
                var handlingTypes = LabSatTypes.Where(labSatType => labSatType.DoesHandleCustomEeprom(dioEeprom));

                // Runs lazily, so types are asked in LabSatTypes order and the first non-null
                // Create result ends the search.
                foreach (var result in handlingTypes.Select(labSatType => labSatType.Create(index)).Where(l => l != null))
                {
                    return result;
                }
            }
            catch (HardwareException e)
            {
                // A hardware failure is only logged, so the device is skipped and null is
                // returned.
                Logger.Debug(e);
            }

            return null;
        }
        #endregion
    }
}
