using System;

namespace Melmevo.SatGen.APIClient
{
    /// <summary>
    /// The simulator receives these values as integers, so the declaration order is part of the
    /// protocol; reordering or inserting members changes which constellation is requested.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum ConstellationType
    {
        Gps,
        Glonass,
        BeiDou,
        Galileo,
        Navic,
    }

    /// <summary>
    /// Provides an API interface that can be called via IPC (inter-process communication).
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface ISatGenAPIClient
    {

        /// <summary>
        /// Checks if the given combination of wide band signals is valid or not.
        /// </summary>
        /// <returns>Returns the number of satellite constellations which have been selected using the specified signalsflags.</returns>
        int VerifyWideBandSignalCombination(string signalsflags);

        /// <summary>
        /// Requests an almanac file for the given constellation type and date.
        /// </summary>
        /// <param name="constellationType">GPS, Glonass, BeiDou, Galileo, NavIC</param>
        /// <returns>Returns the full path filename of the almanac file.</returns>
        string GetAlmanac(ConstellationType constellationType, DateTime almanacDate);

        /// <summary>
        /// Must be called before either request method; it creates the IPC connection those methods
        /// use.
        /// </summary>
        void Initialise(int portNumber);
    }

    [System.Runtime.InteropServices.ComVisible(true)]
    public class SatGenAPIClient : ISatGenAPIClient
    {
        /// <summary>
        /// Null until Initialise runs, so any request made before that throws.
        /// </summary>
        SatGenIPCClient client;

        public int VerifyWideBandSignalCombination(string signalsflags)
        {
            // Message type 1; the string must parse as an unsigned 64-bit number or Convert throws
            // before anything is sent.
            string response = client.SendRequest(1, new HRMDataItem<ulong>(Convert.ToUInt64(signalsflags)));

            // The reply is expected to be a decimal integer; anything else makes Convert throw.
            return Convert.ToInt32(response);
        }

        public string GetAlmanac(ConstellationType constellationType, DateTime almanacDate)
        {
            // Message type 2; the constellation goes as its integer value alongside the date.
            string response = client.SendRequest(2, new SettingDataItem<int, DateTime>((int)constellationType, almanacDate));

            return response;
        }

        public SatGenAPIClient()
        {
        }

        public void Initialise(int portNumber)
        {
            client = new SatGenIPCClient(portNumber);
        }
    }
}
