using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    /// <summary>
    /// Describes a gate that a plug-in asks the user to capture (SettingsBase.GatesToBeCaptured):
    /// its key, caption, colour and kind. The gates the user captures are GateSettings with the
    /// same key, or the key plus "_" and a number where the gate may be placed more than once.
    /// </summary>
    public partial class GateInfo
    {
        public enum GateType
        {
            NormalLine,
            Line,
            SingleLine,
            StartFinishLine,
            Finish,
            Split,
            Width,
            Beacon,
            BeaconAndLine,
            Point,
            Rectangle,
            ParkAssist,
            WithTurnedOnSounder,
        }

        public GateInfo(string key, string caption, bool mandatory, Color gateColour, bool multipleGates, GateType type, double size = 20, string multipleGatesCaptionPrefix = null, bool showInRibbon = false, string description = null, string multipleGatesNumberFormat = null, bool hideGateFromPassCondition = false, bool hideGateFromResultColumn = false)
        {
            Key = key;
            Caption = caption;
            Mandatory = mandatory;
            GateColour = gateColour;
            MultipleGates = multipleGates;
            Type = type;
            Size = size;
            MultipleGatesCaptionPrefix = multipleGatesCaptionPrefix;
            ShowInRibbon = showInRibbon;
            Description = description;
            MultipleGatesNumberFormat = multipleGatesNumberFormat;
            HideGateFromPassCondition = hideGateFromPassCondition;
            HideGateFromResultColumn = hideGateFromResultColumn;
        }

        public string Key { get; }

        public string Caption { get; }

        public bool Mandatory { get; }

        public Color GateColour { get; }

        /// <summary>The colour that captured gates of this kind are drawn in.</summary>
        public Color GateBrush => GateColour;

        public bool MultipleGates { get; }

        public GateType Type { get; }

        public double Size { get; }

        public string MultipleGatesCaptionPrefix { get; }

        public bool ShowInRibbon { get; }

        public string Description { get; }

        public string MultipleGatesNumberFormat { get; }

        public bool HideGateFromPassCondition { get; }

        public bool HideGateFromResultColumn { get; }

        public bool HideInRibbon { get; set; }

        /// <summary>
        /// The caption of a single gate; for a gate placed more than once, the caption of the
        /// next copy: the prefix and the next number in the number format.
        /// </summary>
        public string GetGateCaption(IEnumerable<GateSettings> existingGates = null)
        {
            if (!MultipleGates)
            {
                return Caption;
            }
            int count = existingGates?.Count(c => c.Key == Key || (c.Key != null && c.Key.StartsWith(Key + "_"))) ?? 0;
            return (MultipleGatesCaptionPrefix ?? Caption) + (count + 1).ToString(MultipleGatesNumberFormat ?? "0");
        }
    }
}
