/*
 * Static turntable parameters, exported through MEF, are shared by every reader: controller name,
 * ramp rate, minimum speed, maximum yaw acceleration, orientation angle, and an orientation that
 * starts as Automatic.
 */
using System.ComponentModel.Composition;

namespace Melmevo.LabSat.Plugins.Model.APIParams {
    [Export]
    public class TurntableAPIParams : APIParamBase<TurntableAPIParams> {
        private static Turntable.Orientation orientation = Turntable.Orientation.Automatic;

        public static string ControllerName { get; set; }
        public static int RampRate { get; set; }
        public static double MinimumSpeed { get; set; }
        public static double MaxYawAccel { get; set; }
        public static Turntable.Orientation Orientation {
            get {
                return orientation;
            }
            set {
                orientation = value;
            }
        }
        public static double OrientationAngle { get; set; }
    }
}
