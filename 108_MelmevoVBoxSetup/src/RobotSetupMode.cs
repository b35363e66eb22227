/*
 * Lists the robot set-up modes, each tagged with a resource key and the VBox3iResources type for
 * its localizable description.
 */
namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;
    using Melmevo.VBox.Setup.Properties;

    public enum RobotSetupMode
    {
        /// <summary>
        /// Off is fixed at zero, so a default value is Off; the rest follow in order, Elririx 1
        /// through AbdPedestrian 6.
        /// </summary>
        [LocalizableDescription("Off", typeof(VBox3iResources))]
        Off = 0,
        [LocalizableDescription("Elririx", typeof(VBox3iResources))]
        Elririx,
        [LocalizableDescription("DsdUfo", typeof(VBox3iResources))]
        DsdUfo,
        [LocalizableDescription("DsdVehicle", typeof(VBox3iResources))]
        DsdVehicle,
        [LocalizableDescription("AbdPathFollow", typeof(VBox3iResources))]
        AbdPathFollow,
        [LocalizableDescription("AbdOpenLoop", typeof(VBox3iResources))]
        AbdOpenLoop,
        /// <summary>
        /// The next member, Disabled, shares value 0 with Off, so converting 0 back to a name may
        /// give either.
        /// </summary>
        [LocalizableDescription("AbdPedestrian", typeof(VBox3iResources))]
        AbdPedestrian,
        // the robot set-up's name for no robot mode
        Disabled = Off

    }
}
