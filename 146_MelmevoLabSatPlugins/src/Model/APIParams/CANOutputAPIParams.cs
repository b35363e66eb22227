/*
 * Static CAN output parameters, exported through MEF, hold the signal array, a device name and a
 * baud rate that starts at 500.
 */
using System.ComponentModel.Composition;
using Melmevo.LabSat.Plugins.CanOutput.Model;

namespace Melmevo.LabSat.Plugins.Model.APIParams {
    [Export]
    public class CANOutputAPIParams : APIParamBase<CANOutputAPIParams> {
        private static int baudrate = 500;

        public static Signal[] Signals { get; set; }
        public static int BaudRate {
            get {
                return baudrate;
            }
            set {
                baudrate = value;
            }
        }
        public static string DeviceName { get; set; }
    }
}
