/*
 * Lists the categories a plugin can report through the virtual
 * VBoxFileProcessorPluginBase.Category property. Each member carries a LocalizableDescription
 * attribute that pairs it with a resource key in the project's Resources class. The older
 * categories and the newer plug-ins' categories share this one enum, and Adas is an alias holding
 * the same value and key as ADAS.
 */
using System.Diagnostics.CodeAnalysis;

namespace Melmevo.VBoxFileProcessor
{
    /// <summary>
    /// The base plugin returns Default, so a plugin that does not override Category falls into
    /// Default.
    /// </summary>
    public enum Category
    {
        /// <summary>
        /// Each key is the member name prefixed with "Category_", and every attribute names the
        /// same Resources type; a new member needs a matching resource entry under that pattern.
        /// </summary>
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
        // The newer plug-ins' categories; Adas is the same category as ADAS.
        [Core.LocalizableDescription("Category_ADAS", typeof(Properties.Resources))] Adas = ADAS,
        [Core.LocalizableDescription("Category_General", typeof(Properties.Resources))] General,
        [Core.LocalizableDescription("Category_Input", typeof(Properties.Resources))] Input,
        [Core.LocalizableDescription("Category_Output", typeof(Properties.Resources))] Output,
        [Core.LocalizableDescription("Category_Validation", typeof(Properties.Resources))] Validation,
        [Core.LocalizableDescription("Category_Analytic", typeof(Properties.Resources))] Analytic,
        [Core.LocalizableDescription("Category_DataManipulation", typeof(Properties.Resources))] DataManipulation,
        [Core.LocalizableDescription("Category_Make", typeof(Properties.Resources))] Make,
        [Core.LocalizableDescription("Category_MotorSport", typeof(Properties.Resources))] MotorSport,
        [Core.LocalizableDescription("Category_Automotive", typeof(Properties.Resources))] Automotive,
        [Core.LocalizableDescription("Category_Video", typeof(Properties.Resources))] Video,
    }

}
