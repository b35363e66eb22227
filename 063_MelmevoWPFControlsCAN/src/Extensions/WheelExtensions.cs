/*
 * Classifies CAN signal names as wheel-speed signals for one of four wheels and produces a short
 * display label for them. WheelSpeed searches four fixed name lists, one per wheel, ignoring case.
 * GetShortText uses that classification to map a recognized name to a canonical WSPD_xx label.
 * When no shorter label applies, it falls back to a regex that rewrites a "wheel speed" phrase to
 * "WSPD_". Nothing here writes to the lists after initialization.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Melmevo.WPF.Controls.CAN.Controls.Explorer;
using Melmevo.WPF.Controls.CAN.Enums;

namespace Melmevo.WPF.Controls.CAN.Extensions;

public static class WheelExtensions
{
    /// <summary>
    /// Known front-left wheel-speed names. Matching ignores case, so entries differing only in case
    /// would be redundant. A name listed here wins over the other three lists, because WheelSpeed
    /// checks this one first.
    /// </summary>
    private static readonly string[] FrontLeft =
    [
        "1_FL_WS",
        "BMW_FLWSP",
        "DvL",
        "ESP_WheelspeedFrL_HS",
        "FL_Speed",
        "FL_Wheel_Speed",
        "FL_WheelSpeed",
        "FL_WhSpd",
        "FL_WS",
        "FL_WSpd",
        "flspeed",
        "FLWS",
        "FLWSPD",
        "FORD_WSFL",
        "Front_Left_Wheel_Speed",
        "FrontLeftWheelSpeed",
        "GTR_WS_FL",
        "LEFT_WHEEL_SPEED_(DRIVEN)",
        "LF_WHEEL_SPEED",
        "MB_FLWSP",
        "NWHEELFL",
        "PSM_WHEELSPEED_FL",
        "SPEED_FL",
        "VWHEEL_FL",
        "WHANGVLCFL",
        "WHEEL_FL",
        "WHEEL_SPEED_FL",
        "WHEEL SPEED FL",
        "WHEEL_SPEED_FL_KPH",
        "WHEELSPD_FL",
        "WHEELSPEED_FL",
        "WHEELSPEEDFL",
        "WHEELSPEEDFRL",
        "WHL_SPD_FL",
        "WHL_SPD_FRNT_L",
        "WHLFL_W_MEAS",
        "WHLGRNDVLCTYLFTDRVN",
        "WHLRPM_FL",
        "WHLSPD_FL",
        "WHLSPDFL",
        "WHSPD_FL",
        "WHSPD_LF",
        "WS_FL",
        "WSP_FL",
        "WSPD_FL",
        "WSPD_FLH",
        "WSS_FL",
        "WSS_FLH",
        "WSS_LF",
        "WSS1_FL_KMH",
        "WSS1_FL_MPH"
    ];

    /// <summary>
    /// Front-right names, checked second. A name here has no effect if the same name, ignoring
    /// case, is already in FrontLeft.
    /// </summary>
    private static readonly string[] FrontRight =
    [
        "2_FR_WS",
        "BMW_FRWSP",
        "DvR",
        "ESP_WheelspeedFrR_HS",
        "FORD_WSFR",
        "FR_Speed",
        "FR_Wheel_Speed",
        "FR_WheelSpeed",
        "FR_WhSpd",
        "FR_WS",
        "FRWS",
        "FRWSPD",
        "FR_WSpd",
        "FRspeed",
        "Front_Right_Wheel_Speed",
        "FrontRightwheelSpeed",
        "GTR_WS_FR",
        "MB_FRWSP",
        "NWHEELFR",
        "PSM_WHEELSPEED_FR",
        "RF_WHEEL_SPEED",
        "RIGHT_WHEEL_SPEED_(DRIVEN)",
        "SPEED_FR",
        "VWHEEL_FR",
        "WHANGVLCFR",
        "WHEEL_FR",
        "WHEEL_SPEED_FR",
        "WHEEL SPEED FR",
        "WHEEL_SPEED_FR_KPH",
        "WHEELSPD_FR",
        "WHEELSPEED_FR",
        "WHEELSPEEDFR",
        "WHEELSPEEDFRR",
        "WHL_SPD_FR",
        "WHL_SPD_FRNT_R",
        "WHLFR_W_MEAS",
        "WHLGRNDVLCTYRTDRVN",
        "WHLRPM_FR",
        "WHLSPD_FR",
        "WHLSPDFR",
        "WHSPD_RF",
        "WS_FR",
        "WSP_FR",
        "WSPD_FR",
        "WSPD_FRH",
        "WSS_FR",
        "WSS_FRH",
        "WSS_RF",
        "WSS2_FR_KMH",
        "WSS2_FR_MPH"
    ];

    /// <summary>
    /// Rear-left names, checked third.
    /// </summary>
    private static readonly string[] RearLeft =
    [
        "3_RL_WS",
        "BMW_RLWSP",
        "DhL",
        "ESP_WheelspeedRel_HS",
        "FORD_WSRL",
        "GTR_WS_RL",
        "LEFT_WHEEL_SPEED_(NON-DRIVEN)",
        "LR_WHEEL_SPEED",
        "MB_RLWSP",
        "NWHEELRL",
        "PSM_WHEELSPEED_RL",
        "REAR_LEFT_WHEEL_SPEED",
        "REARLEFTWHEELSPEED",
        "RL_Speed",
        "RL_WHEEL_SPEED",
        "RL_WHEELSPEED",
        "RL_WhSpd",
        "RL_WS",
        "RL_WSpd",
        "RLSPEED",
        "RLWS",
        "RLWSPD",
        "SPEED_RL",
        "VWHEEL_RL",
        "WHANGVLCRL",
        "WHEEL_RL",
        "WHEEL_SPEED_RL",
        "WHEEL SPEED RL",
        "WHEEL_SPEED_RL_KPH",
        "WHEELSPD_RL",
        "WHEELSPEED_RL",
        "WHEELSPEEDREL",
        "WHEELSPEEDRL",
        "WHL_SPD_REAR_L",
        "WHL_SPD_RL",
        "WHLGRNDVLCTYLFTNNDRVN",
        "WHLRL_W_MEAS",
        "WHLRPM_RL",
        "WHLSPD_RL",
        "WHLSPDRL",
        "WHSPD_LR",
        "WHSPD_RL",
        "WHSPD2_LR",
        "WS_RL",
        "WSP_RL",
        "WSPD_RL",
        "WSPD_RLH",
        "WSS_LR",
        "WSS_RL",
        "WSS_RL_2",
        "WSS_RLH",
        "WSS3_RL_KMH",
        "WSS3_RL_MPH"
    ];

    /// <summary>
    /// Rear-right names, checked last. A name found in none of the four lists classifies as
    /// Unknown.
    /// </summary>
    private static readonly string[] RearRight =
    [
        "4_RR_WS",
        "BMW_RRWSP",
        "DhR",
        "ESP_WheelspeedRer_HS",
        "FORD_WSRR",
        "GTR_WS_RR",
        "MB_RRWSP",
        "NWHEELRR",
        "PSM_WHEELSPEED_RR",
        "REAR_RIGHT_WHEEL_SPEED",
        "REARRIGHTWHEELSPEED",
        "RIGHT_WHEEL_SPEED_(NON-DRIVEN)",
        "RR_Speed",
        "RR_WHEEL_SPEED",
        "RR_WHEELSPEED",
        "RR_WhSpd",
        "RR_WS",
        "RR_WSpd",
        "RRSPEED",
        "RRWS",
        "RRWSPD",
        "SPEED_RR",
        "VWHEEL_RR",
        "WHANGVLCRR",
        "WHEEL_RR",
        "WHEEL_SPEED_RR",
        "WHEEL SPEED RR",
        "WHEEL_SPEED_RR_KPH",
        "WHEELSPD_RR",
        "WHEELSPEED_RR",
        "WHEELSPEEDRER",
        "WHEELSPEEDRR",
        "WHL_SPD_REAR_R",
        "WHL_SPD_RR",
        "WHLGRNDVLCTYRTNNDRVN",
        "WHLRPM_RR",
        "WHLRR_W_MEAS",
        "WHLSPD_RR",
        "WHLSPDRR",
        "WHSPD_RR",
        "WHSPD1_RR",
        "WS_RR",
        "WSP_RR",
        "WSPD_RR",
        "WSPD_RRH",
        "WSS_RR",
        "WSS_RR_2",
        "WSS_RRH",
        "WSS4_RR_KMH",
        "WSS4_RR_MPH"
    ];

    /// <summary>
    /// Classifies by the model's Name alone.
    /// </summary>
    public static WheelLocation WheelSpeed(this SignalModel signalModel) => signalModel.Name.WheelSpeed();
    /// <summary>
    /// Performs a linear, case-insensitive invariant-culture search of each list in turn, and the
    /// first list containing the text decides the wheel. Example: "wheelspeed_rl" is in neither
    /// FrontLeft nor FrontRight but matches "WHEELSPEED_RL", giving RearLeft.
    /// </summary>
    public static WheelLocation WheelSpeed(this string text) => FrontLeft.Contains(text, StringComparer.InvariantCultureIgnoreCase) ? WheelLocation.FrontLeft :
        FrontRight.Contains(text, StringComparer.InvariantCultureIgnoreCase) ? WheelLocation.FrontRight :
        RearLeft.Contains(text, StringComparer.InvariantCultureIgnoreCase) ? WheelLocation.RearLeft :
        RearRight.Contains(text, StringComparer.InvariantCultureIgnoreCase) ? WheelLocation.RearRight : WheelLocation.Unknown;

    public static string GetShortText(string currentText)
    {
        // The array is indexed by the enum's numeric value, so it relies on Unknown being 0 and
        // FrontLeft through RearRight being 1 to 4. Slot 0 holds the input itself, so unrecognized
        // names pass through to the next step. Example: "FL_WheelSpeed" classifies as FrontLeft
        // and becomes "WSPD_FL".
        var shortenedText = new[]
        {
            currentText,
            "WSPD_FL",
            "WSPD_FR",
            "WSPD_RL",
            "WSPD_RR"
        }[(int)currentText.WheelSpeed()];

        // Equality means no shorter label was found: either the name was unknown, or it already
        // was the canonical label, such as "wspd_fl". Only then is the regex fallback tried, so
        // "Wheel_Speed_5" becomes "WSPD_5".
        if (string.Equals(shortenedText, currentText, StringComparison.InvariantCultureIgnoreCase))
        {
            shortenedText = ShortenNumberedWheels(shortenedText);
        }

        return shortenedText;
    }

    /// <summary>
    /// Replaces each case-insensitive occurrence of "wheel" and "speed", separated and followed by
    /// any run of whitespace, '|' or '_' characters, with "WSPD_". The '|' inside the brackets is a
    /// literal character, not an alternation. Example: "Wheel Speed Front" becomes "WSPD_Front". A
    /// name without the phrase is returned unchanged. The Regex is built anew on every call.
    /// </summary>
    private static string ShortenNumberedWheels(string currentText)
    {
        var wheelShortener = new Regex("wheel[\\s|_]*speed[\\s|_]*", RegexOptions.IgnoreCase);
        return wheelShortener.Replace(currentText, "WSPD_");
    }
}
