/*
 * Vertical lever-arm direction: Above is 0 and Below is 1, each with a localized description key.
 */
using Melmevo.VBox.Setup.Properties;
using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    public enum LeverArmAboveBelow
    {
        [LocalizableDescription("Above", typeof(BaseModulesResources))]
        Above,

        [LocalizableDescription("Below", typeof(BaseModulesResources))]
        Below
    }
}
