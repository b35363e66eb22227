using System;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iv2
{
    // Views the UI's files create or place and the tree lacks, in their plainest form: the files set
    // no member of them but their data context (and dispose of the survey views).

    /// <summary>The dual antenna settings shown on the GPS page.</summary>
    public class DualAntennaSettingsControl : UserControl
    {
    }

    /// <summary>The GPS settings shown on the GPS page.</summary>
    public class GpsControl : UserControl
    {
    }

    /// <summary>
    /// The diagram of the unit's two CAN buses and what each carries; swapping shows the buses'
    /// roles exchanged (the old CAN settings' swap).
    /// </summary>
    public class CanRoutingDiagram : UserControl
    {
        public bool IsSwapped { get; private set; }

        public void Swap() => IsSwapped = !IsSwapped;
    }

    /// <summary>The CAN page's control (the page the view opens by its name).</summary>
    public class CanControl : UserControl
    {
    }

    /// <summary>The editor of a display module (DSP03), over the display's settings.</summary>
    public class MfdControl : UserControl
    {
    }

    /// <summary>A surveyed point of a line.</summary>
    public class LineSurveyPointControl : UserControl
    {
    }

    /// <summary>The preview of a surveyed line.</summary>
    public class LinePreviewControl : UserControl, IDisposable
    {
        public void Dispose()
        {
        }
    }

    /// <summary>The surveyed points of a vehicle, as surveyed or reordered.</summary>
    public class PointsViewerControl : UserControl, IDisposable
    {
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The number of inputs the internal A/D calibration covers (the value is the count; 0 not
    /// yet known), as the VBOX 4 setup UI (098) numbers them.
    /// </summary>
    public enum A2dCalibrationChannelsCount
    {
        Unknown = 0,
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
    }
}

namespace Melmevo.Utilities
{
    /// <summary>The log file availability kinds the general control names (no value of them is read).</summary>
    internal enum LogFileAvailabilityTypes
    {
    }
}

namespace Melmevo.SetupUI.VBOX3iv2
{
    using System.Collections.Generic;
    using System.Linq;
    using Melmevo.FileRoutines;
    using Melmevo.VBox.Setup;
    using Melmevo.VBox.Setup.Eeprom;
    using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

    internal static class RecordIdUnitTypeExtensions
    {
        /// <summary>True for an external module's record (ids 80 to 95), whatever its unit type.</summary>
        public static bool IsExternalModule(this RecordId id, ushort unitType) => id.IsExternalModule();
    }

    /// <summary>The wheel speed inputs' state as the summaries show it.</summary>
    internal static class WheelSpeed
    {
        /// <summary>
        /// True when a wheel speed comes from a module channel slot in use (not the unused marker:
        /// NotRequired, index 255) or from a CAN input with an identifier.
        /// </summary>
        public static bool AreWheelSpeedsConfigured(IEnumerable<CanModuleChannel> configuredChannels, IEnumerable<ChannelInfo_t> channelInfo) =>
            channelInfo.Any(c => c.ModuleId != RecordId.NotRequired && c.Index != 255) || configuredChannels.Any(c => c is VciChannel input && input.Identifier > 0);
    }
}

namespace Melmevo.SetupUI.VBOX3iv2
{
    using System.Collections.Generic;
    using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

    /// <summary>
    /// An available channel as the channel organiser lists it (the wheel speed input's choice):
    /// its master group and group captions, its search texts (the name first) and the module
    /// channel it is.
    /// </summary>
    public class AvailableChannel_IChannelOrganiserItem
    {
        public string MasterGroupCaption { get; set; }

        public string GroupCaption { get; set; }

        public IList<string> SearchTexts { get; set; } = new List<string>();

        public (RecordId ModuleId, byte Index) ApiChannel { get; set; }
    }
}
