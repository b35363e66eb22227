/*
 * Lever-arm direction fore and aft: Behind is 0 and Ahead is 1, each with a localized description
 * key.
 */
using Melmevo.VBox.Setup.Properties;
using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    public enum LeverArmBehindAhead
    {
        [LocalizableDescription("Behind", typeof(BaseModulesResources))]
        Behind,

        [LocalizableDescription("Ahead", typeof(BaseModulesResources))]
        Ahead
    }
}
