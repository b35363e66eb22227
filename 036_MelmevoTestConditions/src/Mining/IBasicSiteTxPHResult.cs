namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// An interface for basic site based tx.ph results.
    /// </summary>
    public interface IBasicSiteTxPHResult
    {
        /// <summary>
        /// Gets the front axle tx.ph.
        /// </summary>
        double FrontAxleTxPH { get; }

        /// <summary>
        /// Gets the rear axle tx.ph.
        /// </summary>
        double RearAxleTxPH { get; }

        /// <summary>
        /// Gets the extra axles tx.ph.
        /// </summary>
        double[] ExtraAxlesTxPH { get; }
    }
}
