/*
 * Vehicle kinds, each member tagged with a LocalizableDescription whose key matches its name, so
 * display text is looked up in the Resources class instead of using the identifier.
 */
namespace Melmevo.TestConditions.Mining
{
    #region References

    using Melmevo.Core;
    using Melmevo.TestConditions.Mining.Properties;
    using Utilities.Extensions;
    #endregion

    /// <summary>
    /// Members get implicit values 0 to 6 in declaration order, so reordering or inserting members
    /// changes any stored numeric values.
    /// </summary>
    public enum VehicleType
    {
        [LocalizableDescription("Dump", typeof(Resources))]
        Dump,
        [LocalizableDescription("WaterTruck", typeof(Resources))]
        WaterTruck,
        [LocalizableDescription("Scraper", typeof(Resources))]
        Scraper,
        [LocalizableDescription("Grader", typeof(Resources))]
        Grader,
        [LocalizableDescription("Loader", typeof(Resources))]
        Loader,
        [LocalizableDescription("Dozer", typeof(Resources))]
        Dozer,
        [LocalizableDescription("Other", typeof(Resources))]
        Other
    }
}
