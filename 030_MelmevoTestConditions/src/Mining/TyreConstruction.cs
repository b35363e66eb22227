namespace Melmevo.TestConditions.Mining
{
    #region References

    using System.Xml.Serialization;
    using Melmevo.Core;
    using Melmevo.TestConditions.Mining.Properties;
    using Utilities.Extensions;
    #endregion

    /// <summary>
    /// Melmevo.TestConditions.Mining.TyreConstruction enumerator
    /// </summary>
    public enum TyreConstruction
    {
        /// <summary>
        /// Radial type tyre
        /// </summary>
        [LocalizableDescription("Radial", typeof(Resources))]
        Radial,

        /// <summary>
        /// Bias type tyre
        /// </summary>
        [LocalizableDescription("Bias", typeof(Resources))]
        Bias
    }
}
