/*
 * Lever-arm direction sideways: Right is 0 and Left is 1, each with a localized description key.
 */
using Melmevo.VBox.Setup.Properties;
using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    public enum LeverArmRightLeft
    {
        [LocalizableDescription("Right", typeof(BaseModulesResources))]
        Right,

        [LocalizableDescription("Left", typeof(BaseModulesResources))]
        Left
    }
}
