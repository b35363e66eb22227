/*
 * Memoizes ionospheric zenith delays on a grid of whole-degree latitude and longitude pairs, for
 * the one time, model and mean value fixed at construction. Each lookup takes the lock and asks
 * the model only the first time a pair is requested. It then stores the result, so later calls for
 * that pair return it unchanged.
 */
using System.Collections.Generic;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss.SatGen;

internal sealed class IonosphereDelayCache
{
    private GnssTime timeCacheLazy;
    private IonosphericModel ionoModelCacheLazy;
    private uint meanCacheLazy;
    /// <summary>
    /// Keys are exact integer pairs, so (10, 20) and (10, 21) are separate entries; nothing here
    /// removes entries.
    /// </summary>
    private readonly Dictionary<(int latitude, int longitude), double> cache = new();
    private readonly SyncLock cacheLock;
    public IonosphereDelayCache(GnssTime timeL, IonosphericModel ionoModelL, uint meanL)
    {
        this.timeCacheLazy = timeL;
        this.ionoModelCacheLazy = ionoModelL;
        this.meanCacheLazy = meanL;
        this.cacheLock = new SyncLock(nameof(cacheLock), IntConstants.ewj(179));
    }

    public double GetZenithDelay(in int latitudeDegInteger, in int longitudeDegInteger)
    {
        (int latitude, int longitude) key = (latitudeDegInteger, longitudeDegInteger);

        double ionoDelay;
        // The check, compute and store all run under one lock, so a second caller waiting on the
        // same new pair finds the stored value instead of computing again.
        using (LockToken cacheLockToken = cacheLock.Lock())
        {
            if (!this.cache.TryGetValue(key, out ionoDelay))
            {
                Geodetic geodeticPosition = Geodetic.FromDegrees(latitudeDegInteger, longitudeDegInteger, IntConstants.ewm(3));
                ionoDelay = this.ionoModelCacheLazy.ComputeDelay(in this.timeCacheLazy, in geodeticPosition, in Topocentric.Zenith, in this.meanCacheLazy);
                this.cache[key] = ionoDelay;
            }
        }
        
        return ionoDelay;
    }
}
