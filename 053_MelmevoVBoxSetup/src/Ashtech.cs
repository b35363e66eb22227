/*
 * Configures an Ashtech GPS engine on a VBox unit by sending $PASHS set commands and a $PASHQ
 * query over the unit's port, then checking the replies. GetGpsOptimisation reads the DAP setting
 * back as a GpsOptimisation level. SetOptimisation writes the DAP value for a level. SetDgpsMode
 * first turns remote corrections off, then sends the command sequence for WAAS or a local base
 * station. A set command succeeds when its reply contains ",ACK", and each command sent through
 * SendGpsMessage is followed by a 200 ms pause.
 */
using System.Media;
using System.Threading;
using Melmevo.Comms.Serial;
using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    public static class Ashtech
    {
        /// <summary>
        /// Check the DAP configuration to determine the optimisation level.
        /// </summary>
        public static GpsOptimisation GetGpsOptimisation(MelmevoGpsModule vbox)
        {
            // Medium is returned whenever the reply has no DAP response, or contains neither "0.3"
            // nor "0.5".
            var optimisation = GpsOptimisation.Medium; // Default value in Ashtech GPS Engine
            // The query goes through the port's standard-protocol engine call, not the
            // Gps.SendGPSMessage path that the setters use.
            var response = vbox.Port.SendGpsEngineMessage_StandardProtocol("$PASHQ,DAP", vbox.UnitType, GpsEngineType.Ashtech, vbox.FirmwareRevision);
            if (response.Contains("$PASHR,DAP"))
            {
                // This is a plain substring test on the whole reply, and "0.3" is tested first, so
                // a reply that contains both strings reads as High. The values match what
                // SetOptimisation writes: 0.3 for High, 0.4 for Medium, 0.5 for Low.
                if (response.Contains("0.3"))
                {
                    optimisation = GpsOptimisation.High;
                }
                else if (response.Contains("0.5"))
                {
                    optimisation = GpsOptimisation.Low;
                }
            }
                
            return optimisation;
        }

        /// <summary>
        /// Provide function so that the Create, Setup tab can allow the user to enable or disable DGPS.
        /// </summary>
        internal static bool SetDgpsMode(MelmevoGpsModule vbox, DgpsMode dgpsMode)
        {
            // Disable all DGPS first
            var returnValue = DisableDgps(vbox);

            // If the disable step fails, no enable command is sent and false is returned after the
            // system asterisk sound.
            if (returnValue)
            {
                switch (dgpsMode)
                {
                    // None leaves corrections off and returns the disable result, which is true on
                    // this path.
                    case DgpsMode.None:
                        break;
                    case DgpsMode.Waas:
                        returnValue = EnableWaas(vbox);
                        break;
                    case DgpsMode.LocalBaseStation:
                        returnValue = EnableLocalBaseStation(vbox);
                        break;
                    // Any value outside the three handled cases throws rather than returning
                    // false.
                    default:
                        throw new System.ArgumentOutOfRangeException(nameof(dgpsMode), "Invalid DGPS mode in Ashtech.SetDgpsMode");
                }
            }
            else
            {
                SystemSounds.Asterisk.Play();
            }

            return returnValue;
        }

        /// <summary>
        /// Provide function so that the Create, Setup tab can allow the user to change GPS optimisation settings.
        /// </summary>
        internal static bool SetOptimisation(MelmevoGpsModule vbox, GpsOptimisation gpsOptimisation)
        {
            // An enum value with no case below sends nothing and returns false.
            bool returnValue = false;

            switch (gpsOptimisation)
            {
                case GpsOptimisation.High:
                    returnValue = SendGpsMessage(vbox, "$PASHS,DAP,0.3");
                    break;
                case GpsOptimisation.Medium:
                    returnValue = SendGpsMessage(vbox, "$PASHS,DAP,0.4");
                    break;
                case GpsOptimisation.Low:
                    returnValue = SendGpsMessage(vbox, "$PASHS,DAP,0.5");
                    break;
            }

            return returnValue;
        }
        #region Private Methods

        private static bool DisableDgps(MelmevoGpsModule vbox)
        {
            string response;

            // This call has no pause after it, unlike commands sent through SendGpsMessage.
            response = vbox.Gps.SendGPSMessage(vbox.Port, "$PASHS,RTC,REM,OFF", vbox.UnitType, vbox.FirmwareRevision, GpsEngineType.Ashtech);

            return response.Contains(",ACK");
        }

        private static bool EnableLocalBaseStation(MelmevoGpsModule vbox)
        {
            // && short-circuits, so the first command without an ACK stops the sequence, and the
            // final SAV,Y is then never sent. On full success the four 200 ms pauses add at least
            // 800 ms.
            return SendGpsMessage(vbox, "$PASHS,RTC,REM,B") &&
                   SendGpsMessage(vbox, "$PASHS,RTC,AUT,Y") &&
                   SendGpsMessage(vbox, "$PASHS,SPD,B,9") &&
                   SendGpsMessage(vbox, "$PASHS,SAV,Y");
        }

        private static bool EnableWaas(MelmevoGpsModule vbox)
        {
            // The same short-circuit rule applies to the four WAAS commands, which are sent in the
            // order shown.
            return SendGpsMessage(vbox, "$PASHS,RTC,SLC,SBA") &&
                   SendGpsMessage(vbox, "$PASHS,RTC,REM,ON") &&
                   SendGpsMessage(vbox, "$PASHS,RTC,AUT,Y") &&
                   SendGpsMessage(vbox, "$PASHS,SBA,SAM");
        }

        private static bool SendGpsMessage(MelmevoGpsModule vbox, string message)
        {
            // Any reply containing ",ACK" counts as success; the rest of the reply is not
            // examined.
            var returnValue = vbox.Gps.SendGPSMessage(vbox.Port, message, vbox.UnitType, vbox.FirmwareRevision, GpsEngineType.Ashtech).Contains(",ACK");
            // Blocks the calling thread for 200 ms whether or not the command was acknowledged.
            Thread.Sleep(200);
            return returnValue;
        }
        #endregion
    }
}
