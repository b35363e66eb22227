using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss.SatGen;

internal sealed class IonoGrid
{
    public const int GridBandCount = 15;

    private readonly int _scaleFactor;
    private readonly byte[] _gridMask;
    private readonly Geodetic?[][] _gridLatLngs;
    private readonly FixedSizeDictionary<GnssTime, double[][]> _cachedIonoDelays = new(10);
    private readonly SyncLock _cachedIonoDelaysLock = new(nameof(_cachedIonoDelaysLock), LockLevels.Database_05);
    
    public IonoGrid(in int scaleFactor, byte[] gridMask)
    {
        _scaleFactor = scaleFactor;
        _gridMask = gridMask;
        var masksCount = gridMask.Count(n => n > 0);

        var (numGridsCoveringLatCircle, remainder) = Math.DivRem(masksCount, GridBandCount);
        if (remainder > 0)
        {
            numGridsCoveringLatCircle++;
        }

        _gridLatLngs = new Geodetic?[numGridsCoveringLatCircle][];

        for (var i = 0; i < numGridsCoveringLatCircle; i++)
        {
            _gridLatLngs[i] = new Geodetic?[GridBandCount];
        }

        var gridLatIdx = 0;
        var gridLngIdx = 0;
        var gridT = IonosphericGridModel.GridPoints[scaleFactor];

        for (var i = 0; i < gridMask.Length; i += 1)
        {
            if (gridMask[i] != 0)
            {
                _gridLatLngs[gridLatIdx][gridLngIdx] = gridT[i];

                gridLngIdx += 1;
                if (gridLngIdx == GridBandCount)
                {
                    gridLngIdx = 0;
                    gridLatIdx++;
                }
            }
        }
    }

    public int GridIndex => _scaleFactor;
    public byte[] GridMaskBytes => _gridMask;
    public int RowCount => _gridLatLngs.Length;

    /// <summary>
    /// Returns a 2D array of <see cref="double"/> for the time specified. This grid is cached, so repeated calls for the same <see cref="GnssTime"/> will
    /// result in the same reference being returned.
    /// </summary>
    /// <param name="time">The <see cref="GnssTime"/> of the grid required</param>
    /// <param name="model">The <see cref="IonosphericModel"/> to populate the grid with.</param>
    /// <param name="frequency">The frequency to compute the ionospheric delay for.</param>
    /// <returns>An <see cref="Array"/></returns>
    public double[][] GetDelayGrid(in GnssTime time, IonosphericModel model, in uint frequency)
    {
        using (_cachedIonoDelaysLock.Lock())
        {
            if (!_cachedIonoDelays.TryGetValue(time, out var grid))
            {
                grid = new double[RowCount][];
                _cachedIonoDelays[time] = grid;

                for (var x = 0; x < grid.Length; x++)
                {
                    var row = new double[GridBandCount];
                    grid[x] = row;

                    var gridLatCol = _gridLatLngs[x];

                    for (var y = 0; y < GridBandCount; y++)
                    {
                        if (gridLatCol[y] is Geodetic lla)
                        {
                            row[y] = model.ComputeDelay(time, in lla, Topocentric.Zenith, in frequency);
                        }
                    }
                }
            }

            return grid;
        }
    }
}
