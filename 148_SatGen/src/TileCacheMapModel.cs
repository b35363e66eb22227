/*
 * Map model whose tile cache is placed under the local application data folder.
 */
using System;
using System.IO;
using Melmevo.MapsLibrary.Model;

internal class TileCacheMapModel : MapModel
{
    public TileCacheMapModel()
    {
        TileAccessCacheLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringLookup.LookupString(3210));
    }
}
