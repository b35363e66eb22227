/*
 * Static GPS monitor parameters, exported through MEF, hold a COM port name, a monitor option and
 * a baud rate that starts at 115200.
 */
using Melmevo.LabSat.Plugins.GpsMonitor;
using System.ComponentModel.Composition;


namespace Melmevo.LabSat.Plugins.Model.APIParams {
    [Export]
    public class GPSMonitorAPIParams : APIParamBase<GPSMonitorAPIParams> {
        private static int baudrate = 115200;

        public static string GPSComPort { get; set; }
        public static GpsMonitorOptions GPSMonitor { get; set; }

        public static int BaudRate {
            get {
                return baudrate;
            }
            set {
                baudrate = value;
            }
        }
    }
}
