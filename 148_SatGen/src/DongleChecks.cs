/*
 * Two helpers that read licensed features and output devices: one decides whether a dongle is
 * present, the other separates streaming devices from file-writing ones.
 */
using Melmevo.SatGen;
using Melmevo.SatGen.Core;
using System.Linq;
using ViewModelLocator = Melmevo.SatGen.ViewModelLocator;

static class DongleChecks
{
    #region Methods

    /// <summary>
    /// An empty feature list, or one holding only NMEA entries, counts as no dongle.
    /// </summary>
    internal static bool IsDongleConnected() =>
        ViewModelLocator.Features.Length != 0 && !ViewModelLocator.Features.All(f => f == Feature.NMEA);

    /// <summary>
    /// Only FSGPS and MelmevoCAN stream; every other device writes files.
    /// </summary>
    internal static bool IsStreamingDevice(OutputDevice outputDevice) =>
        outputDevice switch
        {
            OutputDevice.FSGPS or OutputDevice.MelmevoCAN => true,
            _ => false
        };

    #endregion
}
