using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    public enum AdvancedLogCondition
    {
        // the VBOX 4 module's (091) names: the same values as below where they mean the same, new values otherwise (README)
        GreaterThan = 4,

        /// <summary>
        /// NotUsed is -1 so the comparison conditions keep their implicit values 0 to 3.
        /// </summary>
        [LocalizableDescription("AdvancedLogCondition_NotUsed", typeof(BaseModulesResources))]
        NotUsed = -1,
        [LocalizableDescription("Equal", typeof(BaseModulesResources))]
        Equal,
        [LocalizableDescription("AdvancedLogCondition_GreaterThanOrEqual", typeof(BaseModulesResources))]
        GreaterThanOrEqual,
        [LocalizableDescription("LessThan", typeof(BaseModulesResources))]
        LessThan,
        [LocalizableDescription("NotEqual", typeof(BaseModulesResources))]
        NotEqual,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        None = NotUsed,
        GreaterOrEqual = GreaterThanOrEqual,
        Ignore = NotUsed,
    }
}
