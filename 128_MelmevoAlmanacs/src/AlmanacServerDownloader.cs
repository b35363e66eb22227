/*
 * Builds almanac URLs for one configurable server. The base address is read from the
 * AlmanacServerUrl setting, falling back to a default. Each constellation adds its own path
 * segment and a date query. BeiDou yields a one-element list, so the BeiDou search makes a single
 * attempt per date. NavIC gets a real URL here and can therefore be downloaded through this
 * downloader.
 */
using Melmevo.Gnss;
using System;
using System.Collections.Generic;
namespace Melmevo.Almanacs;

/// <summary>
/// Derived class for downloading almanacs from the own almanac server.
/// </summary>
public class AlmanacServerDownloader : AlmanacDownloader
{
    /// <summary>
    /// Base address of the almanac server.
    /// </summary>
    protected virtual string BaseUrl => AlmanacSettings.Get("AlmanacServerUrl", "https://almanac-server.example/api/almanacs");

    #region Constructor

    public AlmanacServerDownloader() : base()
    {
    }

    #endregion

    public override string GPSDownloadUrl(DateTime almanacDate)
    {
        // Invariant formatting keeps the date as digits such as 2024-02-05, whatever the current
        // culture's calendar or digits are.
        return FormattableString.Invariant($"{BaseUrl}/gps?date={almanacDate:yyyy-MM-dd}");
    }
    public override string GlonassDownloadUrl(DateTime almanacDate)
    {
        return FormattableString.Invariant($"{BaseUrl}/glo?date={almanacDate:yyyy-MM-dd}");
    }
    public override string GalileoDownloadUrl(DateTime almanacDate)
    {
        return FormattableString.Invariant($"{BaseUrl}/gal?date={almanacDate:yyyy-MM-dd}");
    }
    public override List<string> BeiDouDownloadUrls(DateTime almanacDate)
    {
        List<string> urls= new List<string>()
        {
        FormattableString.Invariant($"{BaseUrl}/bds?date={almanacDate:yyyy-MM-dd}")
        };
        return urls;
    }

    public override string NavicDownloadUrl(DateTime almanacDate)
    {
        return FormattableString.Invariant($"{BaseUrl}/nav?date={almanacDate:yyyy-MM-dd}");
    }
}
