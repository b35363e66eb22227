namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;

    /// <summary>
    /// Determines the allowable range of acceleration.
    /// </summary>
    public enum AccelerationRange
    {
        /// <summary>
        /// HalfG maximum and minimum acceleration.
        /// </summary>
        [LocalizableDescription("PlusMinusHalfG", typeof(Properties.BaseModulesResources))]
        HalfG = 5,

        /// <summary>
        /// 1G maximum and minimum acceleration.
        /// </summary>
        [LocalizableDescription("PlusMinusOneG", typeof(Properties.BaseModulesResources))]
        OneG = 10,

        /// <summary>
        /// 2G maximum and minimum acceleration.
        /// </summary>
        [LocalizableDescription("PlusMinusTwoG", typeof(Properties.BaseModulesResources))]
        TwoG = 20,

        /// <summary>
        /// 5G maximum and minimum acceleration.
        /// </summary>
        [LocalizableDescription("PlusMinusFiveG", typeof(Properties.BaseModulesResources))]
        FiveG = 50
    }
}
