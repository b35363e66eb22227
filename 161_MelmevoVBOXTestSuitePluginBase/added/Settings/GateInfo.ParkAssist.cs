using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    public partial class GateInfo
    {
        /// <summary>
        /// A gate of the newer plug-ins: locked (always asked for, as a mandatory gate), captured at
        /// once or not, placed in the gate list by its index, and the options of its capture.
        /// </summary>
        public GateInfo(string key, string caption, bool isLocked, Color gateColour, bool instantComplete, GateType type, float orderedIndex,
            string captureTimeSampleRateFallbackKey = null, bool showInTestConditionsComboBox = true, string dependancyChannel = null,
            string triggerHoldOffChannelName = null, bool entryAndExitOnly = false)
            : this(key, caption, isLocked, gateColour, false, type)
        {
            IsLocked = isLocked;
            InstantComplete = instantComplete;
            OrderedIndex = orderedIndex;
            CaptureTimeSampleRateFallbackKey = captureTimeSampleRateFallbackKey;
            ShowInTestConditionsComboBox = showInTestConditionsComboBox;
            DependancyChannel = dependancyChannel;
            TriggerHoldOffChannelName = triggerHoldOffChannelName;
            EntryAndExitOnly = entryAndExitOnly;
        }

        public bool IsLocked { get; }

        public bool InstantComplete { get; }

        public float OrderedIndex { get; }

        public string CaptureTimeSampleRateFallbackKey { get; }

        public bool ShowInTestConditionsComboBox { get; } = true;

        public string DependancyChannel { get; }

        public string TriggerHoldOffChannelName { get; }

        public bool EntryAndExitOnly { get; }
    }
}
