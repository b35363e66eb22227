/*
 * Builds spread-code sample chunks for the GLONASS G1 and G2 C/A signals from a loaded GLONASS
 * almanac. LoadAlmanac parses the stream and updates the almanac for the given time, but only when
 * satellites were found. GenerateSignal then requires that almanac, sizes the sample range and
 * asks GetCode for the samples. GetCode caches one code array per satellite for each time range in
 * the shared PinnedBufferCache. It holds the lock only to claim a slot, so one thread builds the
 * navigation message and code while other threads wait for it.
 */
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss.GLO;
using Melmevo.Gnss.SatGen;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using static Melmevo.Gnss.SatGen.SimulationParams;

namespace Melmevo.Gnss.SatGen
{
  internal sealed class GlonassConstellation() :
    Constellation(ConstellationType.Glonass,
      GeodeticDatum)
  {
    private const int LockTimeout = 10000;

    private readonly SyncLock codeLock = new SyncLock("GlonassCodeLock", LockTimeout);

    /// <summary>
    /// The slot count is the number of codes, capped at 32; it sizes both the parsed almanac array
    /// and each cached code array, so satellite indexes must stay below it.
    /// </summary>
    internal static readonly int SatelliteSlots = Math.Min(CodeL1OF.Code.Length, 32);

    internal static Datum GeodeticDatum => Datum.PZ90;

    private protected override void ValidateSignalCodeLength(IEnumerable<SignalType> value)
    {
      // Each individual signal type adds its number of available codes: asking for G1 and G2 with
      // N codes counts 2N, and any other type counts 0.
      var maxSvsPerCodeType = 0;
      foreach (var signalType in Signal.ExpandToIndividualTypes(value))
      {
        maxSvsPerCodeType +=
                                      signalType switch
                                      {
                                        SignalType.G1_CA => CodeL1OF.Code.Length,
                                        SignalType.G2_CA => CodeL1OF.Code.Length,
                                        _ => 0
                                      };
      }
      // MaxSvsPerSystem comes from the static SimulationParams import.
      if (maxSvsPerCodeType > MaxSvsPerSystem)
      {
        throw new InvalidOperationException($"{ConstellationType}: Too many visible satellites for constellation");
      }
    }
    /// <inheritdoc />
    private protected override sealed SignedByteChunk GenerateSignal(PinnedBufferCache constellationData, Signal signal, SatelliteContext signalData, in Range<GnssTime, GnssTimeSpan> signalBenchmark, SimulationParams simulationParams)
    {
      // Signals cannot be built until a GLONASS almanac has been loaded.
      if (this.Almanac is not GlonassAlmanac almanac)
      {
        throw new InvalidOperationException($"{nameof(GenerateSignal)}: Must {nameof(LoadAlmanac)} for Glonass constellation");
      }

      /* We need this stream of data for a segment of time that fits with the code */
      var signalType = signal.SignalType;
      var satellite = signalData.Satellite;
      var satIndex = signalData.SatIndex;
      // Besides the sample width, this yields the seconds range that keys the code cache and sets
      // the code length.
      var width = SatGen.Constellation.CalculateSamplesWidth(signal, in satIndex, signalData, in signalBenchmark, out Range<GnssTime, GnssTimeSpan> secondsBenchmark);
      sbyte[] value;
      switch (signalType)
      {
        case SignalType.G1_CA:
        case SignalType.G2_CA:
          value = GetCode(constellationData, signal, satellite, in satIndex, in secondsBenchmark, signalBenchmark.Start, almanac, simulationParams);
          break;
        default:
          throw new NotSupportedException($"Not implemented for Glonass signal: {signalType}");
      }
      return new(value, width);
    }

    /// <summary>
    /// In each cached per-range array, a null slot means no thread is building, an empty array
    /// means a build is in progress, and a non-empty array is the finished code.
    /// </summary>
    private sbyte[] GetCode(PinnedBufferCache constellationData, Signal signal, Satellite satellite, in int satIndex, in Range<GnssTime, GnssTimeSpan> secondsBenchmark, in GnssTime start, GlonassAlmanac almanac, SimulationParams simulationParams)
    {
      int index = satellite.Index;
      bool waitForOtherThread = false;
      sbyte[][] codes;
      using (codeLock.Lock())
      {
        if (constellationData.SbyteRangeCache.TryGetValue(secondsBenchmark, out codes))
        {
          sbyte[] cached = codes[index];
          if (cached == null)
          {
            // Claiming the slot with an empty array makes later callers wait instead of building
            // again.
            codes[index] = Array.Empty<sbyte>();
          }
          else if (cached.Length != 0)
          {
            return cached;
          }
          else
          {
            waitForOtherThread = true;
          }
        }
        else
        {
          // The first caller for a range creates the array and claims its own slot in one locked
          // step.
          codes = new sbyte[SatelliteSlots][];
          constellationData.SbyteRangeCache.Add(secondsBenchmark, codes);
          codes[index] = Array.Empty<sbyte>();
        }
      }
      // Waiting happens outside the lock so that the building thread can publish its result.
      if (waitForOtherThread)
      {
        sbyte[] ready = Array.Empty<sbyte>();
        // The loop ends when the slot holds code or turns null; null means the build failed, which
        // is reported below.
        while (ready?.Length == 0)
        {
          Thread.Yield();
          ready = codes[index];
        }
        return ready ?? throw new InvalidOperationException("The code of this satellite and range was not built.");
      }
      sbyte[] code = Array.Empty<sbyte>();
      try
      {
        // The navigation message for this satellite and range is built first, then modulated onto
        // the code over the range width in seconds.
        ReadOnlyMemory<byte>? navigationData = new NavMessageBuilder(satellite, almanac, in secondsBenchmark, simulationParams).BuildNavigationMessage();
        double seconds = secondsBenchmark.Width.Seconds;
        code = new CodeSignal(constellationData, signal, in navigationData, in satIndex, CodeL1OF.Code, CodeL1OF.NegatedCode, in seconds, in start).Generate();
      }
      finally
      {
        // A build that throws or gives no code frees the slot, so that no request waits on it.
        codes[index] = code.Length > 0 ? code : null;
      }
      return code;
    }

    /// <summary>
    /// Loads the specified Glonass almanac for the constellation.
    /// </summary>
    /// <param name="value"><see cref="Stream"/></param>
    /// <param name="dateTime">The date and time of the almanac.</param>
    /// <returns><c>true</c> if the almanac was loaded; otherwise, <c>false</c>.</returns>
    public sealed override bool LoadAlmanac(Stream value, in GnssTime dateTime, Constellation[] constellations = null)
    {
      /* Load the Almanac */
      Almanac = GlonassAlmanac.ParseAlmanac(value);
      // The time update runs only when the parse produced satellites.
      if (Almanac.Satellites.Any())
      {
        Almanac.UpdateAlmanacForTime(dateTime);
        return true;
      }
      return false;
    }
  }
}
