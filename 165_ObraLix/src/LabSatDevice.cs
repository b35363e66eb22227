/*
 * Finds the one attached LabSat unit among the FTDI devices and reopens the given serial port on
 * that unit's COM port. Devices are first filtered by the FTDI ID 0x17810A56. Among those, only
 * serial numbers ending in "C" count.
 */
namespace ObraLix
{
    using System.Collections.Generic;
    using System.Linq;
    using Melmevo.DataSource;
    using FTD2XX_NET;

    internal class LabSatDevice
    {
        public static bool GetDevices(Melmevo.Comms.Serial.ComPort.ComPort port)
        {
            // The port is closed first and reopened only on success, so it stays closed when no
            // unique "C" device is found.
            port.Close();
            bool success = false;
            string comPort = string.Empty;
            Dictionary<string, LabSatDevice> labSatDevices = new Dictionary<string, LabSatDevice>();
            FTDI ftdi = new FTDI();

            var ftdiDevices = GetFtdiDevices(ftdi);

            //Labsat 3 devices have a serial number of the format [Unique serial number]+[A | B | C | D]
            //For the device settings and data transfer we need to use the serial which is indicated with a C
            var labSats = ftdiDevices.Where(d => d.ID == 0x17810A56);
            string snValue, snDesignator;
            foreach (var labSat in labSats)
            {
                snValue = labSat.SerialNumber.Substring(0, labSat.SerialNumber.Length - 1);
                snDesignator = labSat.SerialNumber.Substring(labSat.SerialNumber.Length - 1);
                if (snDesignator.Equals("C"))
                {
                    // The first "C" device sets comPort and success. Any later "C" device finds
                    // comPort already set and clears success, so the port opens only when exactly
                    // one such device exists.
                    if (string.IsNullOrEmpty(comPort))
                    {
                        ftdi.OpenBySerialNumber(labSat.SerialNumber);
                        ftdi.GetCOMPort(out var port_temp);
                        ftdi.Close();
                        comPort = port_temp;
                        success = true;
                    }
                    else
                        success = false;
                }
            }

            if (success)
                port.Open(comPort);

            return success;
        }

        /// <summary>
        /// Asks for the device count first, then fills an array of that size with the device list.
        /// </summary>
        public static FTD2XX_NET.FTDI.FT_DEVICE_INFO_NODE[] GetFtdiDevices(FTDI ftdi)
        {
            uint count = 0;
            ftdi.GetNumberOfDevices(ref count);
            var ftdiDevices = new FTDI.FT_DEVICE_INFO_NODE[count];
            ftdi.GetDeviceList(ftdiDevices);
            return ftdiDevices;
        }
    }
}
