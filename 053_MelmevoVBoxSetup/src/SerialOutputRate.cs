using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// An enumeration for the supported serial output rates.
    /// </summary>
    public enum SerialOutputRate
    {
        /// <summary>
        /// 20 Hz serial output.
        /// </summary>
        [LocalizableDescription("TwentyHz", typeof(BaseModulesResources))]
        TwentyHz = 0x00,

        /// <summary>
        /// 100 Hz serial output.
        /// </summary>
        [LocalizableDescription("OneHundredHz", typeof(BaseModulesResources))]
        OneHundredHz = 0x02,

        /// <summary>
        /// 50 Hz serial output.
        /// </summary>
        [LocalizableDescription("FiftyHz", typeof(BaseModulesResources))]
        FiftyHz = 0x04,

        /// <summary>
        /// 10 Hz serial output.
        /// </summary>
        [LocalizableDescription("TenHz", typeof(BaseModulesResources))]
        TenHz = 0xFF,

        /// <summary>
        /// 5 Hz serial output.
        /// </summary>
        [LocalizableDescription("FiveHz", typeof(BaseModulesResources))]
        FiveHz = 0x08,

        /// <summary>
        /// 2 Hz serial output.
        /// </summary>
        [LocalizableDescription("TwoHz", typeof(BaseModulesResources))]
        TwoHz = 0x10,

        /// <summary>
        /// 1 Hz serial output.
        /// </summary>
        [LocalizableDescription("OneHz", typeof(BaseModulesResources))]
        OneHz = 0x20,

        /// <summary>
        /// 0.5 Hz serial output.
        /// </summary>
        [LocalizableDescription("ZeroPointFiveHz", typeof(BaseModulesResources))]
        ZeroPointFiveHz = 0x40,

        // Names the module files of other generations use for the same rates; 200 Hz takes the free bit 0x01 (its code is not in the tree).
        OneHundredHertz = OneHundredHz,
        _100Hz = OneHundredHz,
        FiftyHertz = FiftyHz,
        _50Hz = FiftyHz,
        TwentyHertz = TwentyHz,
        _20Hz = TwentyHz,
        TenHertz = TenHz,
        FiveHertz = FiveHz,
        _5Hz = FiveHz,
        _2Hz = TwoHz,
        OneOrTwoHertz = TwoHz,
        _1Hz = OneHz,
        ZeroPointFiveHertz = ZeroPointFiveHz,
        _200Hz = 0x01,

        // the VBOX II module's names for its serial rate flags (none of them set: off)
        Maximum = FiveHz,
        Moderate = FiftyHz,
        Minimum = OneHundredHz,
        Off = TwentyHz,

        // the VBOX III module's name for its fastest rate
        VBox100Hz = OneHundredHz,

        // the VBOX 3i robot module's fallback: the GPS engine's own rate, its 20 Hz
        GpsRate = TwentyHz,

        // the VBOX II SX / SL module's names (079); 25 Hz and "all samples" take free codes (theirs are not in the tree)
        Serial10Hz = TenHz,
        Serial50Hz = FiftyHz,
        Serial100Hz = OneHundredHz,
        Serial25Hz = 0x80,
        SerialAll = 0x7F,
    }
}
