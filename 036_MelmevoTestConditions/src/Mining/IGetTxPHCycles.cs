namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// An interface which defines the site regions used for mining tests and specific calculations.
    /// </summary>
    public interface IGetTxPHCycles
    {
        /// <summary>
        /// Gets the dump sites.
        /// </summary>
        IRegionList DumpSites { get; }

        /// <summary>
        /// Gets the load sites
        /// </summary>
        IRegionList LoadSites { get; }

        /// <summary>
        /// Gets the rest sites.
        /// </summary>
        IRegionList RestSites { get; }
    }
}
