/*
 * Defines GPS message types: one wraps a single NMEA library sample, and the other signals a
 * coldstart.
 */
using Melmevo.Libraries.Nmea;

namespace Melmevo.LabSat.Plugins.Messages {
    public class GpsMessage : Message { }

    public class GpsSample : GpsMessage {
        public GpsSample(Melmevo.Libraries.Nmea.GpsSample sample) {
            this.Sample = sample;
        }
        public Melmevo.Libraries.Nmea.GpsSample Sample { get; set; }
    }

    public class GpsColdstarted : GpsMessage { }
}
