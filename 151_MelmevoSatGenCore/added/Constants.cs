using System.Threading;

namespace Melmevo.SatGen.Core
{
    /// <summary>Unit conversions.</summary>
    internal static class MathConstants
    {
        /// <summary>km/h to m/s.</summary>
        public const double KmhtoMs = 1 / 3.6;
    }

    /// <summary>The library's own constants.</summary>
    internal static class Constants
    {
        /// <summary>The target speed [km/h] of a route whose stored speed is not positive.</summary>
        public const double DefaultTargetSpeed = 50;
    }

    /// <summary>Time limits [ms] of the SyncLocks.</summary>
    internal static class SyncLockTimeout
    {
        public const int Low = 5000;
    }

    /// <summary>The lock kinds of the SyncLocks, as their time limits [ms].</summary>
    internal static class LockType
    {
        /// <summary>A lock taken on the UI (STA) thread waits for ever.</summary>
        public const int StaThread = Timeout.Infinite;
    }

    /// <summary>
    /// The obfuscator's hidden numeric table that the script parser reads. The table is not in the tree:
    /// every look-up throws.
    /// </summary>
    internal static class NumericConstants
    {
        public static double acv(int index)
            => throw new InvalidOperationException($"The hidden table NumericConstants (entry {index}) is not in the tree.");
    }
}
