using Newtonsoft.Json;
using Melmevo.Core;
using System;

namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// Defines Tyre Construction options.
    /// </summary>
    public enum TyreConstruction
    {
        /// <summary>
        /// Radial tyre construction.
        /// </summary>
        [LocalizableDescription(nameof(Resources.Radial), typeof(Resources))]
        Radial = 0,
        /// <summary>
        /// Bias tyre construction.
        /// </summary>
        [LocalizableDescription(nameof(Resources.Bias), typeof(Resources))]
        Bias = 1,
        /// <summary>
        /// Radial tyre construction as the Pacific size code writes it (an "R" in the size).
        /// </summary>
        RadialPacific = 2
    }

    /// <summary>
    /// Defines Vehicle Type options for TxPH Cycle identification
    /// </summary>
    public enum VehicleType
    {
        /// <summary>
        /// Member values are explicit so stored data keeps its meaning; add new types after Other
        /// rather than renumbering.
        /// </summary>
        [LocalizableDescription(nameof(Resources.Dump), typeof(Resources))]
        Dump = 0,
        
        [LocalizableDescription(nameof(Resources.WaterTruck), typeof(Resources))]
        WaterTruck = 1,

        [LocalizableDescription(nameof(Resources.Scraper), typeof(Resources))]
        Scraper = 2,

        [LocalizableDescription(nameof(Resources.Grader), typeof(Resources))]
        Grader = 3,

        [LocalizableDescription(nameof(Resources.Loader), typeof(Resources))]
        Loader = 4,

        [LocalizableDescription(nameof(Resources.Dozer), typeof(Resources))]
        Dozer = 5,
        
        /// <summary>
        /// Fallback for vehicles not matching a listed type.
        /// </summary>
        [LocalizableDescription(nameof(Resources.Other), typeof(Resources))]
        Other = 6,
    }

    /// <summary>
    /// Defines the method used for automatic detection of TxPH cycles.
    /// </summary>
    public enum TxPHCycleIdentificationMethod
    {
        /// <summary>
        /// The explicit numbers are the stored and serialized values, so keep them fixed. Cycle
        /// runs from the first load event to the last dump event.
        /// </summary>
        FirstLoadToLastDump = 0,
        
        /// <summary>
        /// Cycle runs from the last load event to the last dump event.
        /// </summary>
        LastLoadToLastDump = 1
        
    }
}
