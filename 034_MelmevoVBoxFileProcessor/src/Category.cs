using System.Diagnostics.CodeAnalysis;

namespace Melmevo.VBoxFileProcessor
{
    /// <summary>
    /// Each value has a localized display name taken from Resources.
    /// </summary>
    public enum Category
    {
        [Core.LocalizableDescription("Category_Default", typeof(Properties.Resources))] Default,
        [Core.LocalizableDescription("Category_ADAS", typeof(Properties.Resources))] ADAS,
        [Core.LocalizableDescription("Category_MathsChannel", typeof(Properties.Resources))] MathsChannel,
        [Core.LocalizableDescription("Category_Filtering", typeof(Properties.Resources))] Filtering,
        [Core.LocalizableDescription("Category_ChannelSelection", typeof(Properties.Resources))] ChannelSelection,
        [Core.LocalizableDescription("Category_Coordinate", typeof(Properties.Resources))] Coordinate,
        [Core.LocalizableDescription("Category_Filter", typeof(Properties.Resources))] Filter,
        [Core.LocalizableDescription("Category_MathsOperator", typeof(Properties.Resources))] MathsOperator,
        [Core.LocalizableDescription("Category_DataProcess", typeof(Properties.Resources))] DataProcess,
        [Core.LocalizableDescription("Category_Calculations", typeof(Properties.Resources))] Calculations,
    }

}
