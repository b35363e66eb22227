/*
 * Exposes two calls: one checks a wide-band signal bitmask, passed by reference to a static
 * verifier; the other gets an almanac for a constellation and date through an almanac library.
 */
using Melmevo.Almanacs;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;

namespace Melmevo.SatGen.API
{
    public class LoggerInstance
    {

    }

    public class SatGenAPI
    {
        public int VerifyWideBandSignalCombination(ulong signals)
        {
            return LabSat3wOutput.VerifySignals(ref signals);
        }

        public string DownloadAlmanac(ConstellationType constellation, DateTime almanacDate)
        {
            var alm = new AlmanacLibrary(new AlmanacServerDownloader(), AlmanacLocalStorageOptions.AppDataAndProgramFiles);
            return alm.GetAlmanac(constellation, almanacDate, false, false);
        }

    }
}
