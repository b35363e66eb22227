/*
 * Switches a GPS engine's DGPS mode by sending one of two fixed byte messages through the unit's
 * GPS link. SetDgpsMode picks the message for the requested mode, and success means the reply
 * contains ComPort.VboxLiteEnableDisableDgpsReply.
 */
using Melmevo.Comms.Serial;
using Melmevo.Core;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Melmevo.VBox.Setup
{
    public static class UBlox
    {
        /// <summary>
        /// Returns the result of the chosen helper, so false means the expected reply text was not
        /// found in the response.
        /// </summary>
        internal static bool SetDgpsMode(MelmevoGpsModule vbox, DgpsMode dgpsMode)
        {
            var success = false;

            switch (dgpsMode)
            {
                case DgpsMode.Off:
                    success = DisableDgps(vbox);
                    break;

                case DgpsMode.Waas:
                    success = EnableWaas(vbox);
                    break;

                // Any mode other than Off or Waas throws instead of returning false.
                default:
                    throw new ArgumentOutOfRangeException(nameof(dgpsMode), "Invalid DGPS mode in UBlox.SetDgpsMode");
            }

            return success;
        }

        /// <summary>
        /// The byte message is turned into a string with UTF-7 decoding and sent to GPS engine one
        /// as a U-Blox 6 engine.
        /// </summary>
        private static bool DisableDgps(MelmevoGpsModule vbox)
        {
            var response = vbox.Gps.SendGPSMessage(vbox.Port, new System.Text.UTF7Encoding().GetString(new byte[] { 0xB5, 0x62, 0x06, 0x16, 0x08, 0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x25, 0x90 }), vbox.UnitType, vbox.FirmwareRevision, GpsEngineType.U_Blox_6, false, GpsEngineNumber.One);

            // Off and WAAS are both checked against the same expected reply, so the reply alone
            // does not show which mode was applied.
            return response.Contains(ComPort.VboxLiteEnableDisableDgpsReply);
        }

        /// <summary>
        /// Sent in the same way as DisableDgps, differing only in the fixed message bytes.
        /// </summary>
        private static bool EnableWaas(MelmevoGpsModule vbox)
        {
            var response = vbox.Gps.SendGPSMessage(vbox.Port, new System.Text.UTF7Encoding().GetString(new byte[] { 0xB5, 0x62, 0x06, 0x16, 0x08, 0x00, 0x03, 0x02, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x2A, 0xB6 }), vbox.UnitType, vbox.FirmwareRevision, GpsEngineType.U_Blox_6, false, GpsEngineNumber.One);

            return response.Contains(ComPort.VboxLiteEnableDisableDgpsReply);
        }
    }
}
